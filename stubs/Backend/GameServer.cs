// Stand-in for the game's server: the UDP game server that NetworkManager connects to, on the project's own rmnp
// protocol (src/rmnp, compiled in as Backend.Rmnp). It checks the connect data against the lobby table of match
// making, keeps each lobby's players with their loadout, team, points and health, relays RPCs, decides hits and
// kills and ends the round, in the packet layouts that NetworkManager and the player's [NetRpc] methods read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Backend.Rmnp;

namespace Backend
{
    /// <summary>A player of a match; the server changes it, tests may read it (health, points).</summary>
    public sealed class GamePlayer
    {
        public byte Id;
        public string UserId;
        public string Name;
        public byte Level;
        /// <summary>0 in Free For All, else 1 (humans) or 2 (zombies).</summary>
        public byte Team;
        /// <summary>As connected: primary, secondary, special (255 none), 4 primary extensions, human skin, zombie skin, accessory.</summary>
        public byte[] Loadout;
        public byte PrimaryLevel;
        public byte Grenades;
        public short Score;
        public byte Kills, Deaths, Assists;
        public float Health;
        public bool Alive;
        /// <summary>The loadout slot in hand (0 primary, 1 secondary, 2 special).</summary>
        public byte Weapon;
        /// <summary>Last position and yaw from the player's own sync states.</summary>
        public float X, Y, Z, Yaw;
        internal Match Match;
        internal Connection Connection;
        internal bool SpawnedThisRound;
        /// <summary>When the player joined (Clock seconds); the round end pays trophies and bonus a minute since.</summary>
        public double Joined;
        /// <summary>Who hurt the player in this life (assists).</summary>
        internal readonly HashSet<GamePlayer> Damagers = new HashSet<GamePlayer>();
    }

    /// <summary>The running game of one lobby, from its first join to the round end.</summary>
    public sealed class Match
    {
        public readonly Lobby Lobby;
        /// <summary>The GAME_MODE settings match making does not carry (GameSettings' defaults).</summary>
        public bool RegenerateHealth = true;
        public float MaxHealth = 100f;
        public float HeadshotFactor = 1.25f;
        public bool OnlyHeadshots;
        /// <summary>Seconds between a Team Strike round's end (or both teams being there) and the next round. It outlasts
        /// the client's 4 s kill cam: a kill cam that ends after the next spawn shows the spectator screen over the player.</summary>
        public double RoundPause = 5;
        /// <summary>Team scores: points in Team Death Match, rounds won in Team Strike.</summary>
        public short Team1, Team2;
        /// <summary>Team Strike round, 0 while waiting for both teams.</summary>
        public byte Round;
        internal readonly List<GamePlayer> players = new List<GamePlayer>();
        internal double Start;
        internal double NextRound = -1;
        internal bool RoundRunning, LastRoundByTime, Ended;

        internal Match(Lobby lobby, double now)
        {
            Lobby = lobby;
            Start = now;
        }

        public List<GamePlayer> Players
        {
            get
            {
                lock (players)
                {
                    return new List<GamePlayer>(players);
                }
            }
        }
    }

    public sealed class GameServer : RMNP, IDisposable
    {
        /// <summary>NetworkManager.PacketId.</summary>
        private enum PacketId : byte
        {
            PLAYER_JOIN, PLAYER_LEAVE, PLAYER_SPAWN, PLAYER_SHOOT, PLAYER_CHANGE_WEAPON, PLAYER_POINTS, PLAYER_HEAL,
            PLAYER_DIE, PLAYER_DAMAGE_OTHER, GAME_MODE, SYNC_COMPLETED, CREATE, DESTROY, RPC, ROUND_START, ROUND_END
        }

        /// <summary>NetworkManager.DisconnectReason.</summary>
        private enum DisconnectReason : byte
        {
            NONE, MAX_PLAYERS, ROUND_END, LOBBY_NOT_FOUND, WRONG_CREDENTIALS, INVALID_LOADOUT, TOO_FEW_PLAYERS
        }

        /// <summary>GameMode.RoundEndReason.</summary>
        public const byte EndScore = 1, EndTime = 2, EndOpponentLeft = 3;

        // Ids
        private const byte RpcSmoothSync = 1, RpcDamage = 30, RpcDeath = 31, RpcAssist = 32, RpcKillFeed = 33, RpcHealth = 34,
            RpcWeaponChange = 41, RpcHitOther = 51;
        private const byte NoWeapon = 255;
        private const byte TeamStrike = 2;
        // Player.SCORE_PER_KILL, SCORE_BONUS_PER_HEADSHOT, SCORE_PER_ASSIST
        private const short KillScore = 10, HeadshotBonus = 2, AssistScore = 2;
        /// <summary>Below this a player is falling out of the map (Player sends its fall death at -50).</summary>
        private const float FallY = -40f;
        /// <summary>GameManager.ROUND_PRE_END_WARNING: from then on match making no longer joins the lobby.</summary>
        private const double EndingSoon = 30;

        private readonly BackendServer backend;
        private readonly object gate = new object();
        private readonly Dictionary<byte, Match> matches = new Dictionary<byte, Match>();
        private readonly Dictionary<Connection, GamePlayer> players = new Dictionary<Connection, GamePlayer>();
        private readonly Timer timer;

        /// <summary>The bound UDP port (a free one when asked for 0).</summary>
        public int Port { get; private set; }

        /// <summary>Milliseconds each packet waits before it goes out: a slow connection (0: none).</summary>
        public int Lag;

        public GameServer(BackendServer backend, int port)
        {
            this.backend = backend;
            readFunc = Read;
            writeFunc = (Socket socket, IPEndPoint addr, ref byte[] buffer) =>
            {
                byte[] packet = buffer;
                if (Lag > 0)
                {
                    System.Threading.Tasks.Task.Delay(Lag).ContinueWith(_ => socket.SendTo(packet, addr));
                }
                else
                {
                    socket.SendTo(packet, addr);
                }
            };
            OnValidation = Validate;
            OnConnect = (connection, data) => Locked(() => Join(connection, data));
            OnDisconnect = (connection, data) => Locked(() => Leave(connection));
            OnTimeout = OnDisconnect;
            OnPacket = (connection, data, channel) => Locked(() => Handle(connection, data, channel));
            Init("127.0.0.1:" + port);
            Socket udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.Bind(Address);
            Port = ((IPEndPoint)udp.LocalEndPoint).Port;
            SetSocket(udp);
            Listen();
            timer = new Timer(_ => Locked(Tick), null, 100, 100);
        }

        /// <summary>The match of a lobby, null before its first join and after its end.</summary>
        public Match Find(byte lobbyId)
        {
            lock (gate)
            {
                Match match;
                return matches.TryGetValue(lobbyId, out match) ? match : null;
            }
        }

        /// <summary>Ends the lobby's match now with the round-end reason (EndScore, EndTime, EndOpponentLeft).</summary>
        public void EndRound(byte lobbyId, byte reason)
        {
            Locked(() =>
            {
                Match match;
                if (matches.TryGetValue(lobbyId, out match))
                {
                    End(match, reason);
                }
            });
        }

        public void Dispose()
        {
            timer.Dispose();
            Destroy();
        }

        private static double Clock
        {
            get { return Environment.TickCount64 / 1000.0; }
        }

        /// <summary>Callbacks come from rmnp's worker, its listener and the timer: one at a time, and a bad packet only logs.</summary>
        private void Locked(Action action)
        {
            lock (gate)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + e);
                }
            }
        }

        private static void Read(Socket socket, ref byte[] buffer, out int length, out IPEndPoint addr, out bool next)
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                length = socket.ReceiveFrom(buffer, ref from);
                addr = (IPEndPoint)from;
                next = true;
            }
            catch (SocketException)
            {
                // e.g. a reset from a client port that closed; the loop ends once the socket is closed
                length = 0;
                addr = null;
                next = true;
            }
            catch (ObjectDisposedException)
            {
                length = 0;
                addr = null;
                next = false;
            }
        }

        // ---- joining and leaving

        /// <summary>NetworkManager.Connect's data: lobby, secret, player id (length byte, chars), 10 loadout bytes.</summary>
        private static (byte lobby, uint secret, string user, byte[] loadout) Parse(byte[] data)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
            byte lobby = r.ReadByte();
            uint secret = r.ReadUInt32();
            string user = new string(r.ReadChars(r.ReadByte()));
            byte[] loadout = r.ReadBytes(10);
            if (loadout.Length != 10)
            {
                throw new EndOfStreamException("short loadout");
            }
            return (lobby, secret, user, loadout);
        }

        private bool Validate(IPEndPoint addr, byte[] data)
        {
            DisconnectReason reason = DisconnectReason.WRONG_CREDENTIALS;
            Locked(() => reason = Check(data));
            if (reason == DisconnectReason.NONE)
            {
                return true;
            }
            Refuse(addr, new[] { (byte)reason });
            return false;
        }

        private DisconnectReason Check(byte[] data)
        {
            var (lobbyId, secret, _, loadout) = Parse(data);
            Lobby lobby = backend.Lobbies.Find(lobbyId);
            Match match = Find(lobbyId);
            if (lobby == null || (match != null && match.Ended))
            {
                return DisconnectReason.LOBBY_NOT_FOUND;
            }
            if (lobby.Secret != secret)
            {
                return DisconnectReason.WRONG_CREDENTIALS;
            }
            if (match != null && match.players.Count >= lobby.MaxPlayers)
            {
                return DisconnectReason.MAX_PLAYERS;
            }
            if (WeaponStats(loadout[0]) == null || WeaponStats(loadout[1]) == null || (loadout[2] != NoWeapon && WeaponStats(loadout[2]) == null))
            {
                return DisconnectReason.INVALID_LOADOUT;
            }
            return DisconnectReason.NONE;
        }

        private void Join(Connection connection, byte[] data)
        {
            DisconnectReason refusal = Check(data);
            if (refusal != DisconnectReason.NONE)
            {
                // Filled up (or ended) between the validation and the accept
                connection.Disconnect(new[] { (byte)refusal });
                return;
            }
            var (lobbyId, _, user, loadout) = Parse(data);
            Lobby lobby = backend.Lobbies.Find(lobbyId);
            Match match;
            if (!matches.TryGetValue(lobbyId, out match))
            {
                match = new Match(lobby, Clock);
                matches.Add(lobbyId, match);
            }
            Account account = backend.GetAccount(user);
            byte id = 0;
            while (match.players.Exists(p => p.Id == id))
            {
                id++;
            }
            GamePlayer player = new GamePlayer
            {
                Id = id, UserId = user, Level = (byte)Math.Min(255, account.Level), Loadout = loadout,
                PrimaryLevel = (byte)account.Count("w" + loadout[0]), Grenades = (byte)account.Grenades,
                Match = match, Connection = connection, Joined = Clock
            };
            // HandlePlayerJoin reads a join only with a name of 3 bytes or more
            player.Name = (account.Name.Length > 0 ? account.Name : "Player" + id).PadRight(3);
            if (lobby.Mode != 0)
            {
                player.Team = (byte)(match.players.Count(p => p.Team == 1) <= match.players.Count(p => p.Team == 2) ? 1 : 2);
            }

            // The joiner's own join first: the client takes the first join as itself
            Send(player, JoinPacket(player));
            foreach (GamePlayer other in match.players)
            {
                Send(player, JoinPacket(other));
            }
            Send(player, ModePacket(match));
            foreach (GamePlayer other in match.players.Where(p => p.Alive))
            {
                Send(player, CreatePacket(other));
            }
            Send(player, new[] { (byte)PacketId.SYNC_COMPLETED });
            SendAll(match, JoinPacket(player));

            lock (match.players)
            {
                match.players.Add(player);
            }
            players[connection] = player;
            lobby.Players = match.players.Count;
        }

        private void Leave(Connection connection)
        {
            GamePlayer player;
            if (!players.Remove(connection, out player))
            {
                return;
            }
            Match match = player.Match;
            lock (match.players)
            {
                match.players.Remove(player);
            }
            match.Lobby.Players = match.players.Count;
            SendAll(match, new[] { (byte)PacketId.PLAYER_LEAVE, player.Id });
            if (match.players.Count == 0)
            {
                Forget(match);
            }
            else if (match.Lobby.Mode == TeamStrike && match.Round > 0 && (!HasTeam(match, 1) || !HasTeam(match, 2)))
            {
                End(match, EndOpponentLeft);
            }
            else
            {
                CheckRoundOver(match);
            }
        }

        private void Forget(Match match)
        {
            matches.Remove(match.Lobby.Id);
            if (backend.Lobbies.Find(match.Lobby.Id) == match.Lobby)
            {
                backend.Lobbies.Remove(match.Lobby.Id);
            }
        }

        // ---- client messages

        private void Handle(Connection connection, byte[] data, Connection.Channel channel)
        {
            GamePlayer player;
            if (data.Length == 0 || !players.TryGetValue(connection, out player))
            {
                return;
            }
            Match match = player.Match;
            BinaryReader r = new BinaryReader(new MemoryStream(data, 1, data.Length - 1));
            switch ((PacketId)data[0])
            {
                case PacketId.PLAYER_SPAWN:
                    Spawn(match, player);
                    break;
                case PacketId.PLAYER_CHANGE_WEAPON:
                    if (data.Length == 2 && data[1] <= 2)
                    {
                        player.Weapon = data[1];
                        SendOthers(match, player, Rpc(player, RpcWeaponChange, data[1]), channel);
                    }
                    break;
                case PacketId.PLAYER_HEAL:
                    float amount = r.ReadSingle();
                    if (player.Alive && amount > 0)
                    {
                        player.Health = Math.Min(match.MaxHealth, player.Health + amount);
                        SendAll(match, HealthRpc(player));
                    }
                    break;
                case PacketId.PLAYER_DIE:
                    // The sender's own fall death (Player sends it for the local player only)
                    if (player.Alive)
                    {
                        Kill(match, player, player, NoWeapon, false, data.Length > 1 ? data[1] : (byte)0);
                    }
                    break;
                case PacketId.PLAYER_SHOOT:
                    // target, headshot, distance, point, normal, shooter position
                    byte target = r.ReadByte();
                    bool headshot = r.ReadBoolean();
                    float distance = r.ReadSingle();
                    byte[] pointAndNormal = r.ReadBytes(24);
                    byte[] from = r.ReadBytes(12);
                    byte weapon = player.Loadout[Math.Min(player.Weapon, (byte)2)];
                    var stats = WeaponStats(weapon);
                    if (!player.Alive || stats == null || from.Length != 12)
                    {
                        break;
                    }
                    // The others see the hit on a player (RpcOnHit with the player flag)
                    SendOthers(match, player, Rpc(player, RpcHitOther, pointAndNormal.Concat(new byte[] { 1 }).ToArray()));
                    float damage = Damage(player, weapon) * Falloff(stats.Value, distance) * (headshot ? match.HeadshotFactor : 1f);
                    Hit(match, player, target, weapon, match.OnlyHeadshots && !headshot ? 0 : damage, headshot, from);
                    break;
                case PacketId.PLAYER_DAMAGE_OTHER:
                    // NetCmd.Hit: target, weapon, damage type (never a headshot), multiplier, source position
                    byte hurt = r.ReadByte();
                    byte by = r.ReadByte();
                    r.ReadByte();
                    float multiplier = Math.Clamp(r.ReadSingle(), 0f, 1f);
                    byte[] source = r.ReadBytes(12);
                    if (source.Length == 12)
                    {
                        Hit(match, player, hurt, by, Damage(player, by) * multiplier, false, source);
                    }
                    break;
                case PacketId.RPC:
                    if (data.Length < 2)
                    {
                        break;
                    }
                    if (data[1] == RpcSmoothSync && data.Length == 58 && player.Alive)
                    {
                        // timestamp, position, rotation (x, y, z, w), velocities
                        player.X = BitConverter.ToSingle(data, 6);
                        player.Y = BitConverter.ToSingle(data, 10);
                        player.Z = BitConverter.ToSingle(data, 14);
                        double x = BitConverter.ToSingle(data, 18), y = BitConverter.ToSingle(data, 22);
                        double z = BitConverter.ToSingle(data, 26), w = BitConverter.ToSingle(data, 30);
                        player.Yaw = (float)((Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y)) * 180 / Math.PI + 360) % 360);
                    }
                    SendOthers(match, player, Rpc(player, data[1], data.Skip(2).ToArray()), channel);
                    break;
            }
        }

        private void Spawn(Match match, GamePlayer player)
        {
            if (player.Alive || (match.Lobby.Mode == TeamStrike && (!match.RoundRunning || player.SpawnedThisRound)))
            {
                return;
            }
            player.Alive = true;
            player.SpawnedThisRound = true;
            player.Health = match.MaxHealth;
            player.Weapon = 0;
            player.Damagers.Clear();
            if (player.Y < FallY)
            {
                player.X = player.Y = player.Z = 0;
            }
            SendAll(match, CreatePacket(player));
        }

        // ---- damage and death

        /// <summary>Content weapon stats (damage, max_range, decrease_over_range); null for a weapon not in the content.</summary>
        private (float damage, float range, float decrease)? WeaponStats(byte weapon)
        {
            JsonNode stats = backend.Content["weapons"]?["w" + weapon];
            if (stats == null)
            {
                return null;
            }
            return (Num(stats["damage"]), Num(stats["max_range"]), Num(stats["decrease_over_range"]));
        }

        /// <summary>
        /// The weapon's damage, with the upgrade effect ("upgrade_effect" percent a level above 1) on the primary.
        /// A weapon not in the content has the client's WeaponStats.Default damage of 10.
        /// </summary>
        private float Damage(GamePlayer attacker, byte weapon)
        {
            var stats = WeaponStats(weapon);
            float damage = stats == null ? 10f : stats.Value.damage;
            if (weapon == attacker.Loadout[0] && attacker.PrimaryLevel > 1)
            {
                damage *= 1 + (attacker.PrimaryLevel - 1) * Num(backend.Controlling["upgrade_effect"]) / 100f;
            }
            return damage;
        }

        /// <summary>Nothing beyond max_range; with decrease_over_range, full damage up to that share of the range,
        /// then down to none at max_range, as Grenade.Detonate reads it.</summary>
        private static float Falloff((float damage, float range, float decrease) stats, float distance)
        {
            if (distance > stats.range)
            {
                return 0f;
            }
            float full = stats.range * stats.decrease;
            return stats.decrease <= 0 || distance <= full ? 1f : Math.Max(0f, 1f - (distance - full) / (stats.range - full));
        }

        private void Hit(Match match, GamePlayer attacker, byte targetId, byte weapon, float damage, bool headshot, byte[] from)
        {
            GamePlayer target = match.players.Find(p => p.Id == targetId);
            if (target == null || !target.Alive || damage <= 0 || (match.Lobby.Mode == TeamStrike && !match.RoundRunning))
            {
                return;
            }
            // GameMode.CanInflictDamage: not between teammates of a team
            if (target != attacker && target.Team == attacker.Team && target.Team != 0)
            {
                return;
            }
            target.Health = Math.Max(0f, target.Health - damage);
            if (target != attacker)
            {
                target.Damagers.Add(attacker);
            }
            Send(target, Rpc(target, RpcDamage, from));
            SendAll(match, HealthRpc(target));
            if (target.Health <= 0)
            {
                Kill(match, target, attacker, weapon, headshot, 0);
            }
        }

        private void Kill(Match match, GamePlayer victim, GamePlayer killer, byte weapon, bool headshot, byte type)
        {
            bool suicide = killer == victim;
            victim.Alive = false;
            victim.Deaths++;
            // The kill feed goes first, while the victim's object still takes RPCs. RpcUpdateKillFeed shows
            // data[0] as the target and confirms the kill to data[1]; weapon 255 is a suicide.
            SendAll(match, Rpc(victim, RpcKillFeed, suicide
                ? new byte[] { victim.Id, NoWeapon, NoWeapon, 0, 0 }
                : new byte[] { victim.Id, killer.Id, weapon, 0, (byte)(headshot ? 1 : 0) }));
            byte level = !suicide && weapon == killer.Loadout[0] ? killer.PrimaryLevel : (byte)0;
            SendAll(match, Rpc(victim, RpcDeath, type, killer.Id, (byte)(match.Lobby.KillCam ? 1 : 0), suicide ? NoWeapon : weapon, level));
            if (!suicide)
            {
                killer.Kills++;
                AddScore(match, killer, (short)(KillScore + (headshot ? HeadshotBonus : 0)));
                foreach (GamePlayer assist in victim.Damagers.Where(p => p != killer && match.players.Contains(p)))
                {
                    assist.Assists++;
                    AddScore(match, assist, AssistScore);
                    Send(assist, Rpc(assist, RpcAssist));
                }
            }
            victim.Damagers.Clear();
            SendAll(match, PointsPacket(victim));
            SendAll(match, new[] { (byte)PacketId.DESTROY, victim.Id });

            Lobby lobby = match.Lobby;
            if (lobby.Mode == TeamStrike)
            {
                CheckRoundOver(match);
            }
            else if (lobby.MaxScore > 0 && (lobby.Mode == 0 ? killer.Score : Math.Max(match.Team1, match.Team2)) >= lobby.MaxScore)
            {
                End(match, EndScore);
            }
        }

        private void AddScore(Match match, GamePlayer player, short points)
        {
            player.Score += points;
            // The client's TeamDeathMatch counts team 1's changes to team 1 and any other to team 2
            if (match.Lobby.Mode == 1)
            {
                if (player.Team == 1)
                {
                    match.Team1 += points;
                }
                else
                {
                    match.Team2 += points;
                }
            }
            SendAll(match, PointsPacket(player));
        }

        // ---- rounds

        private void Tick()
        {
            double now = Clock;
            foreach (Match match in matches.Values.ToList())
            {
                Lobby lobby = match.Lobby;
                if (lobby.Mode != TeamStrike)
                {
                    double left = lobby.MaxTime - (now - match.Start);
                    if (lobby.MaxTime > 0 && left <= EndingSoon)
                    {
                        lobby.Ending = true;
                    }
                    if (lobby.MaxTime > 0 && left <= 0)
                    {
                        End(match, EndTime);
                    }
                    continue;
                }
                if (match.RoundRunning && lobby.MaxTime > 0 && now - match.Start >= lobby.MaxTime)
                {
                    FinishRound(match, true);
                }
                else if (match.Round == 0 && match.NextRound < 0 && HasTeam(match, 1) && HasTeam(match, 2))
                {
                    match.NextRound = now + match.RoundPause;
                }
                if (match.NextRound >= 0 && now >= match.NextRound)
                {
                    match.NextRound = -1;
                    StartRound(match);
                }
            }
        }

        private static bool HasTeam(Match match, byte team)
        {
            return match.players.Exists(p => p.Team == team);
        }

        private static int Alive(Match match, byte team)
        {
            return match.players.Count(p => p.Team == team && p.Alive);
        }

        /// <summary>Team Strike: the next round, or the match's end once a team has won most of maxScore rounds
        /// or all were played. Survivors of the last round are taken off; clients ask to spawn on ROUND_START.</summary>
        private void StartRound(Match match)
        {
            Lobby lobby = match.Lobby;
            if (match.Round > 0 && lobby.MaxScore > 0 && (match.Round >= lobby.MaxScore || Math.Max(match.Team1, match.Team2) * 2 > lobby.MaxScore))
            {
                End(match, match.LastRoundByTime ? EndTime : EndScore);
                return;
            }
            if (match.Round == 0 && (!HasTeam(match, 1) || !HasTeam(match, 2)))
            {
                return;
            }
            foreach (GamePlayer player in match.players)
            {
                if (player.Alive)
                {
                    player.Alive = false;
                    SendAll(match, new[] { (byte)PacketId.DESTROY, player.Id });
                }
                player.SpawnedThisRound = false;
            }
            match.Round++;
            match.RoundRunning = true;
            match.Start = Clock;
            if (lobby.MaxScore > 0 && match.Round >= lobby.MaxScore)
            {
                lobby.Ending = true;
            }
            SendAll(match, new[] { (byte)PacketId.ROUND_START, match.Round });
        }

        private void CheckRoundOver(Match match)
        {
            if (match.Lobby.Mode == TeamStrike && match.RoundRunning && (Alive(match, 1) == 0 || Alive(match, 2) == 0))
            {
                FinishRound(match, false);
            }
        }

        /// <summary>The team with more players alive wins the round (0: a draw); ROUND_END carries both teams' wins.</summary>
        private void FinishRound(Match match, bool byTime)
        {
            int alive1 = Alive(match, 1), alive2 = Alive(match, 2);
            byte winner = (byte)(alive1 > alive2 ? 1 : alive2 > alive1 ? 2 : 0);
            if (winner == 1)
            {
                match.Team1++;
            }
            else if (winner == 2)
            {
                match.Team2++;
            }
            match.RoundRunning = false;
            match.LastRoundByTime = byTime;
            match.NextRound = Clock + match.RoundPause;
            SendAll(match, Packet(w =>
            {
                w.Write((byte)PacketId.ROUND_END);
                w.Write(winner);
                w.Write(match.Team1);
                w.Write(match.Team2);
            }));
        }

        /// <summary>The round's end: each player is paid (score as currency 0, which game/double pays again, and
        /// exp_ratio exp a kill), credited the trophies and bonus the round-end screen shows and the kills towards
        /// an open daily mission, and disconnected with ROUND_END and the reason; the lobby goes.</summary>
        private void End(Match match, byte reason)
        {
            match.Ended = true;
            match.Lobby.Ending = true;
            int expRatio = (int)Num(backend.Controlling["exp_ratio"]);
            List<GamePlayer> board = match.players.OrderByDescending(p => p.Score).ToList();
            foreach (GamePlayer player in match.players)
            {
                Account account = backend.GetAccount(player.UserId);
                account.Currencies[0] += Math.Max((short)0, player.Score);
                account.LastRoundScore = Math.Max((short)0, player.Score);
                account.Exp += player.Kills * expRatio;
                if (player.Score > 0)
                {
                    // RoundEndScreen.Show's rank: -2 the team won, -1 it lost, else the place in the top 3 (0 below it)
                    int own = reason == EndOpponentLeft ? int.MaxValue : player.Team == 1 ? match.Team1 : match.Team2;
                    int other = player.Team == 1 ? match.Team2 : match.Team1, place = board.IndexOf(player) + 1;
                    int rank = match.Lobby.Mode != 0 && own != other ? (own > other ? -2 : -1) : place <= 3 ? place : 0;
                    // Bonus (currency 0) and trophies by rank a minute played; a place counts its distance into the upper half
                    int minutes = (int)MathF.Round((float)(Clock - player.Joined) / 60), half = (board.Count + 1) / 2;
                    account.Currencies[0] += Math.Max(0, (int)Num(backend.Controlling["bonus"][rank.ToString()]) * minutes);
                    account.Trophies += (int)Num(backend.Controlling["trophies"][rank > 0 ? "1" : rank.ToString()]) * minutes
                        * (rank > 0 ? half - (rank <= half ? rank - 1 : rank) : 1);
                }
                if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= account.MissionTimestamp)
                {
                    account.MissionValue = Math.Min(25, account.MissionValue + player.Kills);
                }
                players.Remove(player.Connection);
                player.Connection.Disconnect(new[] { (byte)DisconnectReason.ROUND_END, reason });
            }
            lock (match.players)
            {
                match.players.Clear();
            }
            match.Lobby.Players = 0;
            Forget(match);
        }

        // ---- packets

        private static byte[] Packet(Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                write(writer);
            }
            return stream.ToArray();
        }

        /// <summary>An RPC to a player's object: 13, player id, rpc id, payload.</summary>
        private static byte[] Rpc(GamePlayer player, byte rpc, params byte[] payload)
        {
            return new[] { (byte)PacketId.RPC, player.Id, rpc }.Concat(payload).ToArray();
        }

        private static byte[] HealthRpc(GamePlayer player)
        {
            return Rpc(player, RpcHealth, BitConverter.GetBytes(player.Health));
        }

        private static void WritePoints(BinaryWriter w, GamePlayer player)
        {
            w.Write(player.Score);
            w.Write(player.Kills);
            w.Write(player.Deaths);
            w.Write(player.Assists);
        }

        private static byte[] PointsPacket(GamePlayer player)
        {
            return Packet(w =>
            {
                w.Write((byte)PacketId.PLAYER_POINTS);
                w.Write(player.Id);
                WritePoints(w, player);
            });
        }

        /// <summary>HandlePlayerJoin's layout: id, loadout with the primary level after the special, grenades,
        /// points, name (uint16 length, UTF-8), team, zombie, level.</summary>
        private static byte[] JoinPacket(GamePlayer player)
        {
            return Packet(w =>
            {
                w.Write((byte)PacketId.PLAYER_JOIN);
                w.Write(player.Id);
                w.Write(player.Loadout, 0, 3);
                w.Write(player.PrimaryLevel);
                w.Write(player.Loadout, 3, 7);
                w.Write(player.Grenades);
                WritePoints(w, player);
                byte[] name = Encoding.UTF8.GetBytes(player.Name);
                w.Write((ushort)name.Length);
                w.Write(name);
                w.Write(player.Team);
                // Team 2 are the zombies
                w.Write(player.Team == 2);
                w.Write(player.Level);
            });
        }

        /// <summary>HandleGameMode's 20-byte header, then the mode state Deserialize reads (team scores, round).</summary>
        private static byte[] ModePacket(Match match)
        {
            Lobby lobby = match.Lobby;
            return Packet(w =>
            {
                w.Write((byte)PacketId.GAME_MODE);
                w.Write(lobby.Mode);
                w.Write((short)(Clock - match.Start));
                w.Write((byte)Math.Min(255, lobby.MaxPlayers));
                w.Write(lobby.MaxScore);
                w.Write(lobby.MaxTime);
                w.Write(match.RegenerateHealth);
                w.Write(match.MaxHealth);
                w.Write(match.HeadshotFactor);
                w.Write(match.OnlyHeadshots);
                w.Write(lobby.KillCam);
                if (lobby.Mode != 0)
                {
                    w.Write(match.Team1);
                    w.Write(match.Team2);
                }
                if (lobby.Mode == TeamStrike)
                {
                    w.Write(match.Round);
                }
            });
        }

        /// <summary>17 bytes: id, weapon slot, health, then x, y, z, yaw and head yaw as half floats.</summary>
        private static byte[] CreatePacket(GamePlayer player)
        {
            return Packet(w =>
            {
                w.Write((byte)PacketId.CREATE);
                w.Write(player.Id);
                w.Write(player.Weapon);
                w.Write(player.Health);
                foreach (float value in new[] { player.X, player.Y, player.Z, player.Yaw, 0f })
                {
                    w.Write(BitConverter.HalfToUInt16Bits((Half)value));
                }
            });
        }

        private static void Send(GamePlayer to, byte[] packet, Connection.Channel channel = Connection.Channel.ReliableOrdered)
        {
            switch (channel)
            {
                case Connection.Channel.Unreliable:
                    to.Connection.SendUnreliable(packet);
                    break;
                case Connection.Channel.Reliable:
                    to.Connection.SendReliable(packet);
                    break;
                default:
                    to.Connection.SendReliableOrdered(packet);
                    break;
            }
        }

        private static void SendAll(Match match, byte[] packet)
        {
            foreach (GamePlayer player in match.players)
            {
                Send(player, packet);
            }
        }

        private static void SendOthers(Match match, GamePlayer sender, byte[] packet, Connection.Channel channel = Connection.Channel.ReliableOrdered)
        {
            foreach (GamePlayer player in match.players.Where(p => p != sender))
            {
                Send(player, packet, channel);
            }
        }

        private static float Num(JsonNode node)
        {
            return node == null ? 0f : float.Parse(node.ToJsonString(), CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Backend;
using rmnp;
using UnityEngine;

/// <summary>
/// A second player: a plain rmnp client that joins a lobby with the connect data NetworkManager.Connect
/// sends (lobby, secret, user id, loadout), keeps the packets it receives and sends client messages.
/// </summary>
public sealed class Bot : IDisposable
{
    public readonly string User;
    /// <summary>The disconnect data, once the server has ended the connection.</summary>
    public byte[] Disconnect;
    private readonly Client client;
    private readonly List<byte[]> received = new List<byte[]>();

    /// <summary>Loadout: primary, secondary, special, 4 extensions, human skin, zombie skin, accessory (255: none).</summary>
    public Bot(Lobby lobby, string user, byte[] loadout = null)
    {
        User = user;
        client = new Client(lobby.Server);
        client.ServerDisconnect = (connection, data) => Disconnect = data ?? new byte[0];
        client.PacketHandler = (connection, packet, channel) =>
        {
            lock (received)
            {
                received.Add(packet);
            }
        };
        client.Connect(NetUtil.QuickWrite(w =>
        {
            w.Write(lobby.Id);
            w.Write(lobby.Secret);
            w.Write((byte)User.Length);
            w.Write(User.ToCharArray());
            w.Write(loadout ?? new byte[] { 16, 17, 255, 255, 255, 255, 255, 8, 12, 255 });
        }));
    }

    /// <summary>The packets received of one kind, oldest first.</summary>
    public List<byte[]> Received(NetworkManager.PacketId id)
    {
        lock (received)
        {
            return received.Where(p => p.Length > 0 && p[0] == (byte)id).ToList();
        }
    }

    public bool Synced
    {
        get { return Received(NetworkManager.PacketId.SYNC_COMPLETED).Count > 0; }
    }

    /// <summary>Its own player id: the first join it got.</summary>
    public byte Id
    {
        get { return Received(NetworkManager.PacketId.PLAYER_JOIN)[0][1]; }
    }

    /// <summary>The names in the joins it got, itself first.</summary>
    public List<string> Joined
    {
        get { return Received(NetworkManager.PacketId.PLAYER_JOIN).Select(p => Encoding.UTF8.GetString(p, 21, BitConverter.ToUInt16(p, 19))).ToList(); }
    }

    /// <summary>A client message, e.g. Send(2) to spawn.</summary>
    public void Send(params byte[] message)
    {
        client.Server.SendReliableOrdered(message);
    }

    public void Dispose()
    {
        client.Disconnect();
    }
}

/// <summary>A match test: a clean lobby table, lobbies and bots, and joining as match making does.</summary>
public abstract class MatchTest : GameTest
{
    private static readonly MethodInfo HandleJoin = typeof(Api).GetMethod("HandleJoin", BindingFlags.NonPublic | BindingFlags.Static);
    private readonly List<Bot> bots = new List<Bot>();
    private readonly long timeout = Config.CfgTimeoutThreshold;

    protected MatchTest()
    {
        ClearLobbies();
    }

    public override void Dispose()
    {
        foreach (Bot bot in bots)
        {
            bot.Dispose();
        }
        base.Dispose();
        ClearLobbies();
        Config.CfgTimeoutThreshold = timeout;
    }

    protected static GameServer Server
    {
        get { return Backend.GameServer; }
    }

    /// <summary>Ends every match and removes every lobby (the backend lives for the whole run).</summary>
    private static void ClearLobbies()
    {
        foreach (Lobby lobby in Backend.Lobbies.All())
        {
            Server.EndRound(lobby.Id, GameServer.EndTime);
            Backend.Lobbies.Remove(lobby.Id);
        }
    }

    protected static Lobby NewLobby(GameMode.Mode mode, string map = "Factory", int maxPlayers = 6, short maxTime = 300, short maxScore = 50, bool killCam = false)
    {
        return Backend.Lobbies.Create(mode + " lobby", "127.0.0.1:" + Backend.UdpPort, MapManager.GetId(map), (byte)mode, maxPlayers, maxTime, maxScore, killCam);
    }

    /// <summary>A bot that has joined the lobby and got its sync.</summary>
    protected Bot AddBot(Lobby lobby, string name = "Bot")
    {
        string botUser = "bot-" + Guid.NewGuid().ToString("N");
        Backend.GetAccount(botUser).Name = name;
        Bot bot = new Bot(lobby, botUser);
        bots.Add(bot);
        Frames.RunUntil(() => bot.Synced);
        return bot;
    }

    /// <summary>What match making does after mm/join or mm/create (Api.HandleJoin): loads the map, then connects.</summary>
    protected static void Join(byte map, string server, byte lobby, uint secret)
    {
        HandleJoin.Invoke(null, new object[] { map, server, lobby, secret });
        Frames.RunUntil(() => ActiveScene == MapManager.GetName(map) && Manager.Exists());
    }

    protected static void Join(Lobby lobby)
    {
        Join(lobby.Map, lobby.Server, lobby.Id, lobby.Secret);
    }

    /// <summary>Runs until the loading screen has gone (SYNC_COMPLETED).</summary>
    protected static void WaitForSync()
    {
        Frames.RunUntil(() => !Host.Commands.Find("Manager/Canvas/LoadingScreen").activeSelf);
    }

    /// <summary>This test's player on the game server, null while not in the lobby's match.</summary>
    protected GamePlayer Me(Lobby lobby)
    {
        Match match = Server.Find(lobby.Id);
        return match == null ? null : match.Players.Find(p => p.UserId == user);
    }

    /// <summary>The player spawns (the spawn screen's button), so does the bot, and the player shoots the bot
    /// dead with head shots (the shot-hit message 3 that PlayerShootLogic sends).</summary>
    protected static void KillBot(Bot bot)
    {
        int deaths = bot.Received(NetworkManager.PacketId.DESTROY).Count(p => p[1] == bot.Id);
        Host.Commands.Press("Manager/Canvas/SpawnScreen/Spawn");
        bot.Send((byte)NetworkManager.PacketId.PLAYER_SPAWN);
        NetworkManager network = Manager.Network();
        Frames.RunUntil(() => network.GetLocalPlayer().gameObject && network.GetPlayer(bot.Id).gameObject);
        byte[] shot = NetUtil.QuickWrite(w =>
        {
            w.Write((byte)NetworkManager.PacketId.PLAYER_SHOOT);
            w.Write(bot.Id);
            w.Write(true);
            w.Write(2f);
            w.Write(new byte[36]);
        });
        // Until the bot hears of its death (DESTROY) or of the round's end
        Connection server = network.GetServer();
        Frames.RunUntil(() =>
        {
            server.SendReliableOrdered(shot);
            return bot.Disconnect != null || bot.Received(NetworkManager.PacketId.DESTROY).Count(p => p[1] == bot.Id) > deaths;
        });
    }

    protected static bool Active(string path)
    {
        GameObject go = Host.Commands.Find(path);
        return go != null && go.activeInHierarchy;
    }
}

public static class BotActions
{
    /// <summary>The bot's shot hit on the player with the given id (message 3): head or body, distance, from the position.</summary>
    public static void Shoot(this Bot bot, byte target, bool headshot = true, float distance = 2f, Vector3 from = default(Vector3))
    {
        bot.Send(NetUtil.QuickWrite(w =>
        {
            w.Write((byte)NetworkManager.PacketId.PLAYER_SHOOT);
            w.Write(target);
            w.Write(headshot);
            w.Write(distance);
            w.Write(new byte[24]);
            NetUtil.Write(w, from);
        }));
    }
}

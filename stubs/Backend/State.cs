// Stand-in for the game server's stored data: the player accounts and the lobby table that match
// making and the game server share. Kept in memory for the life of the process.
using System;
using System.Collections.Generic;

namespace Backend
{
    /// <summary>
    /// One player's account. Fields are public so tests (and the game server) can read and set them.
    /// </summary>
    public sealed class Account
    {
        public readonly string Id;
        public string Name = string.Empty;
        public int Exp;
        public int Trophies;
        /// <summary>Currency 0 (silver) and currency 1 (gold).</summary>
        public readonly int[] Currencies = { 1000, 25 };
        public int Grenades = 2;
        public bool Banned;
        /// <summary>
        /// Owned items by id with their count: weapons "w16" (the count is the weapon level, 1-5),
        /// extensions "w16_e0", skins "s8", chests "c0", accessories "a4".
        /// </summary>
        public readonly Dictionary<string, int> Items = new Dictionary<string, int>
        {
            { "w16", 1 }, { "w17", 1 }, { "s8", 1 }, { "s12", 1 }
        };
        /// <summary>Daily mission progress (complete at 25) and the Unix time it opens again.</summary>
        public int MissionValue;
        public long MissionTimestamp;
        /// <summary>The user who invited this one, and the exp thresholds the inviter has collected for it.</summary>
        public string Referrer;
        public readonly HashSet<int> ReferralCollected = new HashSet<int>();
        /// <summary>The highest level whose level-up reward was collected.</summary>
        public int RewardedLevel = 1;
        /// <summary>The currency 0 payout of the last round, which game/double pays once more; -1 when there is none
        /// to double (no round end yet, or it was doubled).</summary>
        public int LastRoundScore = -1;

        public Account(string id)
        {
            Id = id;
        }

        public int Level
        {
            get { return GetLevel(Exp); }
        }

        public int Count(string item)
        {
            int count;
            return Items.TryGetValue(item, out count) ? count : 0;
        }

        /// <summary>
        /// The client's level curve (MenuUtil.GetLevel): reaching level L+1 costs 25 + L*25 exp.
        /// </summary>
        public static int GetLevel(int exp)
        {
            int level = 1;
            while (exp >= 25 + level * 25)
            {
                exp -= 25 + level * 25;
                level++;
            }
            return level;
        }
    }

    public sealed class Lobby
    {
        public byte Id;
        public string Name;
        /// <summary>Address of the game server, "127.0.0.1:&lt;udp port&gt;".</summary>
        public string Server;
        public byte Map;
        public byte Mode;
        /// <summary>Set by the game server as players join and leave.</summary>
        public int Players;
        public int MaxPlayers;
        public short MaxTime;
        public short MaxScore;
        public bool KillCam;
        public bool Ending;
        public uint Secret;
    }

    /// <summary>
    /// The open lobbies, shared by match making (HTTP) and the game server (UDP).
    /// </summary>
    public sealed class LobbyTable
    {
        private readonly List<Lobby> lobbies = new List<Lobby>();
        private readonly Random random = new Random();

        /// <summary>Adds a lobby with the lowest free id from 1; null when all 255 are taken.</summary>
        public Lobby Create(string name, string server, byte map, byte mode, int maxPlayers, short maxTime, short maxScore, bool killCam)
        {
            lock (lobbies)
            {
                for (int id = 1; id < 256; id++)
                {
                    if (lobbies.Exists(l => l.Id == id))
                    {
                        continue;
                    }
                    Lobby lobby = new Lobby
                    {
                        Id = (byte)id, Name = name, Server = server, Map = map, Mode = mode, MaxPlayers = maxPlayers,
                        MaxTime = maxTime, MaxScore = maxScore, KillCam = killCam, Secret = (uint)random.NextInt64(1, uint.MaxValue)
                    };
                    lobbies.Add(lobby);
                    return lobby;
                }
                return null;
            }
        }

        public Lobby Find(byte id)
        {
            lock (lobbies)
            {
                return lobbies.Find(l => l.Id == id);
            }
        }

        public bool Remove(byte id)
        {
            lock (lobbies)
            {
                return lobbies.RemoveAll(l => l.Id == id) > 0;
            }
        }

        /// <summary>A copy of the list, in creation order.</summary>
        public List<Lobby> All()
        {
            lock (lobbies)
            {
                return new List<Lobby>(lobbies);
            }
        }
    }
}

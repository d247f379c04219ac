// Stand-in for the game's server: the HTTP API under /api/v3/ that ServerRequest calls, answering
// in the shapes the callers in src/ read. Listens on 127.0.0.1 only; the user is the X-User-Id header.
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

namespace Backend
{
    public static class Program
    {
        public static void Main()
        {
            string port = Environment.GetEnvironmentVariable("BACKEND_HTTP_PORT");
            using (BackendServer server = new BackendServer(string.IsNullOrEmpty(port) ? 8780 : int.Parse(port)))
            {
                int.TryParse(Environment.GetEnvironmentVariable("BACKEND_LAG"), out server.GameServer.Lag);
                Console.WriteLine("Backend: " + server.ApiUrl + " (game servers at 127.0.0.1:" + server.UdpPort + ")");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    public sealed class BackendServer : IDisposable
    {
        private const int MaxWeaponLevel = 5;
        private const int MapCount = 5;
        private const string Prefix = "/api/v3/";
        // A 16x9 PNG, the thumbnail of every video.
        private static readonly byte[] Thumbnail = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAABAAAAAJCAIAAAC0SDtlAAAAFElEQVR42mM4ISdHEmIY1TAoNAAAYNuSQQnBL0kAAAAASUVORK5CYII=");
        private static readonly string[] ArgumentRoutes =
        {
            "account/reward/referral/", "buy/weapon/", "buy/unlock/", "buy/skin/", "buy/upgrade/", "buy/medals/silver/",
            "buy/chest/", "buy/accessory/", "buy/extension/", "game/chest/", "game/collect/level_rewad/",
            "game/collect/referral/", "get/youtube/statistics/", "get/user/exp/", "mm/join/"
        };

        /// <summary>Served by get/content and get/controlling; tests may change them.</summary>
        public readonly JsonObject Content;
        public readonly JsonObject Controlling;
        public readonly LobbyTable Lobbies = new LobbyTable();
        /// <summary>While set, account/auth fails (the client shows its maintenance dialog).</summary>
        public bool Maintenance;

        private readonly JsonObject videos;
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly object gate = new object();
        private readonly Random random = new Random();
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;
        private bool allowIap;

        public int HttpPort { get; private set; }

        /// <summary>
        /// The game server's bound UDP port that lobbies point at: BACKEND_UDP_PORT, else 8781, or a free port when
        /// the HTTP port is picked too (httpPort 0).
        /// </summary>
        public int UdpPort { get; set; }

        /// <summary>The UDP game server, started and stopped with this server.</summary>
        public readonly GameServer GameServer;

        public string ApiUrl
        {
            get { return "http://127.0.0.1:" + HttpPort + "/api"; }
        }

        /// <summary>Starts listening at once; port 0 picks a free port.</summary>
        public BackendServer(int httpPort = 0)
        {
            Content = Load("content.json");
            Controlling = Load("controlling.json");
            videos = Load("youtube.json")["videos"].AsObject();
            string udp = Environment.GetEnvironmentVariable("BACKEND_UDP_PORT");
            GameServer = new GameServer(this, !string.IsNullOrEmpty(udp) ? int.Parse(udp) : httpPort == 0 ? 0 : 8781);
            UdpPort = GameServer.Port;
            HttpPort = httpPort != 0 ? httpPort : FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + HttpPort + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "Backend HTTP" };
            thread.Start();
        }

        /// <summary>The user's account, created fresh on first use.</summary>
        public Account GetAccount(string userId)
        {
            lock (gate)
            {
                Account account;
                if (!accounts.TryGetValue(userId, out account))
                {
                    account = new Account(userId);
                    accounts.Add(userId, account);
                }
                return account;
            }
        }

        /// <summary>account/iap refuses every receipt unless a test allowed it here.</summary>
        public void AllowIapForTest(bool allow)
        {
            allowIap = allow;
        }

        public void Dispose()
        {
            listener.Close();
            thread.Join();
            GameServer.Dispose();
        }

        private static JsonObject Load(string file)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file))).AsObject();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Backend: " + e);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int status = 200;
            object answer;
            try
            {
                if (path.StartsWith("/thumbnails/"))
                {
                    answer = Thumbnail;
                }
                else if (path.StartsWith(Prefix))
                {
                    string host = request.Url.GetLeftPart(UriPartial.Authority);
                    lock (gate)
                    {
                        answer = Route(path.Substring(Prefix.Length).TrimEnd('/'), request.Headers["X-User-Id"], body, host);
                    }
                }
                else
                {
                    throw new Refusal(404, "no such route");
                }
            }
            catch (Refusal refusal)
            {
                status = refusal.Status;
                answer = new JsonObject { ["error"] = refusal.Message };
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Backend: " + path + ": " + e);
                status = 500;
                answer = new JsonObject { ["error"] = e.Message };
            }
            byte[] bytes = answer as byte[] ?? Encoding.UTF8.GetBytes(answer is JsonNode node ? node.ToJsonString() : (string)answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = answer is byte[] ? "image/png" : answer is JsonNode ? "application/json" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Answers one API route: a JsonNode (sent as JSON), a string (plain text), or a Refusal.</summary>
        private object Route(string route, string userId, string body, string host)
        {
            string arg = null;
            foreach (string prefix in ArgumentRoutes)
            {
                if (route.StartsWith(prefix))
                {
                    arg = route.Substring(prefix.Length);
                    route = prefix + "*";
                    break;
                }
            }

            // Routes that need no user
            switch (route)
            {
                case "get/controlling":
                    return Controlling;
                case "get/content":
                    return Content;
                case "get/youtube/space":
                    JsonObject space = new JsonObject();
                    foreach (string id in videos.Select(v => v.Key))
                    {
                        space[space.Count.ToString()] = id;
                    }
                    return space;
                case "get/youtube/statistics/*":
                    return Statistics(arg, host);
                case "get/user/exp/*":
                    Account other;
                    if (!accounts.TryGetValue(arg, out other))
                    {
                        throw new Refusal(404, "unknown user");
                    }
                    return other.Exp.ToString();
                case "get/leaderboards/trophies":
                    JsonObject board = new JsonObject();
                    foreach (Account entry in accounts.Values.Where(x => x.Trophies > 0).OrderByDescending(x => x.Trophies).Take(100))
                    {
                        board[entry.Id] = new JsonObject { ["username"] = entry.Name, ["value"] = entry.Trophies };
                    }
                    return board;
                case "mm/lobbies":
                    JsonArray list = new JsonArray();
                    foreach (Lobby l in Lobbies.All())
                    {
                        list.Add(new JsonObject
                        {
                            ["id"] = l.Id, ["name"] = l.Name, ["server"] = l.Server, ["map"] = l.Map, ["mode"] = l.Mode,
                            ["players"] = l.Players, ["maxPlayers"] = l.MaxPlayers, ["ending"] = l.Ending
                        });
                    }
                    return new JsonObject { ["count"] = list.Count, ["lobbies"] = list };
                case "mm/create":
                    return CreateLobby(body);
                case "mm/join/*":
                    int slash = arg.LastIndexOf('/');
                    byte lobbyId;
                    Lobby lobby = slash > 0 && byte.TryParse(arg.Substring(slash + 1), out lobbyId) ? Lobbies.Find(lobbyId) : null;
                    if (lobby == null || lobby.Server != arg.Substring(0, slash))
                    {
                        throw new Refusal(404, "no such lobby");
                    }
                    if (lobby.Ending)
                    {
                        throw new Refusal(406, "the round ends soon");
                    }
                    if (lobby.Players >= lobby.MaxPlayers)
                    {
                        throw new Refusal(403, "the lobby is full");
                    }
                    return new JsonObject { ["secret"] = lobby.Secret };
            }

            if (string.IsNullOrEmpty(userId))
            {
                throw new Refusal(401, "no X-User-Id");
            }
            Account a = GetAccount(userId);
            switch (route)
            {
                case "account/auth":
                    if (Maintenance)
                    {
                        throw new Refusal(503, "maintenance");
                    }
                    if (body.Trim().Length > 0)
                    {
                        a.Name = body.Trim();
                    }
                    return Done(a);
                case "account/iap":
                    return Iap(a, body);
                case "account/reward/referral/*":
                    Account inviter;
                    if (!accounts.TryGetValue(arg, out inviter) || inviter == a)
                    {
                        throw new Refusal(400, "unknown referrer");
                    }
                    if (a.Referrer != null)
                    {
                        throw new Refusal(409, "already referred");
                    }
                    a.Referrer = inviter.Id;
                    a.Currencies[1] += Int(Controlling["invited_bonus"]);
                    return Done(a);

                case "buy/grenade":
                    JsonNode grenade = Content["grenade"];
                    if (a.Grenades >= Int(grenade["max"]))
                    {
                        throw new Refusal(409, "grenades full");
                    }
                    Pay(a, grenade);
                    a.Grenades++;
                    return Done(a);
                case "buy/weapon/*":
                case "buy/unlock/*":
                    JsonNode weapon = Item("weapons", arg);
                    if (Int(weapon["rarity"]) == 4)
                    {
                        throw new Refusal(403, "store only");
                    }
                    if (a.Count(arg) > 0)
                    {
                        throw new Refusal(409, "already owned");
                    }
                    // buy/unlock buys a weapon before its required level
                    if (route == "buy/weapon/*" && Int(weapon["level"]) > a.Level)
                    {
                        throw new Refusal(403, "level too low");
                    }
                    Pay(a, weapon);
                    a.Items[arg] = 1;
                    return Done(a);
                case "buy/upgrade/*":
                    JsonNode upgraded = Item("weapons", arg);
                    int level = a.Count(arg);
                    if (level <= 0 || level >= MaxWeaponLevel || Int(upgraded["type"]) != 0 || Int(upgraded["rarity"]) == 4)
                    {
                        throw new Refusal(409, "cannot upgrade");
                    }
                    // LoadoutManager.UpgradeWeapon's price
                    int price = Int(upgraded["price"]);
                    Pay(a, Int(upgraded["currency"]), price / 2 + (int)(price * 0.1f * level));
                    a.Items[arg] = level + 1;
                    return Done(a);
                case "buy/skin/*":
                    return BuyOnce(a, arg, Item("skins", arg));
                case "buy/accessory/*":
                    return BuyOnce(a, arg, Item("accessories", arg));
                case "buy/chest/*":
                    Pay(a, Item("chests", arg));
                    a.Items[arg] = a.Count(arg) + 1;
                    return Done(a);
                case "buy/extension/*":
                    int cut = arg.IndexOf('_');
                    string weaponId = cut > 0 ? arg.Substring(0, cut) : arg;
                    JsonNode factorOf = Item("weapons", weaponId);
                    JsonNode extension = Item("extensions", arg.Substring(cut + 1));
                    if (a.Count(weaponId) <= 0 || a.Count(arg) > 0)
                    {
                        throw new Refusal(409, "weapon not owned or extension owned");
                    }
                    // ExtensionsMenu's price: the base price times the weapon's factor
                    Pay(a, Int(extension["currency"]), (int)(Int(extension["price"]) * (float)Num(factorOf["extension_factor"])));
                    a.Items[arg] = 1;
                    return Done(a);
                case "buy/medals/silver/*":
                    JsonNode silver = Controlling["silver"][arg];
                    if (silver == null)
                    {
                        throw new Refusal(400, "no such exchange");
                    }
                    Pay(a, 1, int.Parse(arg));
                    a.Currencies[0] += Int(silver);
                    return Done(a);

                case "game/double":
                    // The round-end screen shows the score again and 1 gold, a score of 0 included
                    if (a.LastRoundScore < 0)
                    {
                        throw new Refusal(409, "nothing to double");
                    }
                    a.Currencies[0] += a.LastRoundScore;
                    a.Currencies[1] += 1;
                    a.LastRoundScore = -1;
                    return Done(a);
                case "game/mission/collect/daily_mission":
                    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    if (a.MissionValue < 25 || now < a.MissionTimestamp)
                    {
                        throw new Refusal(409, "mission not complete");
                    }
                    a.Items["c0"] = a.Count("c0") + 1;
                    a.MissionValue = 0;
                    // The next mission opens at the next midnight (UTC).
                    a.MissionTimestamp = now - now % (24 * 60 * 60) + 24 * 60 * 60;
                    return Done(a);
                case "game/chest/*":
                    return OpenChest(a, arg.EndsWith("/open") ? arg.Substring(0, arg.Length - 5) : arg);
                case "game/collect/level_rewad/*":
                    int reached;
                    if (!int.TryParse(arg, out reached) || reached <= a.RewardedLevel || reached > a.Level)
                    {
                        throw new Refusal(409, "no level reward");
                    }
                    a.Currencies[0] += (int)(Num(Controlling["level_reward"]["silver"]) * reached);
                    a.Currencies[1] += (int)(Num(Controlling["level_reward"]["gold"]) * reached);
                    a.RewardedLevel = reached;
                    return Done(a);
                case "game/collect/referral/*":
                    Account friend;
                    if (!accounts.TryGetValue(arg, out friend) || friend.Referrer != a.Id)
                    {
                        throw new Refusal(400, "not invited by this user");
                    }
                    int granted = 0;
                    foreach (KeyValuePair<string, JsonNode> reward in Controlling["referral"].AsObject())
                    {
                        int threshold = int.Parse(reward.Key);
                        if (friend.Exp >= threshold && friend.ReferralCollected.Add(threshold))
                        {
                            Grant(a, (string)reward.Value["path"], Int(reward.Value["value"]));
                            granted++;
                        }
                    }
                    if (granted == 0)
                    {
                        throw new Refusal(409, "nothing to collect");
                    }
                    return Done(a);

                case "get/user":
                    JsonObject user = Values(a);
                    user["uid"] = a.Id;
                    user["username"] = a.Name;
                    user["level"] = a.Level;
                    user["grenades"] = a.Grenades;
                    user["banned"] = a.Banned;
                    return user;
                case "get/user/values":
                    return Values(a);
                case "get/user/inventory":
                    return Inventory(a);
                case "get/user/missions":
                    return new JsonObject
                    {
                        ["daily_mission"] = new JsonObject { ["value"] = a.MissionValue, ["timestamp"] = a.MissionTimestamp }
                    };
                case "get/friendinvite":
                    JsonObject friends = new JsonObject();
                    foreach (Account invited in accounts.Values.Where(x => x.Referrer == a.Id))
                    {
                        JsonObject entry = new JsonObject { ["username"] = invited.Name };
                        foreach (int threshold in invited.ReferralCollected)
                        {
                            entry[threshold.ToString()] = true;
                        }
                        friends[invited.Id] = entry;
                    }
                    // FriendInvite reads the text "null" as nobody invited
                    return friends.Count == 0 ? "null" : friends;
            }
            throw new Refusal(404, "no such route");
        }

        private JsonNode Item(string kind, string id)
        {
            JsonNode item = Content[kind]?[id];
            if (item == null)
            {
                throw new Refusal(400, "unknown item " + id);
            }
            return item;
        }

        private static void Pay(Account a, JsonNode item)
        {
            Pay(a, Int(item["currency"]), Int(item["price"]));
        }

        private static void Pay(Account a, int currency, int price)
        {
            if (currency < 0 || currency > 1)
            {
                throw new Refusal(400, "unknown currency");
            }
            if (a.Currencies[currency] < price)
            {
                throw new Refusal(402, "not enough currency " + currency);
            }
            a.Currencies[currency] -= price;
        }

        /// <summary>Skins and accessories: bought once.</summary>
        private static JsonNode BuyOnce(Account a, string id, JsonNode item)
        {
            if (a.Count(id) > 0)
            {
                throw new Refusal(409, "already owned");
            }
            Pay(a, item);
            a.Items[id] = 1;
            return Done(a);
        }

        /// <summary>Picks one of the chest's rewards at random and grants it; {"success": false} without a chest.</summary>
        private JsonNode OpenChest(Account a, string chestId)
        {
            JsonNode chest = Content["chests"]?[chestId];
            if (chest == null || a.Count(chestId) <= 0)
            {
                return new JsonObject { ["success"] = false };
            }
            a.Items[chestId] = a.Count(chestId) - 1;
            List<JsonNode> rewards = chest["rewards"].AsObject().Select(r => r.Value).ToList();
            JsonNode reward = rewards[random.Next(rewards.Count)];
            Grant(a, (string)reward["path"], Int(reward["value"]));
            return new JsonObject { ["success"] = true, ["reward"] = reward.DeepClone() };
        }

        /// <summary>
        /// Grants a reward by its path: "inventory/currency/&lt;0|1&gt;", "inventory/grenades",
        /// "inventory/weapons/w&lt;n&gt;" (a level more, up to 5), "inventory/chests/c&lt;n&gt;",
        /// "inventory/skins/s&lt;n&gt;" or "inventory/accessories/a&lt;n&gt;" (owned).
        /// </summary>
        private void Grant(Account a, string path, int value)
        {
            string id = path.Substring(path.LastIndexOf('/') + 1);
            if (path.StartsWith("inventory/currency/"))
            {
                a.Currencies[int.Parse(id)] += value;
            }
            else if (path == "inventory/grenades")
            {
                a.Grenades = Math.Min(Int(Content["grenade"]["max"]), a.Grenades + value);
            }
            else if (path.StartsWith("inventory/weapons/"))
            {
                a.Items[id] = Math.Min(MaxWeaponLevel, a.Count(id) + value);
            }
            else if (path.StartsWith("inventory/chests/"))
            {
                a.Items[id] = a.Count(id) + value;
            }
            else
            {
                a.Items[id] = 1;
            }
        }

        /// <summary>Checks a store receipt (Unity IAP, Google Play payload) and grants its gold; "success".</summary>
        private object Iap(Account a, string body)
        {
            if (!allowIap)
            {
                throw new Refusal(403, "purchase not verified");
            }
            string product;
            try
            {
                product = (string)Unwrap(Unwrap(JsonNode.Parse(body)["Payload"])["json"])["productId"];
            }
            catch (Exception)
            {
                throw new Refusal(400, "bad receipt");
            }
            JsonNode gold = product == null ? null : Controlling["iap"][product];
            if (gold == null)
            {
                throw new Refusal(400, "unknown product");
            }
            a.Currencies[1] += Int(gold);
            // The starter package also holds accessory a4 (Purchaser shows it bought once a4 is owned)
            if (product == "starter_package")
            {
                a.Items["a4"] = 1;
            }
            return "success";
        }

        /// <summary>A receipt part may still be JSON text inside a string.</summary>
        private static JsonNode Unwrap(JsonNode node)
        {
            string text;
            return node is JsonValue value && value.TryGetValue(out text) ? JsonNode.Parse(text) : node;
        }

        private JsonNode CreateLobby(string body)
        {
            JsonNode settings;
            try
            {
                settings = JsonNode.Parse(body);
            }
            catch (Exception)
            {
                throw new Refusal(400, "bad settings");
            }
            int map = Int(settings["mapId"]);
            int mode = Int(settings["mode"]);
            int maxPlayers = Int(settings["maxPlayers"]);
            if (map < 0 || map >= MapCount || mode < 0 || mode > 2 || maxPlayers < 1 || maxPlayers > 255)
            {
                throw new Refusal(400, "bad settings");
            }
            Lobby lobby = Lobbies.Create((string)settings["name"] ?? string.Empty, "127.0.0.1:" + UdpPort, (byte)map, (byte)mode,
                maxPlayers, (short)Int(settings["maxTime"]), (short)Int(settings["maxScore"]), settings["killCam"] != null && (bool)settings["killCam"]);
            if (lobby == null)
            {
                throw new Refusal(503, "no free lobby");
            }
            return new JsonObject { ["server"] = lobby.Server, ["id"] = lobby.Id, ["secret"] = lobby.Secret };
        }

        private JsonNode Statistics(string id, string host)
        {
            JsonNode video = videos[id];
            if (video == null)
            {
                throw new Refusal(404, "unknown video");
            }
            JsonObject snippet = new JsonObject
            {
                ["title"] = (string)video["title"],
                ["channelTitle"] = (string)video["channel"],
                ["thumbnails"] = new JsonObject { ["high"] = new JsonObject { ["url"] = host + "/thumbnails/" + id + ".png" } }
            };
            JsonObject statistics = new JsonObject
            {
                ["viewCount"] = Int(video["views"]).ToString(), ["likeCount"] = Int(video["likes"]).ToString()
            };
            return new JsonObject
            {
                ["items"] = new JsonArray(new JsonObject { ["id"] = id, ["snippet"] = snippet, ["statistics"] = statistics })
            };
        }

        private static JsonObject Values(Account a)
        {
            return new JsonObject
            {
                ["exp"] = a.Exp, ["trophies"] = a.Trophies, ["currency_0"] = a.Currencies[0], ["currency_1"] = a.Currencies[1]
            };
        }

        private static JsonObject Done(Account a)
        {
            JsonObject done = Values(a);
            done["success"] = true;
            return done;
        }

        private static JsonObject Inventory(Account a)
        {
            JsonObject weapons = new JsonObject(), extensions = new JsonObject(), skins = new JsonObject();
            JsonObject chests = new JsonObject(), accessories = new JsonObject();
            foreach (KeyValuePair<string, int> item in a.Items)
            {
                switch (item.Key[0])
                {
                    case 'w':
                        (item.Key.Contains('_') ? extensions : weapons)[item.Key] = item.Value;
                        break;
                    case 's':
                        // The client names skins with dots where the server's ids have dashes
                        skins[item.Key.Replace("-", ".")] = item.Value;
                        break;
                    case 'c':
                        chests[item.Key] = item.Value;
                        break;
                    case 'a':
                        accessories[item.Key] = item.Value;
                        break;
                }
            }
            return new JsonObject
            {
                ["banned"] = a.Banned, ["grenades"] = a.Grenades, ["weapons"] = weapons, ["extensions"] = extensions,
                ["skins"] = skins, ["chests"] = chests, ["accessories"] = accessories
            };
        }

        private static double Num(JsonNode node)
        {
            return node == null ? 0 : double.Parse(node.ToJsonString(), CultureInfo.InvariantCulture);
        }

        private static int Int(JsonNode node)
        {
            return (int)Num(node);
        }

        /// <summary>Ends a request with an HTTP error status.</summary>
        private sealed class Refusal : Exception
        {
            public readonly int Status;

            public Refusal(int status, string message) : base(message)
            {
                Status = status;
            }
        }
    }
}

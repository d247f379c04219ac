/*
 * Joins a game server over the rmnp client and keeps the client's view of the match in step with
 * it. Connect sends a handshake built from the saved loadout. Incoming packets go to OnPacket,
 * which dispatches on the first byte to the Handle* methods. Those methods parse the bytes and
 * update the players dictionary under playersMutex. Unity-side work (objects, UI, game mode) is
 * posted through UnityThread.Invoke, because the client callbacks may arrive off the main thread.
 * Disconnect and timeout callbacks tear down player objects and show the matching overlay or error
 * dialog.
 */
using rmnp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SimpleLocalization;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityThread))]
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Values follow declaration order, from 0 (PLAYER_JOIN) to 15 (ROUND_END), and are compared
    /// with the first byte of every packet, so reordering them changes the wire format.
    /// </summary>
    public enum PacketId : byte
    {
        PLAYER_JOIN,
        PLAYER_LEAVE,
        PLAYER_SPAWN,
        PLAYER_SHOOT,
        PLAYER_CHANGE_WEAPON,
        PLAYER_POINTS,
        PLAYER_HEAL,
        PLAYER_DIE,
        PLAYER_DAMAGE_OTHER,
        GAME_MODE,
        SYNC_COMPLETED,
        CREATE,
        DESTROY,
        RPC,
        ROUND_START,
        ROUND_END
    }

    /// <summary>
    /// Read from the first byte of a disconnect packet; 0 (NONE) has no case in OnDisconnect, so it
    /// shows nothing beyond the shared teardown.
    /// </summary>
    private enum DisconnectReason : byte
    {
        NONE,
        MAX_PLAYERS,
        ROUND_END,
        LOBBY_NOT_FOUND,
        WRONG_CREDENTIALS,
        INVALID_LOADOUT,
        TOO_FEW_PLAYERS
    }

    public GameObject playerPrefab;

    [Header("Error Handling")]
    public GameObject errorDialog;
    public Text errorMessage;

    private Client client;
    private bool isConnected;
    /// <summary>
    /// Stays true until SYNC_COMPLETED arrives. While it is true, joins add no feed entry and
    /// created players lose their SpawnIndication.
    /// </summary>
    private bool isSyncing = true;

    /// <summary>
    /// Set to the first player whose join packet arrives, and reset to null on disconnect.
    /// </summary>
    private NetPlayer localPlayer;
    private readonly object playersMutex = new object();
    private Dictionary<byte, NetPlayer> players = new Dictionary<byte, NetPlayer>();

    public void Connect(string serverIP, byte lobby, uint secret)
    {
        // These are global rmnp settings, assigned before the client is constructed.
        Config.CfgParallelListenerCount = 1;
        Config.CfgMaxPing = 8000;
        Config.CfgTimeoutThreshold = 8000L;
        client = new Client(serverIP);
        client.ServerConnect = OnConnect;
        client.ServerDisconnect = OnDisconnect;
        client.ServerTimeout = OnTimeout;
        client.PacketHandler = OnPacket;

        // The handshake order is: lobby, secret, id length, id chars, three weapon ids, four
        // extension slots, two skins, accessory. Each saved id has its one-letter prefix stripped,
        // so "w16" is sent as 16.
        string playerId = MenuUtil.UID();
        string primary = PlayerPrefs.GetString("MAIN_WEAPON", "w16");
        // 255 marks an empty slot, the same sentinel ReadOptionalByte turns into null.
        byte[] extensions = { 255, 255, 255, 255 };
        // Each entry loses its first character. An "l" entry then fills slot 2, an "s" entry fills
        // slot 3, and a bare number fills the slot equal to its own value. For example,
        // "x0,xl3,xs7" yields {0, 255, 3, 7}. A bare number must be 0–3 to index the array, and
        // byte.Parse throws on non-numeric text.
        foreach (string ext in PlayerPrefs.GetString("EXTENSION_" + primary).Split(','))
        {
            if (ext.Length == 0) continue;
            string extension = ext.Substring(1);
            if (extension.StartsWith("l"))
                extensions[2] = byte.Parse(extension.Substring(1));
            else if (extension.StartsWith("s"))
                extensions[3] = byte.Parse(extension.Substring(1));
            else
            {
                byte slot = byte.Parse(extension);
                extensions[slot] = slot;
            }
        }
        client.Connect(NetUtil.QuickWrite(w =>
        {
            w.Write(lobby);
            w.Write(secret);
            // The length byte counts characters of the id, not encoded bytes.
            w.Write((byte)playerId.Length);
            w.Write(playerId.ToArray());
            w.Write(byte.Parse(primary.Substring(1)));
            w.Write(byte.Parse(PlayerPrefs.GetString("SECONDARY_WEAPON", "w17").Substring(1)));
            w.Write(byte.Parse(PlayerPrefs.GetString("SPECIAL_WEAPON", "w255").Substring(1)));
            w.Write(extensions);
            w.Write(byte.Parse(PlayerPrefs.GetString("PLAYER_HUMAN_SKIN", "s8").Substring(1)));
            w.Write(byte.Parse(PlayerPrefs.GetString("PLAYER_ZOMBIE_SKIN", "s12").Substring(1)));
            w.Write(byte.Parse(PlayerPrefs.GetString("ACCESSORY", "a255").Substring(1)));
        }));
    }

    private void OnDestroy()
    {
        if (client != null)
        {
            client.Disconnect();
        }
    }

    private void OnConnect(Connection connection, byte[] packet)
    {
        Debug.Log("connected");
        isConnected = true;
    }

    /// <summary>
    /// Called by the client and also directly by Disconnect with null arguments. A null or empty
    /// packet takes the generic error branch (code 6).
    /// </summary>
    private void OnDisconnect(Connection connection, byte[] packet)
    {
        isConnected = false;
        UnityThread.Invoke(() =>
        {
            Debug.Log("disconnected");
            if (packet != null && packet.Length > 0)
            {
                Debug.Log("Disconnect Packet: " + packet[0]);
                switch ((DisconnectReason)packet[0])
                {
                    case DisconnectReason.MAX_PLAYERS:
                        Manager.UI().overlayScreen.fullServer.SetActive(true);
                        break;
                    case DisconnectReason.ROUND_END:
                        // The round-end reason is an optional second byte and defaults to 0 when
                        // the packet is a single byte.
                        int reason = packet.Length == 2 ? packet[1] : 0;
                        Manager.Game().EndGame((GameMode.RoundEndReason)reason);
                        Manager.UI().OnRoundEnd();
                        break;
                    case DisconnectReason.LOBBY_NOT_FOUND:
                    case DisconnectReason.WRONG_CREDENTIALS:
                        ShowErrorHandling(4, packet[0].ToString());
                        break;
                    case DisconnectReason.INVALID_LOADOUT:
                        ShowErrorHandling(5, packet[0].ToString());
                        break;
                    case DisconnectReason.TOO_FEW_PLAYERS:
                        Manager.UI().overlayScreen.tooFewPlayers.SetActive(true);
                        break;
                }
            }
            else
            {
                ShowErrorHandling(6, "none-error-message");
            }
            localPlayer = null;
            // The teardown runs on the main thread, because DestroyObject touches Unity objects.
            lock (playersMutex)
            {
                foreach (NetPlayer player in players.Values)
                {
                    player.DestroyObject();
                }
                players.Clear();
            }
            // The scene camera is restored only when the round-end screen is not already showing
            // its own camera.
            if (!Manager.UI().roundEndScreen.roundEndCamera.activeInHierarchy)
            {
                Manager.UI().sceneCamera.SetActive(true);
            }
        });
    }

    /// <summary>
    /// A timeout only shows the error dialog. Players and isConnected are left as they are.
    /// </summary>
    private void OnTimeout(Connection connection, byte[] packet)
    {
        Debug.Log("timeout");
        UnityThread.Invoke(() =>
        {
            ShowErrorHandling(7, "timeout");
        });
    }

    private void OnPacket(Connection connection, byte[] packet, Connection.Channel channel)
    {
        if (packet.Length == 0)
        {
            return;
        }
        // PacketIds with no case here, such as PLAYER_SPAWN or PLAYER_SHOOT, are silently dropped.
        switch ((PacketId)packet[0])
        {
            case PacketId.PLAYER_JOIN:
                HandlePlayerJoin(packet);
                break;
            case PacketId.PLAYER_LEAVE:
                HandlePlayerLeave(packet);
                break;
            case PacketId.PLAYER_POINTS:
                HandlePlayerPoints(packet);
                break;
            case PacketId.GAME_MODE:
                HandleGameMode(packet);
                break;
            case PacketId.SYNC_COMPLETED:
                HandleSyncCompleted(packet);
                break;
            case PacketId.CREATE:
                HandleCreate(packet);
                break;
            case PacketId.DESTROY:
                HandleDestroy(packet);
                break;
            case PacketId.RPC:
                HandleRpc(packet);
                break;
            case PacketId.ROUND_START:
                HandleRoundStart(packet);
                break;
            case PacketId.ROUND_END:
                HandleRoundEnd(packet);
                break;
        }
    }

    private void HandlePlayerJoin(byte[] packet)
    {
        // Fixed fields take 24 bytes (19 before the name length, 2 for it, 3 after). The UTF-8
        // name fills the rest, so a join is only read at 24 bytes or more.
        if (packet.Length < 24)
        {
            return;
        }
        NetPlayer player = new NetPlayer()
        {
            loadout = new PlayerLoadout.Loadout(),
            points = new NetPlayer.Points()
        };
        NetUtil.QuickRead(packet, r =>
        {
            r.ReadByte();
            player.id = r.ReadByte();
            player.loadout.primary = r.ReadByte();
            player.loadout.secondary = r.ReadByte();
            player.loadout.special = ReadOptionalByte(r);
            player.loadout.primaryLevel = r.ReadByte();
            player.loadout.primaryExtensions = new byte?[] { ReadOptionalByte(r), ReadOptionalByte(r), ReadOptionalByte(r), ReadOptionalByte(r) };
            player.loadout.humanSkin = r.ReadByte();
            player.loadout.zombieSkin = r.ReadByte();
            player.loadout.accessory = ReadOptionalByte(r);
            player.loadout.grenades = r.ReadByte();
            HandlePlayerPoints(player, r);
            int nameSize = r.ReadUInt16();
            player.name = Encoding.UTF8.GetString(r.ReadBytes(nameSize));
            player.team = r.ReadByte();
            player.zombie = r.ReadBoolean();
            player.level = r.ReadByte();
        });
        lock (playersMutex)
        {
            // Dictionary.Add throws if a join arrives for an id that is already present.
            players.Add(player.id, player);
        }
        // The first join received is taken to be the local player, so the server must announce
        // this client before any others.
        if (localPlayer == null)
        {
            localPlayer = player;
        }
        Debug.Log("player #" + player.id + " joined");
        if (!isSyncing)
        {
            UnityThread.Invoke(() =>
            {
                Manager.UI().overlayScreen.AddFeed(player, true);
            });
        }
        OnPlayersChange();
    }

    private void HandlePlayerLeave(byte[] packet)
    {
        if (packet.Length != 2)
        {
            return;
        }
        // The local player's own leave is ignored, so its entry stays until disconnect.
        if (packet[1] == localPlayer.id)
        {
            return;
        }
        NetPlayer player = null;
        // Removal happens under the lock on the receiving side. Destroying the object and adding
        // the feed entry are deferred to the main thread.
        lock (playersMutex)
        {
            if (players.ContainsKey(packet[1]))
            {
                player = players[packet[1]];
                players.Remove(packet[1]);
            }
        }
        OnPlayersChange();
        if (player != null)
        {
            Debug.Log("player #" + packet[1] + " left");
            UnityThread.Invoke(() =>
            {
                player.DestroyObject();
                Manager.UI().overlayScreen.AddFeed(player, false);
            });
        }
    }

    private void HandlePlayerPoints(byte[] packet)
    {
        // The expected 7 bytes are packet id, player id, and the 5 bytes read by the reader
        // overload.
        if (packet == null || packet.Length != 7)
        {
            return;
        }
        NetPlayer player = GetPlayer(packet[1]);
        if (player == null)
        {
            return;
        }
        // The old score is kept so the game mode gets a delta. For example, a score going from 10
        // to 25 reports +15.
        short cachedScore = player.points.score;
        NetUtil.QuickRead(packet, r =>
        {
            r.ReadBytes(2);
            HandlePlayerPoints(player, r);
        });
        Manager.GameMode().OnPlayerScoreChange(player, (short)(player.points.score - cachedScore));
        OnPlayersChange();
    }

    /// <summary>
    /// Reads 5 bytes (an int16 score, then kills, deaths and assists bytes). It is shared by the
    /// join packet and the points packet, so both must keep this layout.
    /// </summary>
    private void HandlePlayerPoints(NetPlayer player, BinaryReader reader)
    {
        player.points.score = reader.ReadInt16();
        player.points.kills = reader.ReadByte();
        player.points.deaths = reader.ReadByte();
        player.points.assists = reader.ReadByte();
    }

    private void HandleGameMode(byte[] packet)
    {
        // The fixed header is 20 bytes: id, mode, int16 passed time, then 16 bytes of settings.
        // Anything beyond it is mode-specific state.
        if (packet == null || packet.Length < 20)
        {
            return;
        }
        NetUtil.QuickRead(packet, r =>
        {
            r.ReadByte();
            GameMode.Mode mode = (GameMode.Mode)r.ReadByte();
            short passedTime = r.ReadInt16();
            // The mode-specific payload is copied out before queuing, and is fed to Deserialize
            // only when non-empty.
            byte[] data = packet.Skip(20).ToArray();
            GameSettings settings = new GameSettings()
            {
                maxPlayers = r.ReadByte(),
                maxScore = r.ReadInt16(),
                maxTime = r.ReadInt16(),
                regenerateHealth = r.ReadBoolean(),
                maxHealth = r.ReadSingle(),
                headshotDamageFactor = r.ReadSingle(),
                onlyHeadshots = r.ReadBoolean(),
                killCam = r.ReadBoolean(),
            };
            UnityThread.Invoke(() =>
            {
                GameManager game = Manager.Game();
                // The mode must be initialised before its state is deserialized, and the round
                // started last with the elapsed time.
                game.InitGameMode(mode, settings);
                if (data.Length > 0)
                {
                    NetUtil.QuickRead(data, dr =>
                    {
                        game.gameMode.Deserialize(dr);
                    });
                }
                game.StartRound(passedTime);
            });
        });
    }

    private void HandleSyncCompleted(byte[] packet)
    {
        isSyncing = false;
        UnityThread.Invoke(() =>
        {
            // BroadcastMessage reaches components on this GameObject and its children.
            BroadcastMessage("MsgPostNetworkInit");
            Manager.UI().loadingIndicator.SetActive(false);
            Manager.Tutorial().CheckStart();
        });
    }

    private void HandleCreate(byte[] packet)
    {
        // The 17 bytes are packet id, player id, weapon byte, float health, and 10 transform bytes
        // (five half-precision values).
        if (packet == null || packet.Length != 17)
        {
            return;
        }
        byte playerId = 0;
        int currentWeapon = 0;
        float health = 0;
        byte[] transformData = null;

        // isSyncing is captured now, so the queued work uses its value at receipt time even if
        // SYNC_COMPLETED is handled before the work runs.
        bool cachedIsSyncing = isSyncing;
        NetUtil.QuickRead(packet, r =>
        {
            r.ReadByte();
            playerId = r.ReadByte();
            currentWeapon = r.ReadByte();
            health = r.ReadSingle();
            transformData = r.ReadBytes(10);
        });
        UnityThread.Invoke(() =>
        {
            NetPlayer player = GetPlayer(playerId);
            // Unity's object truthiness skips creation for unknown players or players whose object
            // already exists.
            if (player == null || player.gameObject)
            {
                return;
            }
            player.gameObject = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            if (cachedIsSyncing || player.id == localPlayer.id)
            {
                Destroy(player.gameObject.GetComponent<SpawnIndication>());
            }
            Player playerComponent = player.GetPlayer();
            playerComponent.GetComponent<PlayerLoadout>().PreSetCurrentWeapon(currentWeapon);
            playerComponent.SetHealth(health, Manager.GameMode().settings.maxHealth);
            player.netIdentity = player.gameObject.GetComponent<NetIdentity>();
            player.netIdentity.owner = player;
            // Only the local player's identity gets authority. This decides below whether the
            // spawn point or the received transform places the object.
            player.netIdentity.hasAuthority = player.id == localPlayer.id;
            player.netIdentity.connection = client.Server;
            player.netIdentity.Init();

            if (player.netIdentity.hasAuthority)
            {
                SpawnPoint sp = Manager.GameMode().GetSpawnPointForPlayer(player);
                if (sp != null)
                {
                    player.gameObject.transform.SetPositionAndRotation(sp.GetPosition(), sp.GetRotation());
                    // Offsets the spawn by 0.1 units in a direction set by the id, so players
                    // sharing a point don't overlap. For example, id 0 gives (sin 0, 0, cos 0) ×
                    // 0.1, which is +0.1 on z.
                    player.gameObject.transform.position += new Vector3(Mathf.Sin(player.id), 0, Mathf.Cos(player.id)) * 0.1f;
                }
                else
                {
                    Debug.LogError("No SpawnPoint on this map.");
                }
            }
            else
            {
                // The remote transform is read as position x, y, z, then body yaw, then head yaw,
                // and only the yaw components of the existing rotations are replaced.
                NetUtil.QuickRead(transformData, r =>
                {
                    Vector3 position = player.gameObject.transform.position;
                    position.x = HalfHelper.Decompress(r.ReadUInt16());
                    position.y = HalfHelper.Decompress(r.ReadUInt16());
                    position.z = HalfHelper.Decompress(r.ReadUInt16());
                    player.gameObject.transform.position = position;
                    Vector3 euler = player.gameObject.transform.rotation.eulerAngles;
                    euler.y = HalfHelper.Decompress(r.ReadUInt16());
                    player.gameObject.transform.rotation = Quaternion.Euler(euler);
                    Transform head = player.gameObject.GetComponent<PlayerMotor>().headJoint;
                    euler = head.localRotation.eulerAngles;
                    euler.y = HalfHelper.Decompress(r.ReadUInt16());
                    head.localRotation = Quaternion.Euler(euler);
                });
            }
            Manager.Game().OnPlayerSpawn(player);
        });
    }

    private void HandleDestroy(byte[] packet)
    {
        if (packet.Length != 2)
        {
            return;
        }
        UnityThread.Invoke(() =>
        {
            NetPlayer player = GetPlayer(packet[1]);
            // Destroy is a no-op for unknown players or players with no live object.
            if (player == null || !player.gameObject)
            {
                return;
            }
            player.DestroyObject();
            Manager.Game().OnPlayerDespawn(player);
        });
    }

    private void HandleRpc(byte[] packet)
    {
        if (packet.Length < 3)
        {
            return;
        }
        NetPlayer player = GetPlayer(packet[1]);
        if (player == null)
        {
            return;
        }
        // Byte 2 is the rpc id and the rest is its payload. An empty payload is passed on as null.
        byte rpcId = packet[2];
        byte[] data = packet.Skip(3).ToArray();
        UnityThread.Invoke(() =>
        {
            // The player is looked up on receipt, but object liveness is checked only when the
            // queued work runs, since it may have been destroyed in between.
            if (player.gameObject && player.netIdentity)
            {
                player.netIdentity.HandleRpc(rpcId, data.Length > 0 ? data : null);
            }
        });
    }

    private void HandleRoundStart(byte[] packet)
    {
        if (packet.Length != 2)
        {
            return;
        }
        UnityThread.Invoke(() =>
        {
            Manager.Game().HandleRoundStart(packet[1]);
        });
    }

    private void HandleRoundEnd(byte[] packet)
    {
        // The 6 bytes are packet id, winner byte, and two int16 team scores.
        if (packet.Length != 6)
        {
            return;
        }
        NetUtil.QuickRead(packet, r =>
        {
            r.ReadByte();
            byte winner = r.ReadByte();
            short score1 = r.ReadInt16();
            short score2 = r.ReadInt16();
            UnityThread.Invoke(() =>
            {
                Manager.Game().HandleRoundEnd(winner, score1, score2);
            });
        });
    }

    public NetPlayer GetPlayer(byte id)
    {
        lock (playersMutex)
        {
            if (players.ContainsKey(id))
            {
                return players[id];
            }
        }
        return null;
    }

    public NetPlayer GetLocalPlayer()
    {
        return localPlayer;
    }

    /// <summary>
    /// The callback runs while playersMutex is held. It may read players, but adding or removing
    /// entries during the loop makes the enumeration throw.
    /// </summary>
    public void EachPlayer(Action<NetPlayer> iterator)
    {
        lock (playersMutex)
        {
            foreach (NetPlayer player in players.Values)
            {
                iterator(player);
            }
        }
    }

    /// <summary>
    /// The scoreboard gets a list copied under the lock, so later changes to the dictionary don't
    /// affect it.
    /// </summary>
    private void OnPlayersChange()
    {
        UnityThread.Invoke(() =>
        {
            lock (playersMutex)
            {
                Manager.Game().UpdateScoreboard(players.Values.ToList());
            }
        });
    }

    /// <summary>
    /// After Disconnect this is null, since Client.Disconnect clears Server.
    /// </summary>
    public Connection GetServer()
    {
        return client.Server;
    }

    /// <summary>
    /// Only acts while connected. It then runs the same teardown as a server disconnect, locally
    /// with no packet.
    /// </summary>
    public void Disconnect()
    {
        if (isConnected)
        {
            client.Disconnect();
            OnDisconnect(null, null);
        }
    }

    private void ShowErrorHandling(int code, string error)
    {
        UnityThread.Invoke(() =>
        {
            errorDialog.SetActive(true);
            // The numeric code is passed to the localized message and also reported to analytics
            // with the raw error text.
            errorMessage.text = I18n.Get("dialog.error.message", code);
            Dictionary<string, object> eventAttributes = new Dictionary<string, object>();
            eventAttributes.Add("Error-Code", code);
            eventAttributes.Add("Error-Message", error);
            AnalyticsManager.Track("In-Game Server-Error", eventAttributes);
        });
    }

    /// <summary>
    /// Byte 255 stands for "none"; every other value is returned as is.
    /// </summary>
    private static byte? ReadOptionalByte(BinaryReader r)
    {
        byte value = r.ReadByte();
        return value == 255 ? (byte?)null : value;
    }
}

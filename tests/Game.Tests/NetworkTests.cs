/*
 * Tests the networking layer above rmnp: RPC dispatch by numeric id and the RPC packet format, and
 * how the network manager reads joins, points and the game mode. A local `TestServer` stands in as
 * the game server, and its callbacks capture what the client sends. xUnit runs the constructor
 * before each test and `Dispose` after it, which resets the engine and destroys the server each
 * time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GooglePlayGames;
using rmnp;
using UnityEngine;
using Xunit;

public class NetworkTests : IDisposable
{
    /// <summary>A networked behaviour as the player parts are: RPC receivers marked with their ids.</summary>
    private class Receiver : NetBehaviour
    {
        public byte[] reload;
        public int fired;

        [NetRpc(40)]
        private void RpcReload(byte[] data)
        {
            reload = data;
        }

        [NetRpc(52)]
        public void RpcFire(byte[] data)
        {
            fired++;
        }
    }

    private readonly TestServer server = new TestServer();

    public NetworkTests()
    {
        Engine.Reset();
        PlayGamesPlatform.Activate();
        // Sign-in runs with its result ignored, before any test code runs.
        Social.localUser.Authenticate(success => { });
    }

    public void Dispose()
    {
        Engine.Reset();
        server.Destroy();
    }

    [Fact]
    public void RpcsReachTheMethodsMarkedWithTheirIdAndAreSentWithIt()
    {
        var go = new GameObject("player");
        NetIdentity identity = go.AddComponent<NetIdentity>();
        Receiver receiver = go.AddComponent<Receiver>();
        // `Init` runs after the `Receiver` is added to the object.
        identity.Init();

        identity.HandleRpc(40, new byte[] { 9 });
        // Id 77 has no marked method, so the call must change nothing; `fired` stays 0.
        identity.HandleRpc(77, new byte[] { 1 });

        Assert.Equal(new byte[] { 9 }, receiver.reload);
        Assert.Equal(0, receiver.fired);

        byte[] sent = null;
        Connection serverSide = null;
        server.OnValidation = (addr, data) => true;
        server.OnConnect = (connection, data) => serverSide = connection;
        server.OnPacket = (connection, packet, channel) => sent = packet;
        var client = new Client(server.Address.ToString());
        client.Connect(new byte[] { 1 });
        Frames.RunUntil(() => serverSide != null);
        // Pointing the identity at the client's server connection gives `SendRpc` a destination.
        identity.connection = client.Server;

        receiver.SendRpc(receiver.RpcFire, w => w.Write((short)300));

        Frames.RunUntil(() => sent != null);
        client.Disconnect();
        // The packet is the RPC packet id, the method's id 52, then the payload. The payload's 300
        // appears as 44, 1: low byte first, since 1*256+44 = 300.
        Assert.Equal(new byte[] { (byte)NetworkManager.PacketId.RPC, 52, 44, 1 }, sent);
    }

    /// <summary>
    /// Builds a `PLAYER_JOIN` packet with a given id, name and team. The name is written as a UTF-8
    /// byte count followed by its bytes. All other fields are fixed.
    /// </summary>
    private static byte[] Join(byte id, string name, byte team)
    {
        return NetUtil.QuickWrite(w =>
        {
            w.Write((byte)NetworkManager.PacketId.PLAYER_JOIN);
            w.Write(new byte[] { id, 16, 17, 255, 2, 0, 255, 255, 3, 8, 12, 255, 2 });
            w.Write((short)10);
            w.Write(new byte[] { 1, 0, 0 });
            w.Write((ushort)Encoding.UTF8.GetByteCount(name));
            w.Write(Encoding.UTF8.GetBytes(name));
            w.Write(new byte[] { team, 0, 7 });
        });
    }

    [Fact]
    public void NetworkManagerTakesJoinsPointsAndTheGameMode()
    {
        PlayerPrefs.SetString("MAIN_WEAPON", "w3");
        // These prefs choose the local loadout, which appears both in the connect data and in
        // `local.loadout`.
        PlayerPrefs.SetString("EXTENSION_w3", "e1,ll2");
        var manager = new GameObject("Manager").AddComponent<Manager>();
        Manager.UI().sceneCamera = new GameObject("SceneCamera");
        byte[] connectData = null;
        Connection serverSide = null;
        server.OnValidation = (addr, data) =>
        {
            connectData = data;
            return true;
        };
        server.OnConnect = (connection, data) =>
        {
            serverSide = connection;
            // The first join, id 3, becomes the local player, as the asserts on `GetLocalPlayer`
            // show.
            connection.SendReliableOrdered(Join(3, "Ann", 1));
            connection.SendReliableOrdered(Join(5, "Bob", 2));
            connection.SendReliableOrdered(NetUtil.QuickWrite(w =>
            {
                w.Write((byte)NetworkManager.PacketId.GAME_MODE);
                w.Write((byte)GameMode.Mode.TEAM_DEATH_MATCH);
                w.Write((short)40);
                w.Write((byte)6);
                w.Write((short)50);
                w.Write((short)300);
                w.Write(false);
                w.Write(150f);
                w.Write(2f);
                w.Write(true);
                w.Write(false);
                w.Write((short)4);
                w.Write((short)7);
            }));
        };

        Manager.Network().Connect(server.Address.ToString(), 9, 123456u);
        Frames.RunUntil(() => Manager.Game().GetScoreboard().Count == 2 && Manager.GameMode() != null);
        // A points update for player 5 (Bob); afterwards Bob must top the scoreboard.
        serverSide.SendReliableOrdered(new byte[] { (byte)NetworkManager.PacketId.PLAYER_POINTS, 5, 25, 0, 2, 1, 0 });

        Frames.RunUntil(() => Manager.Game().GetScoreboard()[0].name == "Bob");
        NetworkManager network = Manager.Network();
        NetPlayer local = network.GetLocalPlayer(), other = network.GetPlayer(5);
        Assert.Equal(3, local.id);
        Assert.Equal("Ann", local.name);
        Assert.Equal(new byte?[] { 0, null, null, 3 }, local.loadout.primaryExtensions);
        Assert.Equal(1, local.team);
        Assert.Equal(2, other.points.kills);

        var mode = Assert.IsType<TeamDeathMatch>(Manager.GameMode());
        Assert.Equal(150f, mode.settings.maxHealth);
        Assert.True(mode.settings.onlyHeadshots);
        Assert.False(mode.settings.killCam);
        mode.GetTeamScores(out int team1, out int team2);
        Assert.Equal(4, team1);
        // Team 2's score is the 7 sent in the game-mode packet plus 15; Bob is on team 2.
        Assert.Equal(7 + 15, team2);
        // A one-second range absorbs the frames run since the game-mode packet arrived.
        Assert.InRange(Manager.Game().GetTimeLeft(), 259, 260);

        string uid = MenuUtil.UID();
        // The expected connect data: the two `Connect` arguments, then the device id prefixed by
        // its length in one byte, then fixed loadout bytes.
        byte[] expected = NetUtil.QuickWrite(w =>
        {
            w.Write((byte)9);
            w.Write(123456u);
            w.Write((byte)uid.Length);
            w.Write(uid.ToArray());
            w.Write(new byte[] { 3, 17, 255, 255, 1, 2, 255, 8, 12, 255 });
        });
        Assert.Equal(expected, connectData);
    }
}

/*
 * Tests the rmnp UDP transport between a `Client` and a `TestServer`. The tests cover connect
 * validation and refusal reasons, reliable ordered delivery when the server drops packets, and
 * timeouts when the server goes silent. Callbacks run on network threads, so the tests poll shared
 * variables through `WaitFor` and use locks or `Interlocked` where a callback changes state.
 * `Config.CfgTimeoutThreshold` is static, so `Dispose` puts back the value saved at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using rmnp;
using Xunit;

public class RmnpTests : IDisposable
{
    private readonly TestServer server = new TestServer();
    private readonly Client client;
    private readonly long timeoutThreshold = Config.CfgTimeoutThreshold;

    public RmnpTests()
    {
        client = new Client(server.Address.ToString());
    }

    public void Dispose()
    {
        client.Disconnect();
        server.Destroy();
        Config.CfgTimeoutThreshold = timeoutThreshold;
    }

    private static void WaitFor(Func<bool> condition)
    {
        // `SpinUntil` returns false after 5000 ms without the condition, which fails the test with
        // "timed out".
        Assert.True(SpinWait.SpinUntil(condition, 5000), "timed out");
    }

    [Fact]
    public void ConnectDataReachesTheServersCheckAndARefusalCarriesItsReason()
    {
        byte[] seen = null, reason = null;
        server.OnValidation = (addr, data) =>
        {
            seen = data;
            // The refusal reason sent here must reach the client's `ServerDisconnect` unchanged.
            server.Refuse(addr, new byte[] { 4 });
            return false;
        };
        client.ServerDisconnect = (connection, packet) => reason = packet;

        client.Connect(new byte[] { 7, 1, 2, 3 });

        WaitFor(() => reason != null);
        Assert.Equal(new byte[] { 7, 1, 2, 3 }, seen);
        Assert.Equal(new byte[] { 4 }, reason);
    }

    [Fact]
    public void ReliableOrderedArrivesInOrderDespiteLossAndTheDisconnectReasonArrives()
    {
        Connection serverSide = null;
        byte[] reason = null;
        var received = new List<byte>();
        int written = 0;
        server.OnValidation = (addr, data) => true;
        server.OnConnect = (connection, data) => serverSide = connection;
        client.PacketHandler = (connection, packet, channel) =>
        {
            // The packet handler runs on another thread, so every access to `received` holds its
            // lock.
            lock (received)
            {
                received.Add(packet[0]);
            }
        };
        client.ServerDisconnect = (connection, packet) => reason = packet;
        client.Connect(new byte[] { 1 });
        WaitFor(() => serverSide != null);

        // Every third packet the server writes from here on is lost.
        server.drop = packet => Interlocked.Increment(ref written) % 3 == 0;
        for (byte i = 0; i < 60; i++)
        {
            serverSide.SendReliableOrdered(new[] { i });
        }

        WaitFor(() => { lock (received) return received.Count == 60; });
        // Despite the losses, all 60 bytes arrive exactly once and in send order.
        Assert.Equal(Enumerable.Range(0, 60).Select(i => (byte)i), received);
        // Dropping stops before disconnecting, so the disconnect packet and its reason get
        // through.
        server.drop = packet => false;
        serverSide.Disconnect(new byte[] { 2, 1 });
        WaitFor(() => reason != null);
        Assert.Equal(new byte[] { 2, 1 }, reason);
    }

    [Fact]
    public void SilenceTimesOut()
    {
        bool connected = false, timedOut = false;
        // The timeout is lowered so it fires well within `WaitFor`'s 5-second limit. `Dispose`
        // restores the old value.
        Config.CfgTimeoutThreshold = 1000L;
        server.OnValidation = (addr, data) => true;
        client.ServerConnect = (connection, packet) => connected = true;
        client.ServerTimeout = (connection, packet) => timedOut = true;
        client.Connect(new byte[] { 1 });
        WaitFor(() => connected);

        // Once the server drops everything, the client hears nothing and must report a timeout.
        server.drop = packet => true;

        WaitFor(() => timedOut);
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using rmnp;
using UnityEngine;
using Xunit;

/// <summary>A server on the RMNP base, as the game server is: it reads the real sender and may drop what it writes.</summary>
public class TestServer : RMNP
{
    public Func<byte[], bool> drop = packet => false;

    public TestServer()
    {
        readFunc = Read;
        writeFunc = Write;
        Init("127.0.0.1:" + FreePort());
        var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.Bind(Address);
        SetSocket(socket);
        Listen();
    }

    private static int FreePort()
    {
        using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        {
            probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)probe.LocalEndPoint).Port;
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
        catch
        {
            length = 0;
            addr = null;
            next = false;
        }
    }

    private void Write(Socket socket, IPEndPoint addr, ref byte[] buffer)
    {
        if (!drop(buffer))
        {
            socket.SendTo(buffer, addr);
        }
    }
}

/// <summary>Runs the engine in small steps, with the network threads, until the condition holds.</summary>
public static class Frames
{
    public static void RunUntil(Func<bool> condition, float seconds = 5f)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            Engine.Step(1f / 30f);
            Thread.Sleep(5);
        }
    }
}

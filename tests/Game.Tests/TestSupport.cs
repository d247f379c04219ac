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

/// <summary>
/// A game as the host joins it: the backend in-process (one for the run, ServerRequest reads its address
/// once), a fresh engine, a new signed-in user, the host's scenes.
/// </summary>
public abstract class GameTest : IDisposable
{
    private static Backend.BackendServer backend;

    protected readonly string user = "test-" + Guid.NewGuid().ToString("N");
    protected readonly string userName = "Tester " + Guid.NewGuid().ToString("N").Substring(0, 6);

    protected static Backend.BackendServer Backend
    {
        get
        {
            if (backend == null)
            {
                backend = new Backend.BackendServer();
                Environment.SetEnvironmentVariable("GAME_API_URL", backend.ApiUrl);
            }
            return backend;
        }
    }

    protected Backend.Account Account
    {
        get { return Backend.GetAccount(user); }
    }

    protected GameTest()
    {
        Engine.Reset();
        TheNextFlow.UnityPlugins.MobileNativePopups.Pending.Clear();
        Environment.SetEnvironmentVariable("GAME_USER_ID", user);
        Environment.SetEnvironmentVariable("GAME_USER_NAME", userName);
        Host.Scenes.Register();
    }

    public virtual void Dispose()
    {
        Engine.Reset();
    }

    /// <summary>Runs the splash until the Menu scene is up and its header has the account's values.</summary>
    protected void StartToMenu()
    {
        StartGame();
        Frames.RunUntil(() => ActiveScene == "Menu");
        Engine.Step(1f / 30f);
        Frames.RunUntil(() => !Host.Commands.Find("Canvas/Header/currencyLoading").activeSelf);
    }

    protected void StartGame()
    {
        Backend.GetAccount(user);
        // A fresh process: the settings the splash adds to again.
        MenuUtil._referralRewards.Clear();
        MenuUtil._weaponUnlocks.Clear();
        typeof(Purchaser).GetField("m_StoreController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        Engine.Start(typeof(Login).Assembly, "Login");
    }

    protected static string ActiveScene
    {
        get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }
    }

    protected static string Text(string path)
    {
        return Host.Commands.Find(path).GetComponent<UnityEngine.UI.Text>().text;
    }
}

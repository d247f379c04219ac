// The host (the start), standing in for the engine's player: start-up, the real-time frame loop and typed commands.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The start: does the engine's part. Runs the start-up methods, loads "Login", then runs the frame loop
    /// in real time while a reader thread queues the typed commands, which run on the main thread between frames.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.Register();
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene " + scene.name);
            Engine.Start(typeof(Login).Assembly, "Login");

            var lines = new ConcurrentQueue<string>();
            bool ended = false;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                }
                Volatile.Write(ref ended, true);
            });
            reader.IsBackground = true;
            reader.Start();
            Console.WriteLine("host: type help for the commands");

            while (!Application.quitRequested)
            {
                if (lines.TryDequeue(out string line))
                {
                    if (!Commands.Run(line, Console.Out))
                    {
                        break;
                    }
                    continue;
                }
                if (Volatile.Read(ref ended) && lines.IsEmpty)
                {
                    break;
                }
                Commands.Tick();
            }
            // Tears the scene down as the engine does on quit, so a match disconnects and its network worker ends.
            Engine.Reset();
            return 0;
        }
    }
}

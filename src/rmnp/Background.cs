/*
 * Runs queued actions one at a time on a single static worker thread. Execute only enqueues;
 * nothing runs until Start creates the thread. Stop drops pending actions and makes the loop exit.
 * When idle, the worker polls the queue every 50 ms.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace rmnp
{
    class Background
    {
        private static readonly object mutex = new object();
        private static Queue<Action> actions = new Queue<Action>();
        private static bool isRunning = false;
        private static Thread thread;

        internal static void Execute(Action action)
        {
            lock (mutex)
            {
                actions.Enqueue(action);
            }
        }

        static void Update()
        {
            // The thread check lets an old worker exit after Stop and a new Start, because the
            // field then points at a different thread.
            while (isRunning && thread == Thread.CurrentThread)
            {
                Action action = null;
                lock (mutex)
                {
                    if (actions.Count > 0)
                    {
                        action = actions.Dequeue();
                    }
                }
                if (action != null)
                {
                    // Actions run outside the lock, so one may call Execute without deadlocking.
                    action();
                }
                else
                {
                    Thread.Sleep(50);
                }
            }
        }

        internal static void Start()
        {
            // Start does nothing while a thread is recorded. Only Stop, by clearing the field,
            // allows a new one.
            if (thread != null)
            {
                return;
            }
            isRunning = true;
            thread = new Thread(Update);
            thread.Start();
        }

        /// <summary>
        /// An action already running is not interrupted; only queued ones are discarded.
        /// </summary>
        internal static void Stop()
        {
            lock (mutex)
            {
                actions.Clear();
            }
            isRunning = false;
            thread = null;
        }
    }
}

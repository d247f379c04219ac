// Stand-in for the Unity engine: the player loop. `Engine` is the driver that the host and the tests call to start
// the game, register scene builders (the engine would load scenes from files), run frames and reset all state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static bool buildingScene;
        private static float fixedAccumulator;

        private class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeat;
        }

        /// <summary>Registers the code that builds a scene's objects; the build index is the order of registration.</summary>
        public static void RegisterScene(string name, Action build) { sceneBuilders[name] = build; }

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods of the assembly around loading the first scene.</summary>
        public static void Start(Assembly game, string firstScene)
        {
            RunStartupMethods(game, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadScene(firstScene);
            SceneManager.ProcessPendingLoad();
            RunStartupMethods(game, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void RunStartupMethods(Assembly game, RuntimeInitializeLoadType loadType)
        {
            foreach (Type type in game.GetTypes())
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute != null && attribute.loadType == loadType)
                        m.Invoke(null, null);
                }
        }

        /// <summary>Runs frames of the given length until the game time has advanced by the given seconds.</summary>
        public static void RunSeconds(float seconds, float frameTime = 1f / 30f)
        {
            float end = Time.unscaledTime + seconds - frameTime * 0.5f;
            while (Time.unscaledTime < end)
                Step(frameTime);
        }

        public static void RunFrames(int frames, float frameTime = 1f / 30f)
        {
            for (int i = 0; i < frames; i++)
                Step(frameTime);
        }

        /// <summary>One frame: FixedUpdate and physics steps, Start, Update, Invoke, coroutines, LateUpdate, end of frame.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            RunStarts();
            fixedAccumulator += deltaTime * Time.timeScale;
            float frameDelta = Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Coroutines.Tick(Coroutines.Phase.Fixed);
            }
            Time.deltaTime = frameDelta;
            RunStarts();
            Broadcast("Update");
            RunInvokes();
            Coroutines.Tick(Coroutines.Phase.Update);
            Broadcast("LateUpdate");
            Coroutines.Tick(Coroutines.Phase.EndOfFrame);
            RunDestroys();
            Input.EndFrame();
            SceneManager.ProcessPendingLoad();
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                EnsureStarted(mb);
        }

        private static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.started || !mb.isActiveAndEnabled)
                return;
            mb.started = true;
            Messages.Call(mb, "Start", null);
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.isActiveAndEnabled || !mb.onEnableCalled)
                    continue;
                EnsureStarted(mb);
                if (mb.isActiveAndEnabled && Messages.Has(mb, message))
                    Messages.Call(mb, message, null);
            }
        }

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + delay, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Any(i => i.target == (object)target && (method == null || i.method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in invokes.Where(i => i.time <= Time.time).ToArray())
            {
                if (!invokes.Contains(entry))
                    continue;
                if (entry.repeat > 0f)
                    entry.time += entry.repeat;
                else
                    invokes.Remove(entry);
                if (entry.target && entry.target.gameObject.activeInHierarchy)
                    Messages.Call(entry.target, entry.method, null);
            }
        }

        internal static void QueueDestroy(Object obj, float time)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj)
                Lifecycle.Destroyed(obj);
        }

        private static void RunDestroys()
        {
            var due = destroyQueue.Where(d => d.Value <= Time.time).ToList();
            destroyQueue.RemoveAll(d => d.Value <= Time.time);
            foreach (var entry in due)
                DestroyNow(entry.Key);
        }

        /// <summary>Destroys every object and clears the loop, time, scenes, input, prefs in memory and physics.</summary>
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null).ToArray())
                DestroyNow(go);
            gameObjects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            sceneBuilders.Clear();
            Coroutines.Clear();
            fixedAccumulator = 0f;
            Time.Reset();
            SceneManager.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Physics.ResetState();
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeTime;
        internal int yieldFrame;
        internal bool done;
    }

    internal static class Coroutines
    {
        internal enum Phase { Fixed, Update, EndOfFrame }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in running.Where(c => c.owner == (object)owner && match(c)).ToArray())
            {
                c.done = true;
                running.Remove(c);
            }
        }

        internal static void Clear() { running.Clear(); }

        internal static void Tick(Phase phase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done)
                    continue;
                if (!c.owner)
                {
                    c.done = true;
                    running.Remove(c);
                    continue;
                }
                if (Ready(c, phase))
                    Advance(c);
            }
        }

        private static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.waitFor)
            {
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.time >= c.resumeTime;
                case WaitForFixedUpdate _:
                    return phase == Phase.Fixed;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                case Coroutine other:
                    return phase == Phase.Update && other.done;
                default:
                    return phase == Phase.Update && Time.frameCount > c.yieldFrame;
            }
        }

        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.owner);
                    moved = false;
                    c.stack.Clear();
                }
                if (c.done)
                    return;
                if (!moved)
                {
                    if (c.stack.Count > 0)
                        c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        running.Remove(c);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitFor = current;
                c.yieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                    c.resumeTime = Time.time + wait.seconds;
                return;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone { get { return done; } }
        /// <summary>
        /// Progress here is only ever 0 or 1, unlike Unity, which reports intermediate values while
        /// an operation is running.
        /// </summary>
        public virtual float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// This flag is stored but never read in this stub, so setting it to false does not hold a
        /// scene load back, unlike Unity, where the load waits until it is set to true again.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad { get { return time - SceneManager.levelLoadTime; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int handle;

        public string name { get { return SceneManager.Info(this)?.name; } }
        public int buildIndex { get { return SceneManager.Info(this)?.buildIndex ?? -1; } }
        /// <summary>
        /// The path in this stub is always built from the scene name under a fixed Assets/Scenes
        /// folder, unlike Unity, which returns the scene's actual asset path from the build
        /// settings.
        /// </summary>
        public string path { get { return name == null ? null : "Assets/Scenes/" + name + ".unity"; } }
        public bool isLoaded { get { return SceneManager.Info(this)?.loaded ?? false; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid() { return SceneManager.Info(this) != null; }

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Engine.gameObjects.Where(go => go && go.scene.handle == h && go.transform.parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal class SceneInfo
        {
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        private static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
        private static int nextHandle;
        private static Scene active;
        private static string pendingLoad;
        internal static Scene dontDestroyScene;
        internal static float levelLoadTime;

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event Events.UnityAction<Scene> sceneUnloaded;
        public static event Events.UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }

        internal static SceneInfo Info(Scene scene)
        {
            scenes.TryGetValue(scene.handle, out SceneInfo info);
            return info;
        }

        private static Scene Create(string name, int buildIndex)
        {
            var scene = new Scene { handle = ++nextHandle };
            scenes[scene.handle] = new SceneInfo { name = name, buildIndex = buildIndex, loaded = true };
            return scene;
        }

        internal static void Reset()
        {
            scenes.Clear();
            nextHandle = 0;
            pendingLoad = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            dontDestroyScene = Create("DontDestroyOnLoad", -1);
            active = Create("Untitled", -1);
            levelLoadTime = 0f;
        }

        public static int sceneCount { get { return scenes.Values.Count(s => s.loaded && s.buildIndex >= -1) - 1; } }

        public static Scene GetActiveScene() { return active; }

        public static Scene GetSceneAt(int index)
        {
            return scenes.Where(p => p.Value.loaded && p.Key != dontDestroyScene.handle).Select(p => new Scene { handle = p.Key }).ElementAt(index);
        }

        public static Scene GetSceneByName(string name)
        {
            return scenes.Where(p => p.Value.loaded && p.Value.name == name).Select(p => new Scene { handle = p.Key }).FirstOrDefault();
        }

        public static void LoadScene(string sceneName) { pendingLoad = sceneName; }
        /// <summary>
        /// The mode is ignored in this stub, so an Additive load still unloads the active scene's
        /// roots and replaces it, unlike Unity, which keeps the current scenes loaded and adds the
        /// new one when the mode is Additive.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { pendingLoad = sceneName; }
        public static void LoadScene(int sceneBuildIndex) { pendingLoad = Engine.sceneBuilders.Keys.ElementAt(sceneBuildIndex); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            pendingLoad = sceneName;
            // The returned operation reports isDone as true at once, before the scene has been
            // built at the end of the frame, unlike Unity, where isDone stays false until the load
            // has finished.
            return new AsyncOperation { done = true };
        }

        /// <summary>At the end of the frame: the old scene's roots go, the builder runs, then Awake/OnEnable and the events.</summary>
        internal static void ProcessPendingLoad()
        {
            if (pendingLoad == null)
                return;
            string name = pendingLoad;
            pendingLoad = null;
            if (!Engine.sceneBuilders.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Scene old = active;
            foreach (GameObject go in old.GetRootGameObjects())
                Engine.DestroyNow(go);
            scenes[old.handle].loaded = false;
            sceneUnloaded?.Invoke(old);
            active = Create(name, Engine.sceneBuilders.Keys.ToList().IndexOf(name));
            levelLoadTime = Time.time;
            Engine.buildingScene = true;
            try
            {
                build();
            }
            finally
            {
                Engine.buildingScene = false;
            }
            GameObject[] roots = active.GetRootGameObjects();
            foreach (GameObject go in Engine.gameObjects.Where(g => g.scene == active).ToArray())
                go.building = false;
            foreach (GameObject root in roots)
                if (root && root.activeSelf)
                    Lifecycle.ActiveChanged(root, false);
            activeSceneChanged?.Invoke(old, active);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

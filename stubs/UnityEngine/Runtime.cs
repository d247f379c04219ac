// Stand-in for the Unity engine: logging, application, prefs, resources, input and screen. Data-only where nothing
// reads a result back; the host or a test sets the input and the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        LogType filterLogType { get; set; }
        bool logEnabled { get; set; }
        bool IsLogTypeAllowed(LogType logType);
    }

    internal sealed class Logger : ILogger
    {
        public LogType filterLogType { get; set; } = LogType.Log;
        public bool logEnabled { get; set; } = true;

        public bool IsLogTypeAllowed(LogType logType)
        {
            return logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || (int)logType <= (int)filterLogType);
        }
    }

    public static class Debug
    {
        private static readonly Logger logger = new Logger();

        public static ILogger unityLogger { get { return logger; } }
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context argument is ignored in every overload that takes one.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
        /// <summary>
        /// The draw calls are empty here, so nothing is drawn; Unity draws these lines in the
        /// editor's Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // The log event is raised before the filter check, so subscribers also get messages
            // that the filter then drops; in Unity a filtered message never reaches
            // logMessageReceived.
            Application.RaiseLog(text, message is Exception e ? e.StackTrace ?? "" : "", type);
            if (!logger.IsLogTypeAllowed(type))
                return;
            if (type == LogType.Log)
                Console.Out.WriteLine(text);
            else
                Console.Error.WriteLine(type + ": " + text);
        }

        internal static void ResetFilter()
        {
            logger.filterLogType = LogType.Log;
            logger.logEnabled = true;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Spanish = 34, Unknown = 42 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Settable here, with Android as the default, where Unity reports the running platform as
        /// read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string version { get; set; } = "1.0";
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isPlaying { get { return true; } }
        public static string identifier { get; set; } = "com.example.game";
        /// <summary>
        /// Built from the temp folder and identifier here, not from the platform's per-app storage
        /// folder as in Unity.
        /// </summary>
        public static string persistentDataPath { get { return Path.Combine(Path.GetTempPath(), identifier); } }
        /// <summary>
        /// Fixed here, whatever the real network state is.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static bool runInBackground { get; set; }

        /// <summary>Set once Quit was called; the host ends its loop.</summary>
        public static bool quitRequested { get; private set; }

        /// <summary>Tells the log and prints the address (the game filters its own logs out).</summary>
        public static void OpenURL(string url) { RaiseLog("OpenURL: " + url, "", LogType.Log); Console.Out.WriteLine("OpenURL: " + url); }
        public static void Quit() { quitRequested = true; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    /// <summary>Kept in a file whose path PlayerPrefs.filePath (environment variable PLAYER_PREFS) gives, else in memory.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        public static string filePath { get; set; } = Environment.GetEnvironmentVariable("PLAYER_PREFS");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                        foreach (string line in File.ReadAllLines(filePath))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length != 3)
                                continue;
                            string key = Uri.UnescapeDataString(parts[1]), text = Uri.UnescapeDataString(parts[2]);
                            values[key] = parts[0] == "i" ? int.Parse(text) : parts[0] == "f" ? float.Parse(text, System.Globalization.CultureInfo.InvariantCulture) : (object)text;
                        }
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        /// <summary>
        /// Each Set, DeleteKey and DeleteAll rewrites the whole file at once here, where Unity
        /// keeps changes in memory until Save or a normal quit.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            if (string.IsNullOrEmpty(filePath))
                return;
            File.WriteAllLines(filePath, Values.Select(p => (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(p.Key) + "\t"
                + Uri.EscapeDataString(p.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString())));
        }

        internal static void Reset()
        {
            values = null;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    /// <summary>Loads text assets from the Resources folder beside the game assembly; other assets are missing art (null).</summary>
    public static class Resources
    {
        public static string root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                return null;
            // Only these three extensions are tried, in this order; Unity also imports text assets
            // with other extensions such as .csv and .xml.
            foreach (string extension in new[] { ".txt", ".json", ".bytes" })
            {
                string file = Path.Combine(root, path + extension);
                if (File.Exists(file))
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        /// <summary>
        /// Returns an already finished operation and frees nothing.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, LeftShift = 304, Mouse0 = 323, Mouse1 = 324
    }

    /// <summary>Input as the host or a test sets it: keys (SetKey), axes (SetAxis) and touches (SetTouches).</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static Touch[] currentTouches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return currentTouches.Length; } }
        public static Touch[] touches { get { return (Touch[])currentTouches.Clone(); } }

        public static Touch GetTouch(int index) { return currentTouches[index]; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
        /// <summary>
        /// An axis name that was never set gives 0 here, where Unity throws an ArgumentException
        /// for an axis that is not set up in the input manager.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static float GetAxisRaw(string axisName) { return Math.Sign(GetAxis(axisName)); }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
                down.Add(key);
            else if (!pressed && held.Remove(key))
                up.Add(key);
        }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetTouches(params Touch[] touches) { currentTouches = touches; }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            axes.Clear();
            currentTouches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 320f;
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}

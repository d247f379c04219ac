// The host (the start), standing in for the engine's player and the touch screen: the typed commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TheNextFlow.UnityPlugins;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The typed commands that stand in for the screen: press a button, call a handler, wait, show the
    /// texts and native dialogs, answer a dialog. Objects are named by their scene path
    /// ("Canvas/Header/ChangeVolume") or by a bare name or path end found anywhere, inactive included.
    /// </summary>
    public static class Commands
    {
        public const string Help =
            "press <path>               tap the Button on the object (e.g. Canvas/Main/Play/QuickJoin, or a bare name)\n" +
            "call <path> <method> [arg] send the message to the object (arg: number, bool, enum name, object path or text)\n" +
            "wait <seconds>             run the game for that long\n" +
            "texts                      every active Text of the scene: path and text\n" +
            "dialogs                    the pending native dialogs\n" +
            "answer <button>            press a button (index or label) of the oldest dialog\n" +
            "quit                       end (also at the end of the input)\n" +
            "Paths with spaces go in double quotes.";

        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastStep;

        /// <summary>Runs one frame once a frame's time (Application.targetFrameRate) has passed since the last, else sleeps until then.</summary>
        public static void Tick()
        {
            double frame = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
            double now = clock.Elapsed.TotalSeconds;
            if (now - lastStep < frame)
            {
                Thread.Sleep(Math.Max(1, (int)((frame - (now - lastStep)) * 1000)));
                return;
            }
            Engine.Step((float)Math.Min(now - lastStep, 0.1));
            lastStep = now;
        }

        /// <summary>Runs the game in real time for the given seconds (or until it asks to quit).</summary>
        public static void Wait(float seconds)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (clock.Elapsed.TotalSeconds < end && !Application.quitRequested)
            {
                Tick();
            }
        }

        /// <summary>Runs one command line, writing its answer; false when the line asks to quit.</summary>
        public static bool Run(string line, TextWriter output)
        {
            List<string> words = Split(line);
            if (words.Count == 0)
            {
                return true;
            }
            string command = words[0].ToLowerInvariant();
            try
            {
                switch (command)
                {
                    case "help":
                        output.WriteLine(Help);
                        break;
                    case "press":
                        Need(words, 2);
                        output.WriteLine(Press(string.Join(" ", words.Skip(1))));
                        break;
                    case "call":
                        Need(words, 3);
                        output.WriteLine(Call(words[1], words[2], words.Count > 3 ? string.Join(" ", words.Skip(3)) : null));
                        break;
                    case "wait":
                        Need(words, 2);
                        Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                        break;
                    case "texts":
                        foreach (string text in Texts())
                        {
                            output.WriteLine(text);
                        }
                        break;
                    case "dialogs":
                        foreach (string dialog in Dialogs())
                        {
                            output.WriteLine(dialog);
                        }
                        break;
                    case "answer":
                        Need(words, 2);
                        output.WriteLine(Answer(string.Join(" ", words.Skip(1))));
                        break;
                    case "quit":
                    case "exit":
                        return false;
                    default:
                        output.WriteLine("unknown command '" + words[0] + "'; type help");
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                output.WriteLine("error: " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// The object at the scene path (root name, then child names), else the object whose path ends with
        /// the given name or path; inactive objects count, active ones are preferred. Null when none.
        /// </summary>
        public static GameObject Find(string path)
        {
            path = path.Trim().Trim('/');
            GameObject[] roots = Roots();
            string first = path.Split('/')[0];
            foreach (GameObject root in roots.Where(r => r.name == first))
            {
                Transform found = path == first ? root.transform : root.transform.Find(path.Substring(first.Length + 1));
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            return roots.SelectMany(Descendants)
                .Where(go => go.name == path || PathOf(go).EndsWith("/" + path))
                .OrderByDescending(go => go.activeInHierarchy)
                .FirstOrDefault();
        }

        /// <summary>Invokes the onClick of the Button on the object; the answer notes a button that could not be tapped on a screen.</summary>
        public static string Press(string path)
        {
            GameObject go = Find(path);
            if (go == null)
            {
                throw new ArgumentException("no object '" + path + "'");
            }
            Button button = go.GetComponent<Button>();
            if (button == null)
            {
                throw new ArgumentException(PathOf(go) + " has no Button");
            }
            string note = !go.activeInHierarchy ? " (note: inactive)" : !button.interactable ? " (note: not interactable)" : "";
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                // As the engine does with an event listener that throws: logged, the frame goes on.
                UnityEngine.Debug.LogException(e);
            }
            return "pressed " + PathOf(go) + note;
        }

        /// <summary>SendMessage to the object, the argument converted to the parameter type of the method.</summary>
        public static string Call(string path, string method, string arg = null)
        {
            GameObject go = Find(path);
            if (go == null)
            {
                throw new ArgumentException("no object '" + path + "'");
            }
            if (!go.activeInHierarchy)
            {
                return PathOf(go) + " is inactive: the message reaches nobody";
            }
            go.SendMessage(method, arg == null ? null : Argument(go, method, arg), SendMessageOptions.RequireReceiver);
            return "called " + PathOf(go) + " " + method + (arg == null ? "" : " " + arg);
        }

        /// <summary>"path: text" for every active Text, in scene order.</summary>
        public static List<string> Texts()
        {
            return UnityEngine.Object.FindObjectsOfType<Text>()
                .Select(t => PathOf(t.gameObject) + ": " + t.text.Replace("\n", "\\n"))
                .ToList();
        }

        /// <summary>The pending native dialogs, oldest first: title, message and buttons.</summary>
        public static List<string> Dialogs()
        {
            var lines = new List<string>();
            if (MobileNativePopups.Pending.Count == 0)
            {
                lines.Add("no dialogs");
            }
            foreach (MobileNativePopups.Dialog d in MobileNativePopups.Pending)
            {
                lines.Add(d.title + " | " + d.message + " | " + string.Join(" ", d.buttons.Select((b, i) => "[" + i + ": " + b + "]")));
            }
            return lines;
        }

        /// <summary>Presses a button of the oldest dialog, given by index or label (case ignored).</summary>
        public static string Answer(string button)
        {
            if (MobileNativePopups.Pending.Count == 0)
            {
                throw new InvalidOperationException("no dialog is open");
            }
            MobileNativePopups.Dialog dialog = MobileNativePopups.Pending[0];
            if (!int.TryParse(button, out int index))
            {
                index = Array.FindIndex(dialog.buttons, b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    throw new ArgumentException("the dialog has no button '" + button + "'");
                }
            }
            MobileNativePopups.Press(index);
            return "answered " + dialog.title + ": " + dialog.buttons[index];
        }

        /// <summary>The path from the root: "Canvas/Header/userName".</summary>
        public static string PathOf(GameObject go)
        {
            var names = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                names.Insert(0, t.name);
            }
            return string.Join("/", names);
        }

        /// <summary>The roots of the active scene, inactive ones too, and the active objects kept across loads.</summary>
        private static GameObject[] Roots()
        {
            IEnumerable<GameObject> kept = UnityEngine.Object.FindObjectsOfType<Transform>()
                .Where(t => t.parent == null)
                .Select(t => t.gameObject);
            return SceneManager.GetActiveScene().GetRootGameObjects().Concat(kept).Distinct().ToArray();
        }

        private static IEnumerable<GameObject> Descendants(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform)
            {
                foreach (GameObject d in Descendants(child.gameObject))
                {
                    yield return d;
                }
            }
        }

        private static object Argument(GameObject go, string method, string arg)
        {
            Type type = go.GetComponents<MonoBehaviour>()
                .SelectMany(mb => Methods(mb.GetType(), method))
                .Select(m => m.GetParameters()[0].ParameterType)
                .FirstOrDefault();
            if (type == null || type == typeof(string) || type == typeof(object))
            {
                return arg;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, arg, true);
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject target = Find(arg);
                if (target == null)
                {
                    throw new ArgumentException("no object '" + arg + "'");
                }
                return type == typeof(GameObject) ? (object)target : target.GetComponent(type);
            }
            return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }

        private static IEnumerable<MethodInfo> Methods(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == 1)
                    {
                        yield return m;
                    }
                }
            }
        }

        private static void Need(List<string> words, int count)
        {
            if (words.Count < count)
            {
                throw new ArgumentException("missing argument; type help");
            }
        }

        /// <summary>Words split at spaces; double quotes keep spaces in a word.</summary>
        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line ?? "")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
            {
                words.Add(word.ToString());
            }
            return words;
        }
    }
}

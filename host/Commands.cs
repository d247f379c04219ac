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
using UnityEngine.EventSystems;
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
            "show <path>                the object: active, world position and rotation; each Image's fill and\n" +
            "                           material _Progress and each Slider's value in it and its children\n" +
            "touch <path> [dx dy] [id]  a finger (id, default 0) goes down on the object at its screen position and\n" +
            "                           drags dx, dy pixels (pointer down, drag): touch Joystick/Knob 0 150 holds\n" +
            "                           the movement stick forward\n" +
            "lift <path> [id]           that finger lifts (pointer up): lift Joystick/Knob lets the stick go\n" +
            "look <dx> <dy> [seconds]   a finger (id 1) drags on the free screen from the right half's centre by\n" +
            "                           dx, dy pixels over the seconds (default 0.5), then lifts: turns and tilts the view\n" +
            "key <name> down|up         hold or release a key (G throws a grenade, R reloads, on release)\n" +
            "dialogs                    the pending native dialogs\n" +
            "answer <button>            press a button (index or label) of the oldest dialog\n" +
            "quit                       end (also at the end of the input)\n" +
            "Paths with spaces go in double quotes.";

        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastStep;

        /// <summary>Runs one frame once a frame's time (Application.targetFrameRate) has passed since the last, else sleeps until then; true when a frame ran.</summary>
        public static bool Tick()
        {
            double frame = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
            double now = clock.Elapsed.TotalSeconds;
            if (now - lastStep < frame)
            {
                Thread.Sleep(Math.Max(1, (int)((frame - (now - lastStep)) * 1000)));
                return false;
            }
            Engine.Step((float)Math.Min(now - lastStep, 0.1));
            lastStep = now;
            return true;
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
                    case "show":
                        Need(words, 2);
                        foreach (string shown in Show(string.Join(" ", words.Skip(1))))
                        {
                            output.WriteLine(shown);
                        }
                        break;
                    case "touch":
                        Need(words, 2);
                        output.WriteLine(Touch(words[1], words.Count > 3 ? Number(words[2]) : 0f, words.Count > 3 ? Number(words[3]) : 0f,
                            words.Count == 3 || words.Count > 4 ? int.Parse(words[words.Count - 1], CultureInfo.InvariantCulture) : 0));
                        break;
                    case "lift":
                        Need(words, 2);
                        output.WriteLine(Lift(words[1], words.Count > 2 ? int.Parse(words[2], CultureInfo.InvariantCulture) : 0));
                        break;
                    case "look":
                        Need(words, 3);
                        Look(Number(words[1]), Number(words[2]), words.Count > 3 ? Number(words[3]) : 0.5f);
                        break;
                    case "key":
                        Need(words, 3);
                        if (words[2] != "down" && words[2] != "up")
                        {
                            throw new ArgumentException("key <name> down|up");
                        }
                        Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true), words[2] == "down");
                        output.WriteLine("key " + words[1] + " " + words[2]);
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

        /// <summary>Invokes the onClick of the Button on the object, as a tap does: an inactive or not interactable button is not clicked.</summary>
        public static string Press(string path)
        {
            GameObject go = Existing(path);
            Button button = go.GetComponent<Button>();
            if (button == null)
            {
                throw new ArgumentException(PathOf(go) + " has no Button");
            }
            if (!go.activeInHierarchy || !button.interactable)
            {
                return PathOf(go) + " is " + (go.activeInHierarchy ? "not interactable" : "inactive") + ": the tap does nothing";
            }
            Handle<Button>(go, b => b.onClick.Invoke());
            return "pressed " + PathOf(go);
        }

        /// <summary>SendMessage to the object, the argument converted to the parameter type of the method.</summary>
        public static string Call(string path, string method, string arg = null)
        {
            GameObject go = Existing(path);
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

        /// <summary>What the screen shows of the object: active, world position and rotation, then each Image (fill, material _Progress) and Slider in it and its children.</summary>
        public static List<string> Show(string path)
        {
            GameObject go = Existing(path);
            Transform t = go.transform;
            var lines = new List<string>
            {
                PathOf(go) + ": " + (go.activeInHierarchy ? "active" : "inactive") + ", position " + Xyz(t.position) + ", rotation " + Xyz(t.eulerAngles),
            };
            foreach (Image image in go.GetComponentsInChildren<Image>(true))
            {
                lines.Add("  " + PathOf(image.gameObject) + ": fill " + image.fillAmount.ToString("F2", CultureInfo.InvariantCulture)
                    + ", progress " + image.material.GetFloat("_Progress").ToString("F2", CultureInfo.InvariantCulture) + (image.gameObject.activeInHierarchy ? "" : " (inactive)"));
            }
            foreach (Slider slider in go.GetComponentsInChildren<Slider>(true))
            {
                lines.Add("  " + PathOf(slider.gameObject) + ": slider " + slider.value.ToString("F2", CultureInfo.InvariantCulture) + (slider.gameObject.activeInHierarchy ? "" : " (inactive)"));
            }
            return lines;
        }

        /// <summary>
        /// A finger goes down on the object at its screen position (the HUD's positions are screen pixels) and drags by
        /// dx, dy: OnPointerDown, then OnDrag, to the object's pointer handlers, as the engine feeds them a touch.
        /// </summary>
        public static string Touch(string path, float dx, float dy, int finger)
        {
            GameObject go = Existing(path);
            if (!go.activeInHierarchy)
            {
                return PathOf(go) + " is inactive: no finger can touch it";
            }
            Vector2 at = go.transform.position;
            Handle<IPointerDownHandler>(go, handler => handler.OnPointerDown(Pointer(finger, at)));
            Handle<IDragHandler>(go, handler => handler.OnDrag(Pointer(finger, at + new Vector2(dx, dy))));
            return "finger " + finger + " down on " + PathOf(go) + (dx != 0f || dy != 0f ? " and dragged by " + dx + ", " + dy : "");
        }

        /// <summary>The finger lifts from the object: OnPointerUp to its pointer handlers.</summary>
        public static string Lift(string path, int finger)
        {
            GameObject go = Existing(path);
            Handle<IPointerUpHandler>(go, handler => handler.OnPointerUp(Pointer(finger, go.transform.position)));
            return "finger " + finger + " lifted from " + PathOf(go);
        }

        /// <summary>
        /// A finger (id 1) on the free screen, from the right half's centre, moves by dx, dy pixels over the seconds and
        /// lifts, read through Input (touchCount, GetTouch): began, moved each frame, ended in the last frame.
        /// </summary>
        public static void Look(float dx, float dy, float seconds)
        {
            var touch = new Touch { fingerId = 1, position = new Vector2(Screen.width * 0.75f, Screen.height * 0.5f), phase = TouchPhase.Began };
            Vector2 from = touch.position;
            double start = clock.Elapsed.TotalSeconds;
            while (!Application.quitRequested)
            {
                Input.SetTouches(touch);
                if (!Tick())
                {
                    continue;
                }
                if (touch.phase == TouchPhase.Ended)
                {
                    break;
                }
                float done = Mathf.Clamp01((float)((clock.Elapsed.TotalSeconds - start) / Math.Max(seconds, 0.01)));
                Vector2 to = from + new Vector2(dx, dy) * done;
                touch.deltaPosition = to - touch.position;
                touch.position = to;
                touch.phase = done >= 1f ? TouchPhase.Ended : TouchPhase.Moved;
            }
            Input.SetTouches();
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

        private static GameObject Existing(string path)
        {
            GameObject go = Find(path);
            if (go == null)
            {
                throw new ArgumentException("no object '" + path + "'");
            }
            return go;
        }

        /// <summary>Runs the event on each handler of the object; one that throws is logged, as the engine does, and the frame goes on.</summary>
        private static void Handle<T>(GameObject go, Action<T> run)
        {
            foreach (T handler in go.GetComponents<T>())
            {
                try
                {
                    run(handler);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        private static PointerEventData Pointer(int finger, Vector2 position)
        {
            return new PointerEventData(EventSystem.current) { pointerId = finger, position = position };
        }

        private static string Xyz(Vector3 v)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", v.x, v.y, v.z);
        }

        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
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

// The host, standing in for the engine's editor: small helpers that make the scene objects in code.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Small helpers that make the objects of a scene the way the engine's scene files would hold
    /// them: UI objects carry a RectTransform, world objects a plain Transform, and nothing is drawn.
    /// </summary>
    public static class Ui
    {
        /// <summary>A UI object (RectTransform) under the parent, active or not.</summary>
        public static GameObject Object(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.SetActive(active);
            return go;
        }

        /// <summary>A world object (plain Transform) under the parent, active or not.</summary>
        public static GameObject Node(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.SetActive(active);
            return go;
        }

        /// <summary>A UI object with one component of type T.</summary>
        public static T Add<T>(string name, Transform parent, bool active = true) where T : Component
        {
            return Object(name, parent, active).AddComponent<T>();
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            Text t = Add<Text>(name, parent);
            t.text = text;
            return t;
        }

        public static Image Image(string name, Transform parent, bool active = true)
        {
            return Add<Image>(name, parent, active);
        }

        /// <summary>A button (Image and Button) whose onClick runs the action; a label adds a child Text "Text".</summary>
        public static Button Button(string name, Transform parent, UnityAction onClick, string label = null, bool active = true)
        {
            GameObject go = Object(name, parent, active);
            go.AddComponent<Image>();
            Button b = go.AddComponent<Button>();
            if (onClick != null)
            {
                b.onClick.AddListener(onClick);
            }
            if (label != null)
            {
                Text("Text", go.transform, label);
            }
            return b;
        }

        public static Slider Slider(string name, Transform parent, float min = 0f, float max = 1f)
        {
            Slider s = Add<Slider>(name, parent);
            s.minValue = min;
            s.maxValue = max;
            return s;
        }

        /// <summary>A dialog window: inactive, with the Animator that WindowManager.Close drives.</summary>
        public static GameObject Window(string name, Transform parent)
        {
            GameObject go = Object(name, parent, false);
            go.AddComponent<Animator>();
            go.AddComponent<WindowManager>();
            return go;
        }

        /// <summary>The first object (active or not) called name in or under root.</summary>
        public static GameObject FindDeep(Transform root, string name)
        {
            if (root.name == name)
            {
                return root.gameObject;
            }
            foreach (Transform child in root)
            {
                GameObject found = FindDeep(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Turns an object off and on by a button (the scene files wire such toggles in the inspector).</summary>
        public static UnityAction Show(GameObject target, bool active)
        {
            return () => target.SetActive(active);
        }
    }
}

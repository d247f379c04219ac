// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform), prefab cloning and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the Unity object model in plain C#. GameObjects register in Engine.gameObjects and
    /// own a Transform tree and a component list. Lifecycle calls Awake, OnEnable, OnDisable and
    /// OnDestroy by reflection as objects are added, activated, enabled or destroyed. Instantiate
    /// goes through Cloner, which builds the copied hierarchy with lifecycle calls held back,
    /// copies fields while remapping references into the copy, and only then activates the clone.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum Space { World = 0, Self = 1 }
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        private static int nextId = 1;
        /// <summary>
        /// Instance IDs here count up from 1 for every object, whereas Unity gives objects created
        /// at runtime negative IDs.
        /// </summary>
        private readonly int instanceId = nextId++;
        internal bool destroyed;
        private string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return instanceId; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return other is Object o && this == o; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static implicit operator bool(Object obj) { return !IsNull(obj); }

        private static bool IsNull(Object obj) { return ReferenceEquals(obj, null) || obj.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
                return;
            Engine.QueueDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        /// <summary>
        /// For an object that has a parent, this stub moves its whole root hierarchy, whereas Unity
        /// only accepts root objects and logs a warning otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.MoveToScene(SceneManager.dontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.gameObjects.ToArray())
            {
                if (!go || !go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                foreach (Component c in go.components)
                    if (c && type.IsInstanceOfType(c))
                        found.Add(c);
            }
            return found.ToArray();
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        internal virtual void OnEngineDestroy() { destroyed = true; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene scene;
        private bool activeSelfFlag = true;
        private Transform transformRef;
        internal bool building;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public Transform transform { get { return transformRef; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy { get { return !destroyed && activeSelfFlag && (transformRef.parent == null || transformRef.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// This stub exposes the scene under the name sceneRef, whereas Unity's GameObject exposes
        /// it as scene.
        /// </summary>
        public Scene sceneRef { get { return scene; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            building = Engine.buildingScene;
            scene = SceneManager.GetActiveScene();
            Engine.gameObjects.Add(this);
            Type transformType = components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            transformRef = (Transform)AttachComponent(transformType);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
        }

        internal GameObject(string name, bool rect, bool building)
        {
            this.name = name;
            this.building = building;
            scene = SceneManager.GetActiveScene();
            Engine.gameObjects.Add(this);
            transformRef = (Transform)AttachComponent(rect ? typeof(RectTransform) : typeof(Transform));
        }

        internal void MoveToScene(Scene target)
        {
            scene = target;
            foreach (Transform child in transformRef.children)
                child.gameObject.MoveToScene(target);
        }

        internal Component AttachComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            c.name = name;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// DisallowMultipleComponent is never checked here, so a second copy of such a component is
        /// added where Unity refuses it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
            Component c = AttachComponent(type);
            if (!building)
                Lifecycle.Added(c);
            return c;
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfFlag)
                return;
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            if (!building)
                Lifecycle.ActiveChanged(this, wasActive);
        }

        /// <summary>
        /// Any string is simply compared here, whereas Unity reports an error for a tag that is not
        /// defined in the project's tag list.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            list.AddRange(GetComponents<T>());
            foreach (Transform child in transformRef.children.ToArray())
                child.gameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformRef; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            var list = new List<T>();
            for (Transform t = transformRef; t != null; t = t.parent)
                list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (Component c in components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                        received |= Messages.Call(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        private bool Broadcast(string methodName, object parameter)
        {
            if (!activeInHierarchy)
                return false;
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    received |= Messages.Call(mb, methodName, parameter);
            foreach (Transform child in transformRef.children.ToArray())
                received |= child.gameObject.Broadcast(methodName, parameter);
            return received;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.gameObjects.ToArray())
            {
                if (!go || !go.activeInHierarchy)
                    continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    string first = path.Split('/')[0];
                    if (go.transform.parent == null && go.name == first)
                    {
                        Transform found = path == first ? go.transform : go.transform.Find(path.Substring(first.Length + 1));
                        if (found != null && found.gameObject.activeInHierarchy)
                            return found.gameObject;
                    }
                }
                else if (go.name == name)
                    return go;
            }
            return null;
        }

        /// <summary>
        /// An undefined tag just yields an empty array in this stub, whereas Unity throws a
        /// UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.gameObjects.Where(go => go && go.activeInHierarchy && go.tag == tag).ToArray();
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }

        internal override void OnEngineDestroy()
        {
            base.OnEngineDestroy();
            Engine.gameObjects.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject { get { return gameObjectRef; } }
        public Transform transform { get { return gameObjectRef.transform; } }
        public string tag { get { return gameObjectRef.tag; } set { gameObjectRef.tag = value; } }
        public override string name { get { return gameObjectRef != null ? gameObjectRef.name : base.name; } set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; } }

        public T GetComponent<T>() { return gameObjectRef.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectRef.GetComponent(type); }
        public Component GetComponent(string type) { return gameObjectRef.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObjectRef.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectRef.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObjectRef.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectRef.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return gameObjectRef.GetComponentsInParent<T>(); }
        public bool CompareTag(string tag) { return gameObjectRef.CompareTag(tag); }
        public void SendMessage(string methodName) { gameObjectRef.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObjectRef.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObjectRef.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObjectRef.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { gameObjectRef.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { gameObjectRef.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObjectRef.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { gameObjectRef.BroadcastMessage(methodName, parameter, options); }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (value == enabledFlag)
                    return;
                enabledFlag = value;
                Lifecycle.EnabledChanged(this);
            }
        }

        internal void EnabledRaw(bool value) { enabledFlag = value; }

        public bool isActiveAndEnabled { get { return enabledFlag && !destroyed && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object result = Messages.Invoke(this, methodName, value, out bool found);
            if (!found || !(result is IEnumerator routine))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.methodName == methodName); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.root == routine); }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

        public void Invoke(string methodName, float time) { Engine.ScheduleInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.ScheduleInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Engine.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return Engine.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal List<Transform> children = new List<Transform>();
        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        public bool hasChanged { get; set; }
        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; hasChanged = true; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; hasChanged = true; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; hasChanged = true; } }
        public Transform parent { get { return parentRef; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform root { get { return parentRef == null ? this : parentRef.root; } }

        public Vector3 position
        {
            get { return parentRef == null ? localPositionValue : parentRef.TransformPoint(localPositionValue); }
            set { localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentRef == null ? localRotationValue : parentRef.rotation * localRotationValue; }
            set { localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public Vector3 lossyScale { get { return parentRef == null ? localScaleValue : Vector3.Scale(parentRef.lossyScale, localScaleValue); } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotationValue.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, p);
            return parentRef == null ? local : parentRef.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentRef == null ? p : parentRef.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotationValue) * (q - localPositionValue);
            return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
                localRotation = localRotationValue * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
                localRotation = localRotationValue * q;
            else
                rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f)
                rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// A root object always reports 0 here, whereas Unity returns its index among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() { return parentRef == null ? 0 : parentRef.children.IndexOf(this); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>
        /// On a root object this stub does nothing, whereas Unity reorders the object among the
        /// scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (parentRef == null)
                return;
            parentRef.children.Remove(this);
            parentRef.children.Insert(Math.Max(0, Math.Min(index, parentRef.children.Count)), this);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentRef)
                if (t == parent)
                    return true;
            return false;
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null)
                    return null;
            }
            return current;
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentRef)
                return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            parentRef?.children.Remove(this);
            parentRef = parent;
            if (parent != null)
            {
                parent.children.Add(this);
                if (parent.gameObject.scene != gameObject.scene)
                    gameObject.MoveToScene(parent.gameObject.scene);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (!gameObject.building)
                Lifecycle.ActiveChanged(gameObject, wasActive);
        }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray())
                child.SetParent(null, true);
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// This stub treats anchoredPosition as localPosition. Unity measures it from the anchor
        /// reference point, so the two agree only in simple anchor setups.
        /// </summary>
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        /// <summary>
        /// The size here comes from sizeDelta alone. Unity adds the parent's size times (anchorMax
        /// - anchorMin), so stretched anchors give a different rect in Unity.
        /// </summary>
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        /// <summary>
        /// This stub writes the size straight into sizeDelta. Unity also allows for stretched
        /// anchors, so the results match only when the anchors on that axis coincide.
        /// </summary>
        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
                sizeDelta = new Vector2(size, sizeDelta.y);
            else
                sizeDelta = new Vector2(sizeDelta.x, size);
        }

        public enum Axis { Horizontal = 0, Vertical = 1 }
    }

    /// <summary>Calls of script messages (Awake, Update, SendMessage...) by name, whatever their access.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        internal static MethodInfo[] Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo[] found))
                return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
            found = list.ToArray();
            cache[(type, name)] = found;
            return found;
        }

        internal static bool Has(MonoBehaviour target, string name) { return Find(target.GetType(), name).Length > 0; }

        internal static object Invoke(MonoBehaviour target, string name, object value, out bool found)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            found = method != null;
            if (method == null)
                return null;
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 1 ? new[] { value } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException, target);
                return null;
            }
        }

        internal static bool Call(MonoBehaviour target, string name, object value)
        {
            object result = Invoke(target, name, value, out bool found);
            if (result is IEnumerator routine && target)
                Coroutines.Start(target, routine, null);
            return found;
        }
    }

    /// <summary>Awake, OnEnable, OnDisable and OnDestroy as objects are added, activated, enabled or destroyed.</summary>
    internal static class Lifecycle
    {
        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
                Activate(mb);
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (mb.destroyed)
                return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Call(mb, "Awake", null);
            }
            if (mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy && !mb.destroyed)
            {
                mb.onEnableCalled = true;
                Engine.behaviours.Add(mb);
                Messages.Call(mb, "OnEnable", null);
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled)
                return;
            mb.onEnableCalled = false;
            Engine.behaviours.Remove(mb);
            Messages.Call(mb, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject == null || b.gameObject.building)
                return;
            if (b.enabled && b.gameObject.activeInHierarchy)
                Activate(mb);
            else if (!b.enabled)
                Deactivate(mb);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (isActive == wasActive)
                return;
            if (isActive)
                Walk(go, mb => Activate(mb), true);
            else
                Walk(go, mb =>
                {
                    Deactivate(mb);
                    Coroutines.Stop(mb, c => true);
                }, false);
        }

        /// <summary>Visits the behaviours under go that are (or were) active through it: children that are inactive themselves are skipped.</summary>
        internal static void Walk(GameObject go, Action<MonoBehaviour> action, bool activating)
        {
            if (go.destroyed || !go.activeSelf && activating)
                return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                    action(mb);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    Walk(child.gameObject, action, activating);
        }

        internal static void Destroyed(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                    Destroyed(child.gameObject);
                foreach (Component c in go.components.ToArray())
                    Destroyed(c);
                go.transform.parentRef?.children.Remove(go.transform);
                go.OnEngineDestroy();
                return;
            }
            if (!(obj is Component component))
            {
                obj.OnEngineDestroy();
                return;
            }
            if (component is MonoBehaviour mb)
            {
                Deactivate(mb);
                Coroutines.Stop(mb, c => true);
                Engine.CancelInvoke(mb, null);
                if (mb.awoken)
                    Messages.Call(mb, "OnDestroy", null);
                mb.onEnableCalled = false;
            }
            component.gameObject?.components.Remove(component);
            component.OnEngineDestroy();
        }
    }

    /// <summary>Instantiate: clones a whole hierarchy, remapping every reference into it to the clone.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CreateTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from)
                    CopyFields(from, pair.Value, from.GetType(), map, true);
            Transform rt = root.transform;
            if (position.HasValue)
            {
                rt.localPosition = position.Value;
                rt.localRotation = rotation.Value;
            }
            if (parent != null)
            {
                rt.SetParent(parent, worldSpace && !position.HasValue);
                if (position.HasValue)
                {
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
            }
            foreach (object o in map.Values)
                if (o is GameObject go)
                    go.building = false;
            if (root.activeInHierarchy)
                Lifecycle.ActiveChanged(root, false);
            return (Object)map[original];
        }

        private static GameObject CreateTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform, true)
            {
                layer = source.layer,
                tag = source.tag,
                isStatic = source.isStatic,
            };
            if (!source.activeSelf)
                go.SetActive(false);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
                if (!(c is Transform) && !c.destroyed)
                    map[c] = go.AttachComponent(c.GetType());
            foreach (Transform child in source.transform.children)
            {
                GameObject copy = CreateTree(child.gameObject, map);
                copy.transform.parentRef = go.transform;
                go.transform.children.Add(copy.transform);
            }
            return go;
        }

        private static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, bool component)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                if (component && (t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform)))
                {
                    if (t == typeof(Behaviour))
                        ((Behaviour)to).EnabledRaw(((Behaviour)from).enabled);
                    continue;
                }
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    if (f.IsNotSerialized && !engine || f.IsInitOnly && !engine)
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, engine));
                }
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<object, object> map, bool engine)
        {
            // Delegate fields are copied with their targets remapped into the clone here, whereas
            // Unity does not serialize plain C# delegates and leaves them unset on the clone.
            if (value is Delegate del)
                return Delegate.Combine(del.GetInvocationList().Select(d => d.Target != null && map.TryGetValue(d.Target, out object target)
                    ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d).ToArray());
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
                return value;
            if (value is Object obj)
                return map.TryGetValue(obj, out object mapped) ? mapped : value;
            Type type = value.GetType();
            if (map.TryGetValue(value, out object done))
                return done;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), type.GetElementType(), map, engine), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (object item in (IList)value)
                    list.Add(CopyValue(item, type.GetGenericArguments()[0], map, engine));
                return list;
            }
            if (type.IsValueType)
                return value;
            // Dictionaries are copied shallowly into a new instance here, whereas Unity does not
            // serialize Dictionary fields, so the clone keeps only what its field initializer
            // gives.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                object dict = Activator.CreateInstance(type, value);
                map[value] = dict;
                return dict;
            }
            // A non-serializable class instance is shared by reference with the original here,
            // whereas Unity does not copy such fields and leaves the clone's field initializer
            // value in place.
            if (!type.IsSerializable && !IsEngineType(type) && !engine)
                return value;
            object clone = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            map[value] = clone;
            CopyFields(value, clone, type, map, false);
            return clone;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute { }

    /// <summary>
    /// Header, Tooltip, Range, TextArea and Space derive directly from Attribute in this stub,
    /// whereas Unity derives them from PropertyAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute() { }
        /// <summary>
        /// minLines and maxLines are discarded here, whereas Unity keeps them in public fields of
        /// those names.
        /// </summary>
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
        /// <summary>
        /// The height is discarded here, whereas Unity keeps it in a public height field.
        /// </summary>
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The menu name and order are discarded here, whereas Unity keeps them and exposes them
        /// through properties.
        /// </summary>
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; private set; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}

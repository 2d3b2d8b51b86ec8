// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform,
// MonoBehaviour): game objects with components and a plain translation hierarchy. Destroyed
// objects compare equal to null, as in Unity. No renderer, no physics.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        internal bool m_destroyed;
        internal bool m_keep;
        private string m_name = "";

        public Object() { Live.Add(this); }

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed;
            bool bNull = b is null || b.m_destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && m_destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>Destroyed at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj) { Engine.DestroyLater(obj); }
        public static void DontDestroyOnLoad(Object obj) { obj.m_keep = true; }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Engine.Clone(go, null, Vector3.zero, false);
            if (original is Component c) return (T)(Object)Engine.Clone(c.gameObject, null, Vector3.zero, false).GetComponent(c.GetType());
            return (T)original.CloneObject();
        }

        /// <summary>
        /// worldPositionStays is never read here; Unity uses it to choose whether the copy keeps
        /// its world position or its local one under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject go = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = Engine.Clone(go, parent, Vector3.zero, false);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        /// <summary>
        /// rotation is never read here, and transforms hold no rotation; Unity gives the copy that
        /// rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject go = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = Engine.Clone(go, null, position, true);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        internal virtual Object CloneObject() { var copy = (Object)MemberwiseClone(); Live.Add(copy); return copy; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            Attach((Component)Activator.CreateInstance(transformType, true));
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; internal set; }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy { get { return m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            m_active = value;
            if (activeInHierarchy) Engine.Awaken(this);
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            if (c is Transform t) transform = t;
            m_components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) Engine.Awaken(this);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && c != null); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_components)
                if (c is T t && c != null) into.Add(t);
            foreach (Transform child in go.transform.m_children)
                Collect(child.gameObject, includeInactive, into);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awake;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Vector3 localPosition { get; set; }
        public Transform parent { get { return m_parent; } }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
            set { localPosition = m_parent == null ? value : value - m_parent.position; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = newParent;
            if (newParent != null) newParent.m_children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>
        /// A transform without a parent reports sibling index 0 and ignores SetSiblingIndex here;
        /// Unity keeps an order among a scene's root objects and both reports and changes it.
        /// </summary>
        public int GetSiblingIndex() { return m_parent == null ? 0 : m_parent.m_children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Math.Min(index, m_parent.m_children.Count), this);
        }

        /// <summary>
        /// Only direct children with exactly that name are found here; Unity's Find also follows a
        /// slash-separated path down through grandchildren.
        /// </summary>
        public Transform Find(string childName) { return m_children.FirstOrDefault(c => c.name == childName); }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// enabled is a plain flag here: changing it calls no OnEnable or OnDisable, which Unity
        /// does.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
    }

    public class ScriptableObject : Object { }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here; Unity reports the size of the actual screen or window.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, whatever the host; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>Opens nothing: logs the address it was asked to open.</summary>
        public static void OpenURL(string url) { Console.WriteLine("[Application] OpenURL " + url); }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().Where(o => o != null).ToArray();
        }
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }
}

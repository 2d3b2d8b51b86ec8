// Stand-in for Unity's player loop: the part of the engine that calls Awake, Start, Update,
// OnGUI and OnDestroy, clones hierarchies, destroys objects at the end of a frame, and takes
// the host's key presses and clicks. The host (example/ or a test) drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> Doomed = new List<Object>();
        private static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        /// <summary>A key the host pressed: held for the next frame, seen by ZInput and Event.current.</summary>
        public static void Press(KeyCode key) { Pressed.Add(key); }
        internal static bool IsPressed(KeyCode key) { return Pressed.Contains(key); }
        internal static KeyCode FirstPressed { get { return Pressed.Count > 0 ? Pressed.First() : KeyCode.None; } }

        /// <summary>One frame: time moves on, Start and Update run on live behaviours, then one
        /// GUI pass, then what was destroyed goes.</summary>
        public static void Frame(float seconds = 0.02f)
        {
            Time.time += seconds;
            Time.unscaledTime += seconds;
            Time.frameCount++;
            foreach (MonoBehaviour b in Running())
            {
                if (b.m_started || !Runs(b)) continue;
                b.m_started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in Running())
                if (Runs(b)) Call(b, "Update");
            // There is one OnGUI call per frame, with a Repaint event or a KeyDown for the first
            // held key. Unity calls OnGUI several times a frame, with a Layout event before each
            // other event.
            Gui.BeginPass(FirstPressed);
            foreach (MonoBehaviour b in Running())
                if (Runs(b)) Call(b, "OnGUI");
            Gui.EndPass();
            Pressed.Clear();
            Flush();
        }

        /// <summary>Clicks a UI button the way a pointer would: only a live, interactable one.</summary>
        public static bool Click(Button button)
        {
            if (button == null || !button.gameObject.activeInHierarchy || !button.interactable) return false;
            button.onClick.Invoke();
            return true;
        }

        /// <summary>Unloads the scene: every root object not kept by DontDestroyOnLoad is destroyed.</summary>
        public static void UnloadScene()
        {
            foreach (Object o in Object.Live.ToList())
                if (o is GameObject go && go.transform.parent == null && !go.m_keep) DestroyLater(go);
            Flush();
        }

        /// <summary>Destroys everything, as quitting the game would, and starts time again.</summary>
        public static void Reset()
        {
            foreach (Object o in Object.Live.ToList())
                if (o is GameObject go && go.transform.parent == null) DestroyNow(go);
            Object.Live.Clear();
            Behaviours.Clear();
            Doomed.Clear();
            Pressed.Clear();
            Gui.Focused = Gui.NextName = null;
            Time.time = Time.unscaledTime = 0f;
        }

        private static List<MonoBehaviour> Running()
        {
            Behaviours.RemoveAll(b => b == null);
            return Behaviours.ToList();
        }
        private static bool Runs(MonoBehaviour b) { return b.enabled && b != null && b.gameObject.activeInHierarchy; }

        internal static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_components.ToList())
            {
                if (c.m_awake || c == null) continue;
                c.m_awake = true;
                // Only Awake, Start, Update, OnGUI and OnDestroy are ever sent. Unity also sends
                // OnEnable, OnDisable, LateUpdate and FixedUpdate, among others.
                if (c is MonoBehaviour b) { Behaviours.Add(b); Call(b, "Awake"); }
            }
            foreach (Transform child in go.transform.m_children.ToList())
                Awaken(child.gameObject);
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj != null && !Doomed.Contains(obj)) Doomed.Add(obj);
        }

        internal static void Flush()
        {
            while (Doomed.Count > 0)
            {
                Object o = Doomed[0];
                Doomed.RemoveAt(0);
                if (o is GameObject go) DestroyNow(go);
                else if (o is Component c) DestroyComponent(c);
                else if (o != null) { o.m_destroyed = true; Object.Live.Remove(o); }
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.m_destroyed) return;
            foreach (Transform child in go.transform.m_children.ToList()) DestroyNow(child.gameObject);
            foreach (Component c in go.m_components.ToList()) DestroyComponent(c);
            go.transform.SetParent(null, false);
            go.m_destroyed = true;
            Object.Live.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c.m_awake && c is MonoBehaviour b) Call(b, "OnDestroy");
            c.m_destroyed = true;
            c.gameObject.m_components.Remove(c);
            Object.Live.Remove(c);
        }

        private static void Call(MonoBehaviour b, string message)
        {
            for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                // An exception from a message leaves the frame here, whereas Unity logs it and
                // carries on with the other behaviours.
                try { m.Invoke(b, null); }
                catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
                return;
            }
        }

        /// <summary>Copies a hierarchy with its components; references inside it point at the copy,
        /// serializable data is copied, runtime listeners are not (as in Unity).</summary>
        internal static GameObject Clone(GameObject original, Transform parent, Vector3 position, bool placed)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from) Fill(from, (Component)pair.Value, map);
            copy.transform.SetParent(parent, false);
            if (placed) copy.transform.position = position;
            Awaken(copy);
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform.GetType());
            copy.m_active = original.m_active;
            copy.transform.localPosition = original.transform.localPosition;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.m_components)
            {
                if (c is Transform || c == null) continue;
                var twin = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(twin);
                map[c] = twin;
            }
            foreach (Transform child in original.transform.m_children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void Fill(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Transform) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly || f.FieldType.IsValueType) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        private static object Copy(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is UnityEventBase) return Activator.CreateInstance(value.GetType());
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Copy(item, map));
                return copy;
            }
            // Only [Serializable] classes of this assembly are copied deeply. An instance of any
            // other class, such as one from the plugin, is shared by original and copy, where
            // Unity copies any serializable class.
            if (value.GetType().Assembly == typeof(Engine).Assembly && value.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = Activator.CreateInstance(value.GetType(), true);
                foreach (FieldInfo f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(copy, Copy(f.GetValue(value), map));
                return copy;
            }
            return value;
        }
    }
}

// Stand-in for the Unity engine: the player's frame loop and the scene (stand-in-only API that the start and the tests drive).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every frame advances time by this fixed step, whereas Unity's frame time varies with the
        /// device and its load.
        /// </summary>
        internal const float Step = 1f / 30f;
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Component> s_Live = new List<Component>();
        static readonly List<Object> s_Destroys = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Magic = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Messages = new Dictionary<(Type, string), MethodInfo[]>();

        // One frame: Start of new behaviours, Update, due coroutines, LateUpdate, then the pending destroys.
        public static void Frame()
        {
            WWW.Pace();
            Time.Advance(Step);
            // Unity's player loop also runs FixedUpdate and physics, zero or more times per frame,
            // before Update; this stub has no such pass.
            for (int i = 0; i < s_Live.Count; i++)
            {
                Component c = s_Live[i];
                if (!c.m_StartCalled && Runs(c)) { c.m_StartCalled = true; Call(c, "Start"); }
            }
            Pass("Update");
            int n = s_Coroutines.Count;
            for (int i = 0; i < n; i++) { Coroutine co = s_Coroutines[i]; if (!co.m_Done && co.Ready()) co.Step(); }
            Pass("LateUpdate");
            for (int round = 0; round < 8; round++)
            {
                if (s_Destroys.Count == 0) break;
                var due = s_Destroys.ToList();
                s_Destroys.Clear();
                foreach (Object obj in due) DestroyNow(obj);
            }
            s_Live.RemoveAll(c => c.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        public static void RunSeconds(float seconds) { float end = Time.unscaledTime + seconds - Step / 2; while (Time.unscaledTime < end) Frame(); }
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!done()) { if (Time.unscaledTime >= end) return false; Frame(); }
            return true;
        }

        // Destroys every object (DontDestroyOnLoad ones too) and clears the pending work, Time and the blank assets.
        public static void Reset()
        {
            for (int round = 0; round < 8 && s_Roots.Count > 0; round++)
                foreach (GameObject go in s_Roots.ToArray()) DestroyNow(go);
            s_Roots.Clear(); s_Live.Clear(); s_Coroutines.Clear(); s_Destroys.Clear();
            Time.Reset();
            Resources.s_Cache.Clear();
        }

        static void Pass(string method)
        {
            int n = s_Live.Count;
            for (int i = 0; i < n; i++) { Component c = s_Live[i]; if (c.m_StartCalled && Runs(c)) Call(c, method); }
        }

        static bool Runs(Component c) => !c.m_Destroyed && (!(c is Behaviour b) || b.m_Enabled) && c.m_GameObject.activeInHierarchy;

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            var stack = new Stack<Transform>(s_Roots.Select(r => r.transform).Reverse());
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
        }

        // Magic methods ("Awake", "Update" ...) found by name, public or not, on the type or its bases.
        static MethodInfo Magic(Type type, string name)
        {
            if (s_Magic.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != typeof(Component) && t != null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_Magic[(type, name)] = m;
        }

        static void Call(Component c, string name)
        {
            MethodInfo m = Magic(c.GetType(), name);
            if (m != null) Invoke(c, m, null);
        }

        static void Invoke(Component c, MethodInfo m, object[] args)
        {
            try
            {
                // In this stub any magic method that returns an IEnumerator starts as a coroutine,
                // while Unity allows this for Start and event handlers but reports an error for
                // Update and LateUpdate.
                if (m.Invoke(c, args) is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // SendMessage: the method of that name taking nothing or the value; true when the behaviour has one.
        internal static bool CallMessage(MonoBehaviour mb, string name, object value)
        {
            Type type = mb.GetType();
            if (!s_Messages.TryGetValue((type, name), out MethodInfo[] methods))
            {
                var found = new List<MethodInfo>();
                for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                    found.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !found.Any(f => f.GetBaseDefinition() == m.GetBaseDefinition())));
                s_Messages[(type, name)] = methods = found.ToArray();
            }
            MethodInfo one = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
            MethodInfo none = methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (value != null || none == null) { if (one != null) { Invoke(mb, one, new[] { value }); return true; } }
            if (none != null) { Invoke(mb, none, null); return true; }
            return false;
        }

        internal static void Wake(Component c)
        {
            if (c.m_Awoken || c.m_Destroyed) return;
            c.m_Awoken = true;
            Type t = c.GetType();
            if (Magic(t, "Start") != null || Magic(t, "Update") != null || Magic(t, "LateUpdate") != null) s_Live.Add(c);
            Call(c, "Awake");
            if (c.m_GameObject.activeInHierarchy) Enable(c);
        }

        internal static void Enable(Component c)
        {
            if (c is Behaviour b && b.m_Enabled && !c.m_OnEnabled && !c.m_Destroyed) { c.m_OnEnabled = true; Call(c, "OnEnable"); }
        }

        internal static void Disable(Component c)
        {
            if (c.m_OnEnabled) { c.m_OnEnabled = false; Call(c, "OnDisable"); }
        }

        // The object became active (Awake, OnEnable) or inactive (OnDisable, its coroutines stop) in the hierarchy, with its active children.
        internal static void Activate(GameObject go, bool on)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (go.activeInHierarchy != on) return;
                if (on) { Wake(c); Enable(c); }
                else { Disable(c); if (c is MonoBehaviour mb) mb.StopAllCoroutines(); }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && go.activeInHierarchy == on) Activate(child.gameObject, on);
        }

        internal static void ScheduleDestroy(Object obj) => s_Destroys.Add(obj);

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                if (go.m_Dying) return;
                Transform t = go.transform;
                if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t); else s_Roots.Remove(go);
                Kill(go);
            }
            else if (obj is Transform) Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
            else if (obj is Component c) { Kill(c); c.m_GameObject?.m_Components.RemoveAll(x => ReferenceEquals(x, c)); }
            else obj.m_Destroyed = true;
        }

        static void Kill(GameObject go)
        {
            go.m_Dying = true;
            foreach (Component c in go.m_Components.ToArray()) Disable(c);
            foreach (Transform child in go.transform.m_Children.ToArray()) Kill(child.gameObject);
            foreach (Component c in go.m_Components.ToArray()) Kill(c);
            go.m_Destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c.m_Destroyed) return;
            Disable(c);
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c.m_Awoken) Call(c, "OnDestroy");
            c.m_Destroyed = true;
        }
    }
}

// Stand-in for the Unity engine: GameObject, a node of the scene tree holding components; blank objects give what is asked of them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_Blank, m_DontDestroy, m_SceneRoot, m_Dying, m_Built, m_Viewed;
        internal string m_Tag = "Untagged";
        readonly Transform m_Transform;

        public GameObject() : this("New Game Object", true) { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool inScene)
        {
            m_Name = name;
            m_Transform = new Transform { m_GameObject = this };
            m_Components.Add(m_Transform);
            if (inScene) { m_SceneRoot = true; EngineLoop.s_Roots.Add(this); }
        }

        // A blank object made at a path that the code asked for (scenes and prefabs are not written).
        internal static GameObject MakeBlank(string name, Transform parent)
        {
            var go = new GameObject(name, parent == null) { m_Blank = true };
            if (parent != null) { go.m_Transform.m_Parent = parent; parent.m_Children.Add(go.m_Transform); }
            return go;
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get => m_Tag; set => m_Tag = value; }
        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (m_Transform.m_Parent == null ? m_SceneRoot : m_Transform.m_Parent.gameObject.activeInHierarchy);
        internal bool ActiveChain => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.ActiveChain);
        public bool active { get => activeInHierarchy; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (activeInHierarchy != was) EngineLoop.Activate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            m_Built |= type.Assembly != typeof(GameObject).Assembly;
            return AddComponent(type, false);
        }

        Component AddComponent(Type type, bool assignReferences)
        {
            if (type == typeof(Transform)) return m_Transform;
            var c = (Component)Create(type);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (assignReferences) AssignReferences(c);
            if (activeInHierarchy) EngineLoop.Wake(c);
            return c;
        }

        // The old by-name form: a Unity component type named by its class name.
        public Component AddComponent(string className) => AddComponent(typeof(GameObject).Assembly.GetType("UnityEngine." + className, true));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType) ?? Blank(type);

        // A blank object that the game's code has put a script of its own on is built by that code: it holds no other
        // script of the game than those put there (engine and UI components are still given).
        // An object of a prefab's view holds the game scripts that its view names, no others; a navigation agent is only on
        // the objects whose view names it.
        Component Blank(Type t) => m_Blank && !((m_Built || m_Viewed) && t.Assembly != typeof(GameObject).Assembly) && t != typeof(AI.NavMeshAgent)
            && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Transform) && !t.ContainsGenericParameters
            && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? AddComponent(t, true) : null;

        // A game script on a scene object or prefab has the references that the scene would assign in its inspector (its
        // public object fields) set to blank objects named after the field: an asset, or a child object (holding the
        // component, for a component field); they are set before the script wakes.
        void AssignReferences(Component c)
        {
            if (c.GetType().Assembly == typeof(GameObject).Assembly) return;
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract || f.GetValue(c) != null) continue;
                if (f.FieldType == typeof(GameObject)) f.SetValue(c, m_Transform.Find(f.Name).gameObject);
                else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(c, m_Transform.Find(f.Name).gameObject.GetComponent(f.FieldType));
                else { Object asset = Object.Create(f.FieldType); asset.m_Name = f.Name; f.SetValue(c, asset); }
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return (includeInactive || ActiveChain ? Search(type, includeInactive) : null) ?? (m_Blank ? Search(type, true) ?? Widget(type) ?? Blank(type) : null);
        }

        // NGUI names a widget's object after it ("Sprite" or "sprite" holds a UISprite, a list's "grid" its UIGrid or UITable):
        // a blank child of that name gets the widget.
        Component Widget(Type t) => t.Name.StartsWith("UI") ? m_Transform.m_Children.Select(c => c.gameObject).FirstOrDefault(g => g.m_Blank
            && (string.Equals(g.m_Name, t.Name.Substring(2), StringComparison.OrdinalIgnoreCase) || t == typeof(UITable) && g.m_Name == "grid"))?.Blank(t) : null;

        Component Search(Type type, bool includeInactive)
        {
            Component c = m_Components.FirstOrDefault(type.IsInstanceOfType);
            foreach (Transform child in m_Transform.m_Children)
                if (c == null && (includeInactive || child.gameObject.m_ActiveSelf)) c = child.gameObject.Search(type, includeInactive);
            return c;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            // As Unity does, the object asked is searched whatever its own state; below it, the children active themselves.
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            list.AddRange(m_Components.OfType<T>());
            foreach (Transform child in m_Transform.m_Children)
                if (includeInactive || child.gameObject.m_ActiveSelf) child.gameObject.Collect(list, includeInactive);
        }

        // Nothing above holding one, a blank scene root holds it (as "UI Root" holds its panel).
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                foreach (Component c in t.gameObject.m_Components) if (c is T found) return found;
            return (T)(object)m_Transform.root.gameObject.Blank(typeof(T));
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.ActiveChain) list.AddRange(t.gameObject.m_Components.OfType<T>());
            return list.ToArray();
        }

        // The active object at that path, else a blank one made there (a name without '/' is looked for in the whole scene first;
        // a path without a leading '/' may start below the roots, as in Unity).
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            GameObject go = EngineLoop.s_Roots.FirstOrDefault(r => r.m_Name == parts[0] && r.activeInHierarchy);
            if (parts.Length == 1) return go ?? EngineLoop.AllSceneObjects().FirstOrDefault(o => o.m_Name == name && o.activeInHierarchy) ?? MakeBlank(name, null);
            if (go == null && name[0] != '/')
                go = EngineLoop.AllSceneObjects().FirstOrDefault(o => o.m_Name == parts[0] && o.activeInHierarchy && parts.Skip(1).Aggregate(o, ActiveChild) != null);
            go ??= MakeBlank(parts[0], null);
            for (int i = 1; i < parts.Length; i++)
                go = ActiveChild(go, parts[i]) ?? MakeBlank(parts[i], go.m_Transform);
            return go;
        }

        // The active child of go with that name (none when go is null).
        static GameObject ActiveChild(GameObject go, string name) => go?.m_Transform.m_Children.FirstOrDefault(c => c.gameObject.m_Name == name && c.gameObject.m_ActiveSelf)?.gameObject;

        // The active object with that tag, else a blank root object named after the tag that carries it.
        public static GameObject FindGameObjectWithTag(string tag)
            => EngineLoop.AllSceneObjects().FirstOrDefault(o => o.m_Tag == tag && o.activeInHierarchy) ?? new GameObject(tag, true) { m_Blank = true, m_Tag = tag };

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (Component c in m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) received |= EngineLoop.CallMessage(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}

// Stand-in for the Unity engine: Object, the base of every engine object (ids, Unity's null semantics, Destroy, Instantiate, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        int m_Id = ++s_NextId;
        internal string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.name : m_Name;
            set { if (this is Component c) c.gameObject.name = value; else m_Name = value; }
        }

        public int GetInstanceID() => m_Id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Dead(Object o) => (object)o == null || o.m_Destroyed;
        public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && Dead(this);
        public override int GetHashCode() => m_Id;

        public static void Destroy(Object obj) { if (!Dead(obj)) EngineLoop.ScheduleDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if (!Dead(obj)) EngineLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object's call marks its whole root here, while Unity only handles root
            // objects and warns for any other.
            if (go != null) go.transform.root.gameObject.m_DontDestroy = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineLoop.AllSceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_Components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }

        // Makes an engine object of the given type, through its parameterless constructor if it has one.
        internal static Object Create(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
                return (Object)Activator.CreateInstance(type, true);
            var o = (Object)RuntimeHelpers.GetUninitializedObject(type);
            o.m_Id = ++s_NextId; o.m_Name = "";
            return o;
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original);

        static T Clone<T>(T original) where T : Object
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // This is a shallow copy, so arrays, lists and other references stay shared with
                // the original, whereas Unity's copy of an asset or ScriptableObject duplicates
                // its serialized data.
                var o = (Object)original.MemberwiseClone();
                o.m_Id = ++s_NextId; o.m_Name = original.m_Name + "(Clone)";
                return (T)o;
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            copy.m_Name = srcGo.m_Name + "(Clone)";
            copy.m_SceneRoot = true;
            EngineLoop.s_Roots.Add(copy);
            if (copy.activeInHierarchy) EngineLoop.Activate(copy, true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_Name, false);
            go.m_ActiveSelf = src.m_ActiveSelf; go.m_Tag = src.m_Tag; go.layer = src.layer; go.m_Blank = src.m_Blank; go.m_Viewed = src.m_Viewed; go.m_Built = src.m_Built;
            Transform s = src.transform, t = go.transform;
            t.m_LocalPosition = s.m_LocalPosition; t.m_LocalRotation = s.m_LocalRotation; t.m_LocalScale = s.m_LocalScale;
            map[src] = go; map[s] = t;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                var nc = (Component)Create(c.GetType());
                nc.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in s.m_Children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = t; t.m_Children.Add(cc.transform);
            }
            return go;
        }

        // Copies the serialized state of a component: all fields of engine and library stand-ins, the public or
        // public ones of game scripts; references into the copied tree point at the copies.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                bool stub = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // For game scripts only public fields not marked NonSerialized are copied.
                    // Unity also copies private fields marked SerializeField, which keep their
                    // new-object values here.
                    if (!stub && (!f.IsPublic || f.IsDefined(typeof(NonSerializedAttribute)))) continue;
                    if (CopyValue(f.GetValue(from), stub, map, out object v)) f.SetValue(to, v);
                }
            }
        }

        static bool CopyValue(object value, bool stub, Dictionary<Object, Object> map, out object result)
        {
            result = value;
            if (value == null) return true;
            if (value is Object o) { if (map.TryGetValue(o, out Object m)) result = m; return true; }
            Type t = value.GetType();
            if (t.IsValueType || value is string) return true;
            if (value is Delegate) return false;
            if (value is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) if (CopyValue(a.GetValue(i), stub, map, out object e)) copy.SetValue(e, i);
                result = copy; return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)value) list.Add(CopyValue(e, stub, map, out object r) ? r : null);
                result = list; return true;
            }
            if (value is IEnumerable) return false;
            // An object of a Serializable class is kept as the same reference in the copy, where
            // Unity gives the clone its own copy of it.
            return stub || t.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}

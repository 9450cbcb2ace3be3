// Stand-in for the Unity engine: Resources; a prefab is a blank GameObject outside the scene, any other asset a blank instance, one per path.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        // Untyped loads are cast by their callers: sounds (and the mixer) under "audio/", prefabs elsewhere.
        public static Object Load(string path) => Load(path, !path.StartsWith("audio/") ? typeof(GameObject) : path.EndsWith("Mixer") ? typeof(AudioMixer) : typeof(AudioClip));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        // The sub-assets of a sheet are not known: none.
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];

        static Object Load(string path, Type type)
        {
            if (s_Cache.TryGetValue((path, type), out Object o) && o) return o;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject)) o = new GameObject(name, false) { m_Blank = true };
            else { o = Object.Create(type); o.m_Name = name; }
            return s_Cache[(path, type)] = o;
        }
    }
}

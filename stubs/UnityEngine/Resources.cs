// Stand-in for the Unity engine: Resources; a prefab is a blank GameObject outside the scene, any other asset a blank instance, one per path.
// A prefab whose view ships with the game (Resources/<path>.txt next to the program: the names of its objects, one a line,
// indented by two spaces a level, each followed by ": " and the components it holds where it holds some; a line ": ..."
// names the prefab's own; a line's " = TEXT" at its end is its label's text) holds those objects, blank but for those components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            if (type == typeof(GameObject)) o = Prefab(path, name);
            else { o = Object.Create(type); o.m_Name = name; }
            return s_Cache[(path, type)] = o;
        }

        static GameObject Prefab(string path, string name)
        {
            var prefab = new GameObject(name, false) { m_Blank = true };
            string view = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (!File.Exists(view)) return prefab;
            prefab.m_Viewed = true;
            var parents = new List<Transform> { prefab.transform };
            foreach (string line in File.ReadAllLines(view))
            {
                string child = line.TrimStart(' ');
                if (child.Length == 0) continue;
                int text = child.IndexOf(" = ");
                string[] parts = (text < 0 ? child : child.Substring(0, text)).Split(':');
                int depth = Math.Min((line.Length - child.Length) / 2 + 1, parents.Count);
                parents.RemoveRange(depth, parents.Count - depth);
                GameObject go = parts[0].Trim().Length == 0 ? prefab : GameObject.MakeBlank(parts[0].Trim(), parents[depth - 1]);
                go.m_Viewed = true;
                if (go != prefab) parents.Add(go.transform);
                if (parts.Length > 1)
                    foreach (string component in parts[1].Split(','))
                        go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetTypes().FirstOrDefault(t => t.Name == component.Trim() && typeof(Component).IsAssignableFrom(t))).First(t => t != null));
                if (text >= 0) go.GetComponent<UILabel>().text = child.Substring(text + 3);
            }
            return prefab;
        }
    }
}

// Stand-in for the Unity engine: UnityEngine.Audio mixers. A mixer holds the groups, snapshots and exposed values that the code asks of it.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, AudioMixerGroup> m_Groups = new Dictionary<string, AudioMixerGroup>();
        readonly Dictionary<string, AudioMixerSnapshot> m_Snapshots = new Dictionary<string, AudioMixerSnapshot>();
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        AudioMixer() { }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            // In this stub an unknown path makes a new group, while Unity returns only the groups
            // the mixer has, possibly none.
            if (!m_Groups.TryGetValue(subPath, out AudioMixerGroup g)) m_Groups[subPath] = g = new AudioMixerGroup { name = subPath };
            return new[] { g };
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!m_Snapshots.TryGetValue(name, out AudioMixerSnapshot s)) m_Snapshots[name] = s = new AudioMixerSnapshot { name = name };
            return s;
        }

        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot() { }
        public void TransitionTo(float timeToReach) { }
    }
}

// Stand-in for the Unity engine: AudioClip and AudioSource keep what is set and their play state on Time; no sound is made.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        AudioClip() { }
        public float length { get; internal set; }
        public bool UnloadAudioData() => true;
    }

    public class AudioSource : Behaviour
    {
        float m_StartTime;
        bool m_Started;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Playing from Play until Stop, or until the clip has run through once at this pitch.
        public bool isPlaying => m_Started && clip != null && (pitch == 0f || Time.time < m_StartTime + clip.length / Mathf.Abs(pitch));

        public void Play() { m_Started = true; m_StartTime = Time.time; }
        public void Stop() => m_Started = false;
    }
}

// Stand-in for the Unity engine: ParticleSystem keeps its settings and its play state on Time; nothing is drawn.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_Playing;
        float m_StartTime, m_ParticlesUntil;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public float startLifetime { get; set; } = 5f;

        public bool isPlaying => m_Playing && (loop || Time.time < m_StartTime + duration);

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren)) { p.m_Playing = true; p.m_StartTime = Time.time; }
        }

        public void Stop(bool withChildren = true)
        {
            // Stop also clears living particles here, so IsAlive turns false at once; Unity's
            // default Stop only ends emission and lets them die.
            foreach (ParticleSystem p in Systems(withChildren)) { p.m_Playing = false; p.m_ParticlesUntil = 0f; }
        }

        public void Emit(int count)
        {
            if (count > 0) m_ParticlesUntil = Mathf.Max(m_ParticlesUntil, Time.time + startLifetime);
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren)) if (p.isPlaying || Time.time < p.m_ParticlesUntil) return true;
            return false;
        }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}

// Stand-in for the Unity engine: MonoBehaviour, the base of scripts, with coroutines.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + m_GameObject.name + "' is inactive!");
                return null;
            }
            return Coroutine.Run(this, routine);
        }

        public void StopCoroutine(IEnumerator routine) => Stop(c => c.m_Routine == routine);
        public void StopCoroutine(Coroutine routine) => Stop(c => c == routine);
        public void StopAllCoroutines() => Stop(c => true);

        void Stop(System.Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray()) if (c.m_Owner == this && !c.m_Done && which(c)) c.Stop();
        }
    }
}

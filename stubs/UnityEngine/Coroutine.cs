// Stand-in for the Unity engine: coroutines and what they can wait for (a frame, WaitForSeconds, another coroutine, a WWW).
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        object m_Wait;
        Coroutine m_Nested;
        int m_Frame;
        float m_Until;

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine };
            EngineLoop.s_Coroutines.Add(c);
            c.Step();
            return c;
        }

        internal bool Ready()
        {
            if (m_Owner.m_Destroyed || !m_Owner.m_GameObject.activeInHierarchy) { Stop(); return false; }
            return m_Wait switch
            {
                Coroutine c => c.m_Done,
                WaitForSeconds _ => Time.time >= m_Until && Time.frameCount > m_Frame,
                WWW w => w.isDone,
                _ => Time.frameCount > m_Frame,
            };
        }

        // Runs the routine to its next yield; a nested routine runs as its own coroutine that this one waits for.
        internal void Step()
        {
            while (!m_Done)
            {
                object current;
                try
                {
                    if (!m_Routine.MoveNext()) { Finish(); return; }
                    current = m_Routine.Current;
                }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                m_Frame = Time.frameCount;
                m_Nested = null;
                if (current is IEnumerator nested) current = m_Nested = Run(m_Owner, nested);
                if (current is Coroutine c && c.m_Done) continue;
                if (current is WaitForSeconds w) m_Until = Time.time + w.m_Seconds;
                m_Wait = current;
                return;
            }
        }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Nested?.Stop();
        }

        void Finish()
        {
            m_Done = true;
            foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray())
                if (!c.m_Done && c.m_Wait == this && !c.m_Owner.m_Destroyed && c.m_Owner.m_GameObject.activeInHierarchy) c.Step();
        }
    }
}

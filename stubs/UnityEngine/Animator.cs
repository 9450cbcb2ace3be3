// Stand-in for the Unity engine: Animator keeps its parameters and the state last played; nothing animates.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();

        internal string currentState { get; private set; }
        internal bool isInPlayback { get; private set; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => currentState = stateName;
        public void StartPlayback() => isInPlayback = true;

        public void SetBool(string name, bool value) => m_Params[name] = value;
        public void SetTrigger(string name) => m_Params[name] = true;
    }
}

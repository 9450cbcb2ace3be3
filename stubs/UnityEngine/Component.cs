// Stand-in for the Unity engine: Component (attached to a GameObject) and Behaviour (a component that can be enabled).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_StartCalled, m_OnEnabled;

        /// <summary>
        /// After this component is destroyed, this still gives the old object here, where Unity
        /// throws a MissingReferenceException.
        /// </summary>
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                m_Enabled = value;
                if (!m_Awoken || !m_GameObject.activeInHierarchy) return;
                if (value) EngineLoop.Enable(this); else EngineLoop.Disable(this);
            }
        }
    }
}

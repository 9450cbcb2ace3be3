// Stand-in for the Unity engine: UnityEngine.AI. The whole world is walkable: an agent moves its transform straight toward its destination.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float angularSpeed { get; set; } = 120f;
        public float radius { get; set; } = 0.5f;
        public int avoidancePriority { get; set; } = 50;
        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }
        // Paths are found at once, so none is ever pending.
        public bool pathPending => false;
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, m_Destination) : 0f;

        public bool SetDestination(Vector3 target) { m_Destination = target; hasPath = true; return true; }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; hasPath = false; return true; }
        public void Stop() => isStopped = true;
        public void Resume() => isStopped = false;

        void Update()
        {
            if (!hasPath || isStopped) return;
            Transform t = transform;
            Vector3 from = t.position, to = Vector3.MoveTowards(from, m_Destination, speed * Time.deltaTime);
            Vector3 step = to - from;
            t.position = to;
            Vector3 flat = new Vector3(step.x, 0f, step.z);
            if (flat.sqrMagnitude > 1e-8f) t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(flat), angularSpeed * Time.deltaTime);
            if (to == m_Destination) hasPath = false;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        // Every point is on the mesh, so the nearest point is the source itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }
}

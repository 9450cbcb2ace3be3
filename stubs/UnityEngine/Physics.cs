// Stand-in for the Unity engine: colliders as world-space boxes, and Physics.Raycast against the enabled colliders of active objects
// (a ray through a touch hits the touched object first).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        public Collider() { s_All.Add(this); }

        public bool enabled { get; set; } = true;
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;

        // The axis-aligned box around the collider's shape, moved, rotated and scaled by its transform.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 s = Vector3.Scale(LocalSize, t.lossyScale) * 0.5f;
                Quaternion r = t.rotation;
                Vector3 ax = r * new Vector3(s.x, 0, 0), ay = r * new Vector3(0, s.y, 0), az = r * new Vector3(0, 0, s.z);
                Vector3 e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(t.TransformPoint(LocalCenter), e * 2f);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalSize => Vector3.one * (radius * 2f);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        // The nearest hit along the ray; colliders that hold the ray's origin are not hit, as in Unity.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            // The scene's shapes are not written: a ray through a touch hits the touched object's collider first.
            Collider t = ray.m_Touched != null ? ray.m_Touched.m_Components.OfType<Collider>().FirstOrDefault() : null;
            if (t != null && t.enabled && t.gameObject.activeInHierarchy && (layerMask & (1 << t.gameObject.layer)) != 0)
            {
                hitInfo = new RaycastHit { point = t.bounds.center, distance = Vector3.Distance(ray.origin, t.bounds.center), collider = t };
                return true;
            }
            bool found = false;
            Collider.s_All.RemoveAll(c => c == null);
            foreach (Collider c in Collider.s_All.ToArray())
            {
                if (!c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance || (found && d >= hitInfo.distance)) continue;
                hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c };
                found = true;
            }
            return found;
        }
    }
}

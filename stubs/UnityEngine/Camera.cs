// Stand-in for the Unity engine: Camera, a perspective projection from its transform (nothing renders).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect => Screen.height == 0 ? 1f : Screen.width / (float)Screen.height;

        // The camera on the object tagged MainCamera; that object (and its camera) is made on first ask when the scene has none.
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                Camera c = go.GetComponent<Camera>();
                return c != null ? c : go.AddComponent<Camera>();
            }
        }

        // A ray through the point of the last touch passes through the object touched there.
        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / Mathf.Max(1, Screen.width), position.y / Mathf.Max(1, Screen.height), 0f)) with { m_Touched = Input.TouchedAt(position) };

        public Ray ViewportPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 dir = transform.rotation * new Vector3((position.x * 2f - 1f) * tan * aspect, (position.y * 2f - 1f) * tan, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }
}

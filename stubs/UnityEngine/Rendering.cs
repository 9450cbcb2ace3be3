// Stand-in for the Unity engine: renderers, materials, shaders, textures, meshes and sprites. They keep what is set; nothing draws.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        Shader() { }
        public static Shader Find(string name)
        {
            // Any name gives a shader here, made on first ask and then shared; Unity returns null
            // for a shader it cannot find.
            if (!s_Shaders.TryGetValue(name, out Shader s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        Sprite() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; shader = source.shader; renderQueue = source.renderQueue; m_Values = new Dictionary<string, object>(source.m_Values); }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => m_Values.TryGetValue("_MainTex", out object v) ? v as Texture : null; set => m_Values["_MainTex"] = value; }
        public int renderQueue { get; set; } = 2000;

        /// <summary>
        /// _Color and _MainTex count as present on every material here, whatever its shader; in
        /// Unity the shader decides.
        /// </summary>
        public bool HasProperty(string name) => name == "_Color" || name == "_MainTex" || m_Values.ContainsKey(name);
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public Color GetColor(string name) => m_Values.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
    }

    public class Renderer : Component
    {
        Material m_Shared;
        bool m_Instanced;
        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get => m_Shared; set { m_Shared = value; m_Instanced = false; } }
        // Unity gives each renderer its own copy of the shared material on first ask; a blank renderer gets a blank one.
        public Material material
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Shared = m_Shared != null ? new Material(m_Shared) { name = m_Shared.name + " (Instance)" } : new Material();
                    m_Instanced = true;
                }
                return m_Shared;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    }

    public class TrailRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];

        // The combined mesh holds every instance's vertices moved into world space (one sub-mesh).
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            // mergeSubMeshes is ignored here; Unity given false keeps a sub-mesh per instance.
            var verts = new List<Vector3>(); var tris = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                int b = verts.Count;
                foreach (Vector3 v in ci.mesh.vertices) verts.Add(ci.transform.MultiplyPoint3x4(v));
                foreach (int t in ci.mesh.triangles) tris.Add(b + t);
            }
            vertices = verts.ToArray(); triangles = tris.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh mesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

// Stand-in for the Unity engine: drawing is not rebuilt; renderers, materials, textures, meshes, particles,
// text meshes and lights keep the values they are given. The camera projects for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }

    public class Shader : Object
    {
        /// <summary>Every shader name is found; the shader only carries its name.</summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return properties.TryGetValue(name, out object v) && v is Color c ? c : Color.white; }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return properties.TryGetValue(name, out object v) && v is float f ? f : 0; }
        public void SetInt(string name, int value) { properties[name] = value; }
        public int GetInt(string name) { return properties.TryGetValue(name, out object v) && v is int i ? i : 0; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }

        internal override Object CloneAsset() { return new Material(this); }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_SharedMaterial;
        Material instance;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; instance = null; }
        }

        /// <summary>The renderer's own copy of its shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (instance == null || instance != m_SharedMaterial)
                {
                    instance = m_SharedMaterial == null ? new Material(Shader.Find("Standard")) : new Material(m_SharedMaterial);
                    m_SharedMaterial = instance;
                }
                return instance;
            }
            set { m_SharedMaterial = value; instance = value; }
        }

        /// <summary>
        /// This stub uses the transform's position as the centre and its lossy scale as the size,
        /// unlike Unity, which fits the bounds to the rendered mesh in world space.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public int[] triangles { get { return subMeshes.SelectMany(s => s).ToArray(); } set { subMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; } }
        public int subMeshCount { get { return subMeshes.Count; } }
        public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }
        public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = (int[])triangles.Clone(); }

        internal override Object CloneAsset()
        {
            Mesh copy = new Mesh { m_Vertices = m_Vertices, m_Normals = m_Normals, m_Uv = m_Uv };
            copy.subMeshes = subMeshes.Select(s => (int[])s.Clone()).ToList();
            return copy;
        }
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
        /// <summary>
        /// The format and mip-chain arguments are ignored in this stub.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Takes the size from a PNG header; other data is refused.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the PNG signature is checked and the width and height are read from the header.
            // No pixels are decoded, and JPG data is refused, unlike Unity, which decodes both PNG
            // and JPG.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P') return false;
            m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        public bool Resize(int width, int height) { m_Width = width; m_Height = height; return true; }
        /// <summary>As in the engine, a rectangle that does not fit into this texture is refused with an error.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = false)
        {
            // Only the bounds are checked, and no pixels are copied in this stub.
            if (destX + source.width > m_Width || destY + source.height > m_Height) Debug.LogError("Trying to read pixels out of bounds");
        }
        /// <summary>
        /// Empty in this stub, unlike Unity, which uploads the pixel data to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; } = RenderTextureFormat.Default;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            // This stub always makes a new texture and ReleaseTemporary does nothing, unlike
            // Unity, which reuses pooled textures.
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp) { }

        public void Release() { }
    }

    public static class Graphics
    {
        /// <summary>
        /// All Blit overloads are empty in this stub, so nothing is drawn into dest, unlike Unity,
        /// which renders source into it.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The pivot and pixelsPerUnit arguments are ignored in this stub.
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1;
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public float remainingLifetime;
            public float startLifetime;
            public Color startColor;
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>A handle on the system's velocity settings; assignments write through.</summary>
        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve x { get { return system.velocity[0]; } set { system.velocity[0] = value; } }
            public MinMaxCurve y { get { return system.velocity[1]; } set { system.velocity[1] = value; } }
            public MinMaxCurve z { get { return system.velocity[2]; } set { system.velocity[2] = value; } }
        }

        readonly MinMaxCurve[] velocity = new MinMaxCurve[3];
        Particle[] particles = new Particle[0];

        public Color startColor = Color.white;
        public int particleCount { get { return particles.Length; } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        /// <summary>Particles are not simulated; the system keeps the particles it is given.</summary>
        public void Play() { }

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles = buffer.Take(size).ToArray();
        }
    }

    /// <summary>Projects between the world and the screen from its transform, field of view and the screen size.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public bool orthographic;
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public DepthTextureMode depthTextureMode;

        /// <summary>The first enabled camera of an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.LiveObjects())
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera c = go.GetComponent<Camera>();
                        if (c != null && c.enabled) return c;
                    }
                return null;
            }
        }

        /// <summary>
        /// Aspect is derived from the fixed screen size and is read-only in this stub, unlike
        /// Unity, which uses the camera's viewport and lets it be set.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = 2 * pos.x / Screen.width - 1, ny = 2 * pos.y / Screen.height - 1;
            Transform t = transform;
            if (orthographic)
            {
                Vector3 origin = t.position + t.right * (nx * orthographicSize * aspect) + t.up * (ny * orthographicSize) + t.forward * nearClipPlane;
                return new Ray(origin, t.forward);
            }
            float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            Vector3 local = new Vector3(nx * tan * aspect, ny * tan, 1);
            return new Ray(t.position + t.rotation * (local * nearClipPlane), t.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float sx, sy;
            if (orthographic)
            {
                sx = local.x / (orthographicSize * aspect);
                sy = local.y / orthographicSize;
            }
            else
            {
                float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
                float z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
                sx = local.x / (z * tan * aspect);
                sy = local.y / (z * tan);
            }
            return new Vector3((sx + 1) / 2 * Screen.width, (sy + 1) / 2 * Screen.height, local.z);
        }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
    }
}

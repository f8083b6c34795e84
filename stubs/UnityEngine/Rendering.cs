// Stand-in for the Unity engine (UnityEngine): materials, shaders, meshes, renderers and their settings; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        // The same name always gives the same id.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        public static void SetGlobalFloat(int nameID, float value) => globals[nameID] = value;
        public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>
        /// HasProperty is true only for a name that has been given a value on this material. Unity
        /// asks the shader instead, so a property the shader declares counts even if it was never
        /// set, and setting a property the shader doesn't declare doesn't make it count.
        /// </summary>
        public bool HasProperty(string name) => properties.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => properties.ContainsKey(nameID);

        public void SetFloat(string name, float value) => properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => properties.TryGetValue(nameID, out var v) && v is float f ? f : 0f;

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => properties.TryGetValue(nameID, out var v) && v is Color c ? c : Color.white;

        public void SetVector(string name, Vector4 value) => properties[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => properties[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => properties.TryGetValue(nameID, out var v) && v is Vector4 c ? c : Vector4.zero;

        public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => properties.TryGetValue(nameID, out var v) ? v as Texture : null;

        public void SetTextureOffset(string name, Vector2 value) => properties[Shader.PropertyToID(name + "_ST_Offset")] = value;

    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public bool isEmpty => values.Count == 0;

        public void Clear() => values.Clear();

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => values.TryGetValue(nameID, out var v) && v is float f ? f : 0f;

        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out var v) && v is Color c ? c : Color.clear;

        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out var v) && v is Vector4 c ? c : Vector4.zero;

        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Vector3[] normals { get; set; } = new Vector3[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        // No lighting is computed, so every normal faces the camera (-z).
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i < n.Length; i++) n[i] = Vector3.back;
            normals = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// In this stub, mesh reads and writes sharedMesh directly. In Unity, the first read of
        /// mesh gives this filter its own copy of the shared mesh, so edits to it don't reach other
        /// users of that mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private bool instanced;
        private readonly Dictionary<int, object> block = new Dictionary<int, object>();

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])value.Clone();
        }

        // As in the engine, reading material gives this renderer its own copies of the shared materials.
        public Material material
        {
            get => materials.Length > 0 ? m_Materials[0] : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = (Material[])value.Clone(); instanced = true; }
        }

        // World-space box of the mesh shown, or a point at the object's position.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh m = filter != null ? filter.sharedMesh : null;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = m.bounds;
                Bounds b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                    b.Encapsulate(transform.TransformPoint(c));
                }
                return b;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.Clear();
            if (properties != null) foreach (var p in properties.values) block[p.Key] = p.Value;
        }

    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public Gradient colorGradient { get; set; } = new Gradient();
        public float widthMultiplier { get; set; } = 1f;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public static class RenderSettings
    {
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        private static int level;

        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;

        /// <summary>
        /// This only records the index. applyExpensiveChanges is ignored, and vSyncCount,
        /// antiAliasing and shadowResolution keep their values, whereas Unity switches every
        /// quality setting to those of the chosen level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
    }

    // Nothing is drawn, so a blit only copies the pixels the source holds.
    public static class Graphics
    {
        /// <summary>
        /// The material is ignored here, and a source whose pixel count differs from the
        /// destination's leaves the destination unchanged. Unity runs the material's shader and
        /// scales the source to fit the destination.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (dest == null) return;
            Color[] from = (source as RenderTexture)?.pixels ?? (source as Texture2D)?.GetPixels();
            if (from != null && from.Length == dest.pixels.Length) Array.Copy(from, dest.pixels, from.Length);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Each draw call has an empty body in this stub. In Unity these calls draw in the Scene
        /// view when they are made from gizmo callbacks.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class SortingLayer
    {
        // Only the default layer (id 0, value 0) exists.
        public static int GetLayerValueFromID(int id) => 0;
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// This does nothing in the stub. Unity merges the static meshes under the given root into
        /// static batches.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }
}

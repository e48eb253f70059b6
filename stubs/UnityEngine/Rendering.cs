// Stand-in for UnityEngine's rendering pieces, kept as data only: nothing is drawn here (the engine cannot be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    public enum RenderQueue
    {
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        GeometryLast = 2500,
        Transparent = 3000,
        Overlay = 4000
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10
    }

    public class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        // The project's graphics settings pick URP.
        private static RenderPipelineAsset pipeline;

        public static RenderPipelineAsset defaultRenderPipeline
        {
            get { return pipeline ??= new Universal.UniversalRenderPipelineAsset { name = "URP-HighFidelity" }; }
            set { pipeline = value; }
        }

        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () => pipeline = null;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        private float scale = 1f;
        private int cascades = 4;

        public float renderScale
        {
            get { return scale; }
            set { scale = Mathf.Clamp(value, 0.1f, 2f); }
        }

        public float shadowDistance { get; set; } = 50f;

        public int shadowCascadeCount
        {
            get { return cascades; }
            set { cascades = Mathf.Clamp(value, 1, 4); }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class QualitySettings
    {
        public static float lodBias { get; set; } = 1f;
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () => lodBias = 1f;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        // The built-in shaders the game asks for, with those of their properties that the game asks after.
        private static readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>
        {
            { "Universal Render Pipeline/Lit", new[] { "_BaseColor", "_EmissionColor", "_Surface", "_Color" } },
            { "Universal Render Pipeline/Unlit", new[] { "_BaseColor", "_Surface", "_Color" } },
            { "Sprites/Default", new[] { "_Color" } },
            { "TextMeshPro/Distance Field", new string[0] },
        };

        internal readonly HashSet<int> properties = new HashSet<int>();

        private Shader(string name, string[] propertyNames)
        {
            this.name = name;
            foreach (string p in propertyNames) properties.Add(PropertyToID(p));
        }

        /// <summary>
        /// Only names in the table above resolve and any other gives null, whereas Unity finds any
        /// shader included in the build.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null || !table.TryGetValue(name, out string[] props)) return null;
            if (!shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader(name, props);
                shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private int queue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "Material";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            queue = source.queue;
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            // A queue left at -1 reads as Geometry (2000) here, whereas Unity then reports the
            // queue of the material's shader.
            get { return queue >= 0 ? queue : (int)RenderQueue.Geometry; }
            set { queue = value; }
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public bool HasProperty(int nameID) => shader != null && shader.properties.Contains(nameID);

        /// <summary>
        /// The value is dropped, as it is by each Set overload below, unlike Unity, which stores it
        /// on the material.
        /// </summary>
        public void SetFloat(string name, float value)
        {
        }

        public void SetFloat(int nameID, float value)
        {
        }

        public void SetColor(string name, Color value)
        {
        }

        public void SetColor(int nameID, Color value)
        {
        }

        /// <summary>
        /// Keywords are not recorded here, unlike Unity, which keeps the enabled set on the
        /// material.
        /// </summary>
        public void EnableKeyword(string keyword)
        {
        }

        public void DisableKeyword(string keyword)
        {
        }

        internal override Object CloneAsset() => new Material(this);
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // Only the pixel count is kept: width, height, format and mipChain are not stored,
            // unlike Unity, which exposes them on the texture.
            pixels = new Color32[width * height];
        }


        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must match the texture size");
            Array.Copy(colors, pixels, colors.Length);
        }

        public void Apply()
        {
        }
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, new Vector4(0f, 0f, 0f, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border)
        {
            // Only a name is kept: texture, rect, pivot, pixelsPerUnit, extrude, meshType and
            // border are ignored, unlike Unity, whose sprite holds them.
            return new Sprite { name = texture != null ? texture.name : "Sprite" };
        }
    }

    public class Font : Object
    {
        public Font(string name)
        {
            this.name = name;
        }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        public Bounds bounds { get; set; }

        public void SetVertices(Vector3[] inVertices) => vertexArray = (Vector3[])inVertices.Clone();

        /// <summary>
        /// UVs, triangles and normals are discarded here and only vertices are kept, unlike Unity,
        /// which stores all of them on the mesh.
        /// </summary>
        public void SetUVs(int channel, Vector2[] uvs)
        {
        }

        public void SetTriangles(int[] inTriangles, int submesh)
        {
        }

        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (Vector3 v in vertexArray) b.Encapsulate(v);
            bounds = b;
        }

        internal override Object CloneAsset()
        {
            var copy = (Mesh)base.CloneAsset();
            copy.vertexArray = (Vector3[])vertexArray.Clone();
            return copy;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] materials = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materials.Clone(); }
            set { materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // World bounds of the mesh (or of the renderer's own extent for lines and sprites).
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                Transform t = transform;
                Vector3 min = local.min, max = local.max;
                var world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y,
                        (i & 4) == 0 ? min.z : max.z);
                    world.Encapsulate(t.TransformPoint(corner));
                }
                return world;
            }
        }

        internal virtual Bounds LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public struct GradientColorKey
    {
        public Color color;

        /// <summary>
        /// The time argument is dropped, unlike Unity's key, which keeps it in a time field.
        /// </summary>
        public GradientColorKey(Color col, float time)
        {
            color = col;
        }
    }

    public struct GradientAlphaKey
    {
        /// <summary>
        /// Neither alpha nor time is kept, unlike Unity's key, which stores both.
        /// </summary>
        public GradientAlphaKey(float alpha, float time)
        {
        }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; } = new GradientColorKey[0];

        /// <summary>
        /// The alpha keys are ignored, unlike Unity, where they set the gradient's transparency.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;

        internal override Bounds LocalBounds()
        {
            if (points.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var b = new Bounds(points[0], Vector3.zero);
            foreach (Vector3 p in points) b.Encapsulate(p);
            if (useWorldSpace) b.center = transform.InverseTransformPoint(b.center);
            return b;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public Gradient colorGradient { get; set; } = new Gradient();
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "Hello World";
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public FontStyle fontStyle { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        private float[] cullDistances = new float[32];

        public float nearClipPlane { get; set; } = 0.3f;
        public bool layerCullSpherical { get; set; }

        // The enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindAll(typeof(Camera), false))
                {
                    var cam = (Camera)o;
                    if (cam.enabled && cam.gameObject.CompareTag("MainCamera")) return cam;
                }
                return null;
            }
        }

        // The property hands out a copy, as the engine's does.
        public float[] layerCullDistances
        {
            get { return (float[])cullDistances.Clone(); }
            set
            {
                if (value == null || value.Length != 32) throw new ArgumentException("Array needs to contain exactly 32 floats for layerCullDistances.");
                cullDistances = (float[])value.Clone();
            }
        }

    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

    }
}

// Stand-in for the Unity engine's rendering types (UnityEngine.Mesh, Material, Texture2D, Sprite, Renderer,
// Camera, Light, UnityEngine.Rendering volumes, HDRP light data), not the real engine: there is no renderer,
// these types only keep the data the plug-in gives them.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A mesh keeps its vertices, normals, uvs and triangles per submesh.</summary>
    public class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private Vector3[] norms = new Vector3[0];
        private readonly Vector2[][] uvs = new Vector2[8][];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Rendering.IndexFormat indexFormat = Rendering.IndexFormat.UInt16;
        public Bounds bounds;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])(uvs[0] ?? new Vector2[0]).Clone(); set => uvs[0] = (Vector2[])value.Clone(); }
        public int vertexCount => verts.Length;

        /// <summary>All submeshes' triangles in one array; setting it leaves one submesh.</summary>
        public int[] triangles
        {
            get => subMeshes.SelectMany(t => t).ToArray();
            set { subMeshes = new List<int[]> { (int[])value.Clone() }; RecalculateBounds(); }
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }

        public void SetVertices(List<Vector3> v) => verts = v.ToArray();
        public void SetNormals(List<Vector3> n) => norms = n.ToArray();
        public void SetUVs(int channel, List<Vector2> u) => uvs[channel] = u.ToArray();
        public void SetTriangles(List<int> t, int submesh) => SetTriangles(t.ToArray(), submesh);

        public void SetTriangles(int[] t, int submesh)
        {
            if (subMeshCount <= submesh) subMeshCount = submesh + 1;
            subMeshes[submesh] = (int[])t.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Each vertex gets the normalized sum of the face normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            norms = new Vector3[verts.Length];
            foreach (var t in subMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    var n = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                    norms[t[i]] += n; norms[t[i + 1]] += n; norms[t[i + 2]] += n;
                }
            for (int i = 0; i < norms.Length; i++) norms[i] = norms[i].normalized;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        private MaterialPropertyBlock block;

        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        /// <summary>The values are copied, as the engine does.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock b) => block = b == null ? null : new MaterialPropertyBlock(b);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        /// <summary>Every name is taken as a shader the engine has; one instance per name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!Loaded.TryGetValue(name, out var s)) Loaded[name] = s = new Shader { name = name, hideFlags = HideFlags.DontUnloadUnusedAsset };
            return s;
        }
    }

    /// <summary>A material keeps its shader, properties and keywords.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> props = new Dictionary<string, object>();
        private readonly List<string> keywords = new List<string>();

        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public string[] shaderKeywords => keywords.ToArray();
        public void EnableKeyword(string k) { if (!keywords.Contains(k)) keywords.Add(k); }

        public void SetTexture(string n, Texture t) => props[n] = t;
        public void SetFloat(string n, float f) => props[n] = f;
        public void SetColor(string n, Color c) => props[n] = c;
    }

    /// <summary>Per-renderer values over the material, kept by name.</summary>
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values;

        public MaterialPropertyBlock()
        {
            values = new Dictionary<string, object>();
        }

        internal MaterialPropertyBlock(MaterialPropertyBlock source)
        {
            values = new Dictionary<string, object>(source.values);
        }

        public void SetColor(string n, Color c) => values[n] = c;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public int anisoLevel = 1;
    }

    /// <summary>Keeps its pixels, row by row from the bottom-left corner.</summary>
    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        /// <summary>Nothing goes to a GPU; the pixels stay in memory either way.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's bottom-left corner, as the engine gives it.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        private Sprite()
        {
        }

        /// <summary>The pivot is given from 0 to 1 over the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Camera : Behaviour
    {
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public LightShadows shadows = LightShadows.None;
    }

    public enum LightType
    {
        Point = 2,
    }

    public enum LightShadows
    {
        None = 0,
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
    }

    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1,
    }

    /// <summary>Holds a profile of overrides; nothing blends them without a renderer.</summary>
    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public float weight = 1f;
        public VolumeProfile sharedProfile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>With overrides, every parameter of the new component is marked overridden.</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            c.SetAllOverridesTo(overrides);
            components.Add(c);
            return c;
        }
    }

    /// <summary>A set of override parameters: its public VolumeParameter fields.</summary>
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        public IReadOnlyList<VolumeParameter> parameters => GetType()
            .GetFields(BindingFlags.Instance | BindingFlags.Public)
            .Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType))
            .Select(f => (VolumeParameter)f.GetValue(this)).ToList();

        public void SetAllOverridesTo(bool state)
        {
            foreach (var p in parameters) p.overrideState = state;
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState;
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public T value { get; set; }

        public VolumeParameter(T value, bool overrideState = false)
        {
            this.value = value;
            this.overrideState = overrideState;
        }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>The HDRP settings of a Light, kept as given.</summary>
    public class HDAdditionalLightData : MonoBehaviour
    {
        public LightUnit lightUnit = LightUnit.Lumen;
        public float intensity;
        public float range = 10f;
        public bool affectsVolumetric = true;
        public float fadeDistance = 10000f;
    }

    /// <summary>The camera exposure override: how it is chosen, and the fixed value in EV100.</summary>
    public class Exposure : VolumeComponent
    {
        public ExposureModeParameter mode = new ExposureModeParameter(ExposureMode.Fixed);
        public FloatParameter fixedExposure = new FloatParameter(0f);
    }

    public enum ExposureMode
    {
        Fixed = 0,
    }

    public class ExposureModeParameter : VolumeParameter<ExposureMode>
    {
        public ExposureModeParameter(ExposureMode value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    /// <summary>The fog override: on or off, and the distance light travels through it, in metres.</summary>
    public class Fog : VolumeComponent
    {
        public BoolParameter enabled = new BoolParameter(false);
        public FloatParameter meanFreePath = new FloatParameter(400f);
    }

    public enum LightUnit
    {
        Lumen = 0,
    }
}

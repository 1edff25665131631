// Stand-in for the Unity engine: renderers, materials, shaders, meshes, textures and sprites.
// Nothing is drawn: each keeps the values the game sets and gives them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private Shader(string p_name)
        {
            name = p_name;
        }

        /// <summary>Every shader name is found: the shader is a name only.</summary>
        public static Shader Find(string name)
        {
            // Unity returns null for a name with no shader, but this stub never does.
            return new Shader(name);
        }
    }

    /// <summary>Keeps every property the game sets by name; a property not set reads as zero.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        internal Renderer _owner;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            renderQueue = source.renderQueue;
            _vectors = new Dictionary<string, Vector4>(source._vectors);
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }

        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public Vector2 mainTextureOffset { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public bool HasProperty(string name)
        {
            // True here only after the game has set a value under that name, whereas Unity answers
            // from the properties the shader declares, set or not.
            return _vectors.ContainsKey(name) || _floats.ContainsKey(name) || _colors.ContainsKey(name);
        }

        public void SetVector(string name, Vector4 value) { _vectors[name] = value; }
        public Vector4 GetVector(string name) { return _vectors.TryGetValue(name, out Vector4 __v) ? __v : new Vector4(0f, 0f, 0f, 0f); }

        public void SetFloat(string name, float value) { _floats[name] = value; }
        public float GetFloat(string name) { return _floats.TryGetValue(name, out float __f) ? __f : 0f; }

        public void SetColor(string name, Color value) { _colors[name] = value; }
        public Color GetColor(string name) { return _colors.TryGetValue(name, out Color __c) ? __c : new Color(0f, 0f, 0f, 0f); }
    }

    public class Texture : Object
    {
    }

    /// <summary>A texture that keeps the pixels the game writes into it.</summary>
    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height)
        {
            _pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            _pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Does nothing here. Unity uploads the set pixels to the graphics card, but this stub only
        /// keeps them in the array.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
    }

    /// <summary>A renderer's material is its own copy of the shared one, made on first use, as the engine does.</summary>
    public class Renderer : Component
    {
        private Material _sharedMaterial;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; }
        }

        public Material material
        {
            get
            {
                if (_sharedMaterial == null || _sharedMaterial._owner != this)
                {
                    _sharedMaterial = _sharedMaterial != null ? new Material(_sharedMaterial) : new Material(Shader.Find("Standard"));
                    _sharedMaterial._owner = this;
                }
                return _sharedMaterial;
            }
            set
            {
                _sharedMaterial = value;
                if (value != null)
                    value._owner = this;
            }
        }

        /// <summary>The world box of a unit mesh at the object's place and scale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 __scale = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(__scale.x), Mathf.Abs(__scale.y), Mathf.Abs(__scale.z)));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {

        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return _positions.Length; }
            set { System.Array.Resize(ref _positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            _positions[index] = position;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
    }

    public class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh mesh
        {
            get
            {
                if (_mesh == null)
                    _mesh = new Mesh();
                return _mesh;
            }
            set { _mesh = value; }
        }
    }
}

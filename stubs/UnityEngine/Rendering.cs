// Stand-in for the Unity engine: renderers, materials, text meshes, particle systems, animator, sprites, textures, canvas (state only, nothing is drawn)
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader, and each call gives a different instance. Unity returns
        /// null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public Shader shader;
        internal Renderer Owner;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        /// <summary>
        /// True only for a property already set through SetFloat, SetColor or the color setter.
        /// Unity answers from the shader's declared properties instead.
        /// </summary>
        public bool HasProperty(string name)
        {
            return floats.ContainsKey(name) || colors.ContainsKey(name);
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Color GetColor(string name)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void Clear()
        {
            floats.Clear();
            textures.Clear();
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            if (other == null)
            {
                return;
            }
            foreach (KeyValuePair<string, float> pair in other.floats)
            {
                floats[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Texture> pair in other.textures)
            {
                textures[pair.Key] = pair.Value;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds localBounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
        private Material shared;
        private MaterialPropertyBlock block = new MaterialPropertyBlock();

        public Material sharedMaterial
        {
            get { return shared; }
            set { shared = value; }
        }

        // This renderer's own copy, made from the shared material on first access (as Unity does).
        public Material material
        {
            get
            {
                if (shared == null || !ReferenceEquals(shared.Owner, this))
                {
                    Material own = shared == null ? new Material((Shader)null) : new Material(shared);
                    own.name = (shared == null ? "Default-Material" : shared.name) + " (Instance)";
                    own.Owner = this;
                    shared = own;
                }
                return shared;
            }
            set { shared = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(block);
        }

        // World-space box of localBounds (a unit quad unless the scene says otherwise) under this transform.
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Quaternion r = transform.rotation;
                Vector3 c = localBounds.center;
                Vector3 e = localBounds.extents;
                Vector3 ax = r * new Vector3(s.x * e.x, 0f, 0f);
                Vector3 ay = r * new Vector3(0f, s.y * e.y, 0f);
                Vector3 az = r * new Vector3(0f, 0f, s.z * e.z);
                Bounds b = new Bounds();
                b.center = transform.position + r * new Vector3(c.x * s.x, c.y * s.y, c.z * s.z);
                b.extents = new Vector3(
                    Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                    Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        private Vector3[] positions = new Vector3[2];

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, Mathf.Max(0, value)); }
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < positions.Length)
            {
                positions[index] = position;
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public int EmittedTotal;

        public void Emit(int count)
        {
            EmittedTotal += count;
        }

        /// <summary>
        /// The empty body does nothing, and EmittedTotal keeps its count. Unity removes every live
        /// particle here.
        /// </summary>
        public void Clear()
        {
        }
    }

    public class Animator : Behaviour
    {
        public string CurrentState;
        public float TransitionDuration;

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            CurrentState = stateName;
            TransitionDuration = normalizedTransitionDuration;
        }
    }

    public class Canvas : Behaviour
    {
    }
}

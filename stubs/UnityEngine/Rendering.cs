// Stand-in for the Unity engine: shaders, materials, renderers, render textures and Graphics.
// Data-only: nothing is drawn; the objects keep what they are given so it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>Every name is known; asking twice gives the same shader.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                s_Shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>FNV-1a hash of the name: the same id for the same name in every run.</summary>
        public static int PropertyToID(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash ^= c;
                    hash *= 16777619;
                }
                return (int)hash;
            }
        }
    }

    public class Material : Object
    {
        private Shader m_Shader;
        private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();

        /// <summary>The renderer this material was instanced for by <see cref="Renderer.material"/>.</summary>
        internal Renderer owner;

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            m_Floats = new Dictionary<int, float>(source.m_Floats);
            m_Colors = new Dictionary<int, Color>(source.m_Colors);
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Floats[nameID] = value; }

        public float GetFloat(string name)
        {
            float value;
            m_Floats.TryGetValue(Shader.PropertyToID(name), out value);
            return value;
        }

        public void SetColor(string name, Color value) { m_Colors[Shader.PropertyToID(name)] = value; }

        public Color GetColor(string name)
        {
            Color value;
            m_Colors.TryGetValue(Shader.PropertyToID(name), out value);
            return value;
        }
    }

    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material m_SharedMaterial;
        private Bounds m_LocalBounds;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; }
        }

        /// <summary>
        /// The renderer's own copy of the shared material, made on first read (named "... (Instance)"),
        /// so changing it leaves other renderers alone.
        /// </summary>
        public Material material
        {
            get
            {
                if (m_SharedMaterial != null && m_SharedMaterial.owner != this)
                {
                    m_SharedMaterial = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)", owner = this };
                }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; }
        }

        /// <summary>No cameras draw here: a renderer counts as visible while it is on and active.</summary>
        public bool isVisible
        {
            get { return m_Enabled && gameObject.activeInHierarchy; }
        }

        /// <summary>Bounds of the drawn shape in the object's own space (set by whoever builds the scene).</summary>
        public Bounds localBounds
        {
            get { return m_LocalBounds; }
            set { m_LocalBounds = value; }
        }

        /// <summary>World-space box around <see cref="localBounds"/> under the object's transform.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 c = m_LocalBounds.center;
                Vector3 e = m_LocalBounds.extents;
                Vector3 min = Vector3.zero, max = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        c.x + ((i & 1) == 0 ? -e.x : e.x),
                        c.y + ((i & 2) == 0 ? -e.y : e.y),
                        c.z + ((i & 4) == 0 ? -e.z : e.z));
                    Vector3 p = transform.TransformPoint(corner);
                    if (i == 0)
                    {
                        min = p;
                        max = p;
                    }
                    else
                    {
                        min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                        max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                    }
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Color m_Color = Color.white;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        private Color m_StartColor = Color.white;
        private Color m_EndColor = Color.white;

        public Color startColor
        {
            get { return m_StartColor; }
            set { m_StartColor = value; }
        }

        public Color endColor
        {
            get { return m_EndColor; }
            set { m_EndColor = value; }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class Graphics
    {
        /// <summary>Nothing is drawn here, so copying the image through the material does nothing.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }
    }
}

// Stand-in for the Unity engine: colours, textures, meshes, materials, renderers, animation and audio.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        static byte B(float v) { return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f); }
        public static implicit operator Color32(Color c) { return new Color32(B(c.r), B(c.g), B(c.b), B(c.a)); }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    }

    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Clamp = 1 }

    public class Texture : Object
    {
        static int lastTextureId;
        int textureId;
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        /// <summary>
        /// Returns a number from a running counter, the first one asked for being 1, and not a
        /// handle from the graphics API as in Unity.
        /// </summary>
        public virtual int GetNativeTextureID()
        {
            if (textureId == 0) textureId = System.Threading.Interlocked.Increment(ref lastTextureId);
            return textureId;
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the given name, while Unity returns null for a shader
        /// name it doesn't know.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            name = source.name;
            textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
            textureScales = new Dictionary<string, Vector2>(source.textureScales);
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        internal readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>(), textureScales = new Dictionary<string, Vector2>();
        public void SetTextureOffset(string name, Vector2 offset) { textureOffsets[name] = offset; }
        public void SetTextureScale(string name, Vector2 scale) { textureScales[name] = scale; }
    }

    public sealed class Mesh : Object
    {
        public Mesh() { name = ""; }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
        /// <summary>
        /// Leaves the mesh as it is, while Unity reorders its vertices and triangles here.
        /// </summary>
        public void Optimize() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        Material shared;
        bool instanced;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get { return shared; } }
        public Material material
        {
            get
            {
                if (!instanced && shared != null) { shared = new Material(shared) { name = shared.name + " (Instance)" }; instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        internal override void AfterClone() { instanced = false; }
    }

    public class MeshRenderer : Renderer { }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) { return state != null && (name == state || name == "Base Layer." + state); }
    }

    public class Animator : Behaviour
    {
        internal string state;
        /// <summary>
        /// The new state shows at once in GetCurrentAnimatorStateInfo, while Unity applies Play
        /// only on the next update.
        /// </summary>
        public void Play(string stateName) { state = stateName; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { state = state }; }
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        public bool isPlaying { get { return playing && enabled && gameObject != null && gameObject.activeInHierarchy; } }
        /// <summary>
        /// Once started, playback never ends, so isPlaying stays true for as long as the source is
        /// enabled and active, while in Unity it turns false when the clip ends.
        /// </summary>
        public void Play() { playing = true; }
    }
}

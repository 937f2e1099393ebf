// Stand-in of Unity's rendering types (renderers, materials, shaders, textures, meshes, lights, Graphics, QualitySettings): they hold their state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// In this stub it is true whenever the renderer is enabled and its GameObject is active,
        /// whereas in Unity it is true only while some camera, the scene view included, actually
        /// renders it.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { var a = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1]; a[0] = value; m_Materials = a; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
        // As Unity: reading material(s) gives this renderer its own copies of the shared materials, once.
        public Material material
        {
            get { if (m_Materials.Length == 0) return null; MakeOwn(0); return m_Materials[0]; }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) MakeOwn(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; }
        }

        void MakeOwn(int i)
        {
            var m = m_Materials[i];
            if (m == null || m.instanceOwner == this) return;
            var copy = new Material(m) { name = m.name + " (Instance)", instanceOwner = this };
            var a = (Material[])m_Materials.Clone();
            a[i] = copy;
            m_Materials = a;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>
        /// Always true in this stub, whereas in Unity it reports whether the shader can run on the
        /// current graphics hardware.
        /// </summary>
        public bool isSupported { get { return true; } }

        /// <summary>
        /// Any non-null name gives a shader here, made and cached on first use, whereas Unity
        /// returns null for a name that matches no shader in the build.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (!found.TryGetValue(name, out s) || s == null)
                found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal Renderer instanceOwner;

        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { this.shader = shader; colors["_Color"] = Color.white; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f); }
        /// <summary>
        /// Empty in this stub, which keeps no keyword state, whereas Unity turns the keyword off on
        /// the material and so changes the shader variant it renders with.
        /// </summary>
        public void DisableKeyword(string keyword) { }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // Pixels are RGBA bytes, row 0 at the bottom as in Unity.
    public class Texture2D : Texture
    {
        readonly int w, h;
        readonly byte[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            w = width; h = height; this.format = format; pixels = new byte[Math.Max(0, w * h * 4)];
        }

        public override int width { get { return w; } set { throw new Exception("Texture2D.width can not be set"); } }
        public override int height { get { return h; } set { throw new Exception("Texture2D.height can not be set"); } }
        public TextureFormat format { get; private set; }
        bool HasAlpha { get { return format != TextureFormat.RGB24 && format != TextureFormat.RGB565; } }

        // Reads a rectangle of RenderTexture.active, or of the screen when none is active; as nothing is drawn, both hold a black frame.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var rt = RenderTexture.active;
            int sw = rt != null ? rt.width : Screen.width, sh = rt != null ? rt.height : Screen.height;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= sw || sy >= sh || dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    int d = (dy * w + dx) * 4;
                    pixels[d] = pixels[d + 1] = pixels[d + 2] = 0;
                    pixels[d + 3] = 255;
                }
        }

        /// <summary>
        /// Empty in this stub, and makeNoLongerReadable is ignored, so the pixels stay readable,
        /// whereas Unity uploads the pixels to the GPU and, when asked, drops the CPU copy so later
        /// pixel reads fail.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        public byte[] EncodeToPNG()
        {
            int channels = HasAlpha ? 4 : 3;
            var raw = new byte[(w * channels + 1) * h];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < channels; c++) raw[o++] = pixels[(y * w + x) * 4 + c];
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, w); BigEndian(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = (byte)(HasAlpha ? 6 : 2);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            var c = new byte[4];
            BigEndian(c, 0, (int)(Crc32.Update(Crc32.Update(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu));
            s.Write(c, 0, 4);
        }

        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public int depth { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
        }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];

        public bool isDynamic { get; private set; }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { if (Fits(value, "uv")) m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { if (Fits(value, "colors")) m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); } }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                value = value ?? new int[0];
                if (value.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
                foreach (var i in value)
                    if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                m_Triangles = (int[])value.Clone();
            }
        }

        bool Fits(Array a, string what)
        {
            if (a == null || a.Length == 0 || a.Length == m_Vertices.Length) return true;
            Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return false;
        }

        public void MarkDynamic() { isDynamic = true; }

        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = new Vector3[0]; m_Uv = new Vector2[0]; m_Colors = new Color[0]; m_Triangles = new int[0];
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] Mesh instance;

        // As Unity: mesh gives this filter its own copy of the shared mesh (or a new empty mesh when there is none).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && m_Mesh == instance) return m_Mesh;
                var m = new Mesh { name = m_Mesh != null ? m_Mesh.name + " Instance" : "" };
                if (m_Mesh != null) { m.vertices = m_Mesh.vertices; m.uv = m_Mesh.uv; m.colors = m_Mesh.colors; m.triangles = m_Mesh.triangles; }
                return m_Mesh = instance = m;
            }
            set { m_Mesh = instance = value; }
        }
    }

    public class Light : Behaviour
    {
        float m_Intensity = 1f;
        public float intensity { get { return m_Intensity; } set { m_Intensity = Math.Max(0f, value); } }
        public float range { get; set; } = 10f;
        public LightRenderMode renderMode { get; set; }
        public LightType type { get; set; } = LightType.Point;
        public int cullingMask { get; set; } = -1;
    }

    public static class Graphics
    {
        // The material's shader is not run (nothing is drawn); as in Unity, dest becomes the active render target.
        public static void Blit(Texture source, RenderTexture dest) { RenderTexture.active = dest; }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { RenderTexture.active = dest; }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Does nothing in this stub, whereas Unity makes index the current quality level and
        /// applies that level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }
}

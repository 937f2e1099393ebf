// Stand-in of Unity's rendering types (renderers, materials, shaders, textures, meshes, lights, Graphics, QualitySettings): they hold their state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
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

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class TrailRenderer : Renderer
    {
        float m_Time = 5f;
        bool m_Emitting = true;
        public float time { get { return m_Time; } set { m_Time = value; } }
        public bool emitting { get { return m_Emitting; } set { m_Emitting = value; } }
        public int positionCount { get; private set; }
        public void Clear() { positionCount = 0; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public bool isSupported { get { return true; } }

        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (!found.TryGetValue(name, out s) || s == null)
                found[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name) { return Animator.StringToHash(name); }
    }

    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly HashSet<string> keywords = new HashSet<string>();
        internal Renderer instanceOwner;

        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { m_Shader = shader; colors["_Color"] = Color.white; renderQueue = 2000; }

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            renderQueue = source.renderQueue;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public int renderQueue { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public string[] shaderKeywords
        {
            get { var a = new string[keywords.Count]; keywords.CopyTo(a); return a; }
            set { keywords.Clear(); if (value != null) keywords.UnionWith(value); }
        }

        public bool HasProperty(string name) { return colors.ContainsKey(name) || floats.ContainsKey(name) || textures.ContainsKey(name); }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f); }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float f; return floats.TryGetValue(name, out f) ? f : 0f; }
        public void SetInt(string name, int value) { floats[name] = value; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }

    // Pixels are RGBA bytes, row 0 at the bottom as in Unity; a texture that was never written is black.
    public class Texture : Object
    {
        internal byte[] pixels;
        public virtual int width { get; set; }
        public virtual int height { get; set; }

        internal byte[] Pixels()
        {
            if (pixels == null || pixels.Length != width * height * 4)
            {
                pixels = new byte[Math.Max(0, width * height * 4)];
                for (int i = 3; i < pixels.Length; i += 4) pixels[i] = 255;
            }
            return pixels;
        }

        // Nearest-neighbour copy of this texture's pixels onto dst, scaled to dst's size.
        internal void CopyTo(Texture dst)
        {
            var s = Pixels();
            var d = dst.Pixels();
            if (width <= 0 || height <= 0) return;
            for (int y = 0; y < dst.height; y++)
                for (int x = 0; x < dst.width; x++)
                    Buffer.BlockCopy(s, ((y * height / dst.height) * width + x * width / dst.width) * 4, d, (y * dst.width + x) * 4, 4);
        }
    }

    public class Texture2D : Texture
    {
        int m_Width, m_Height;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            m_Width = width; m_Height = height; this.format = format; mipmapCount = mipChain ? 1 + (int)Math.Log2(Math.Max(1, Math.Max(width, height))) : 1;
        }

        public override int width { get { return m_Width; } set { throw new Exception("Texture2D.width can not be set"); } }
        public override int height { get { return m_Height; } set { throw new Exception("Texture2D.height can not be set"); } }
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        bool HasAlpha { get { return format != TextureFormat.RGB24 && format != TextureFormat.RGB565; } }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            var p = Pixels();
            int i = (y * m_Width + x) * 4;
            p[i] = ToByte(color.r); p[i + 1] = ToByte(color.g); p[i + 2] = ToByte(color.b); p[i + 3] = HasAlpha ? ToByte(color.a) : (byte)255;
        }

        public Color GetPixel(int x, int y)
        {
            x = Math.Clamp(x, 0, Math.Max(0, m_Width - 1)); y = Math.Clamp(y, 0, Math.Max(0, m_Height - 1));
            var p = Pixels();
            int i = (y * m_Width + x) * 4;
            return new Color(p[i] / 255f, p[i + 1] / 255f, p[i + 2] / 255f, p[i + 3] / 255f);
        }

        // Reads from RenderTexture.active, or from the screen (a blank black frame here) when none is active.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var rt = RenderTexture.active;
            int sw = rt != null ? rt.width : Screen.width, sh = rt != null ? rt.height : Screen.height;
            byte[] src = rt != null ? rt.Pixels() : null;
            var dst = Pixels();
            int x0 = (int)source.x, y0 = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int sx = x0 + x, sy = y0 + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= sw || sy >= sh || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                    int d = (dy * m_Width + dx) * 4;
                    if (src != null) Buffer.BlockCopy(src, (sy * sw + sx) * 4, dst, d, 4);
                    else { dst[d] = dst[d + 1] = dst[d + 2] = 0; dst[d + 3] = 255; }
                    if (!HasAlpha) dst[d + 3] = 255;
                }
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { Pixels(); }

        public byte[] EncodeToPNG()
        {
            var p = Pixels();
            int channels = HasAlpha ? 4 : 3;
            var raw = new byte[(m_Width * channels + 1) * m_Height];
            int o = 0;
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < m_Width; x++)
                    for (int c = 0; c < channels; c++) raw[o++] = p[(y * m_Width + x) * 4 + c];
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, m_Width); BigEndian(ihdr, 4, m_Height);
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
            uint crc = Crc32.Update(Crc32.Update(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var c = new byte[4];
            BigEndian(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static byte ToByte(float f) { return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f); }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

        public int depth { get; set; }
        public bool IsCreated() { return created; }
        public bool Create() { created = true; return true; }
        public void Release() { created = false; pixels = null; }
        bool created;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];

        public bool isDynamic { get; private set; }
        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { if (Fits(value, "normals")) m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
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
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Uv = new Vector2[0]; m_Colors = new Color[0]; m_Triangles = new int[0];
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] Mesh instance;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        // As Unity: mesh gives this filter its own copy of the shared mesh (or a new empty mesh when there is none).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && m_Mesh == instance) return m_Mesh;
                var m = new Mesh { name = m_Mesh != null ? m_Mesh.name + " Instance" : "" };
                if (m_Mesh != null) { m.vertices = m_Mesh.vertices; m.normals = m_Mesh.normals; m.uv = m_Mesh.uv; m.colors = m_Mesh.colors; m.triangles = m_Mesh.triangles; }
                return m_Mesh = instance = m;
            }
            set { m_Mesh = instance = value; }
        }
    }

    public class Light : Behaviour
    {
        LightType m_Type = LightType.Point;
        Color m_Color = Color.white;
        float m_Intensity = 1f;
        float m_Range = 10f;
        LightRenderMode m_RenderMode;
        int m_CullingMask = -1;
        LightShadows m_Shadows;

        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = Math.Max(0f, value); } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public LightRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
    }

    public static class Graphics
    {
        // The material's shader is not run: the source's pixels are copied to dest (scaled); dest becomes the active target, as in Unity.
        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null, -1); }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            if (source != null && dest != null && source != dest) source.CopyTo(dest);
            RenderTexture.active = dest;
        }
        public static void Blit(Texture source, Material mat, int pass = -1) { Blit(source, null, mat, pass); }
    }

    public static class QualitySettings
    {
        static int level = 1;
        public static string[] names { get { return new[] { "Low", "High" }; } }
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = Math.Clamp(index, 0, names.Length - 1); }
    }
}

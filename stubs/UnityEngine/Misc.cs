// Stand-in of Unity's small services: Handheld, TextAsset and AssetBundle (no bundle exists on this device).
using System;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Handheld
    {
        public static void Vibrate() { }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text ?? ""; data = Encoding.UTF8.GetBytes(this.text); }
        public string text { get; private set; }
        public byte[] bytes { get { return (byte[])data.Clone(); } }
        public override string ToString() { return text; }
    }

    // Unity reads its own bundle archive format, which nothing here writes: opening a bundle fails as it does on a missing file,
    // so no AssetBundle object ever exists and none holds an asset.
    public class AssetBundle : Object
    {
        AssetBundle() { }
        public static AssetBundle CreateFromFile(string path) { return LoadFromFile(path); }
        public static AssetBundle LoadFromFile(string path)
        {
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }
        public Object LoadAsset(string name) { return null; }
    }

    internal static class Crc32
    {
        static readonly uint[] table = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        internal static uint Update(uint crc, byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++) crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}

// Stand-in of Unity's small services: Handheld, SystemInfo, TextAsset and AssetBundle (no bundle exists on this device).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Handheld
    {
        internal static int VibrateCount;
        public static void Vibrate() { VibrateCount++; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "0f1e2d3c4b5a69788796a5b4c3d2e1f0"; } }
        public static string deviceModel { get { return "Stand-in Phone"; } }
        public static string deviceName { get { return "Stand-in Phone"; } }
        public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
        public static int systemMemorySize { get { return 3072; } }
        public static bool supportsImageEffects { get { return true; } }
        public static bool supportsRenderTextures { get { return true; } }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text ?? ""; data = Encoding.UTF8.GetBytes(this.text); }
        internal TextAsset(byte[] bytes) { data = bytes; text = Encoding.UTF8.GetString(bytes); }
        public string text { get; private set; }
        public byte[] bytes { get { return (byte[])data.Clone(); } }
        public override string ToString() { return text; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets) { allAssets = assets; }
        public Object asset { get { return allAssets.FirstOrDefault(); } }
        public Object[] allAssets { get; private set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }
        public AssetBundle assetBundle { get; private set; }
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> bundles = new Dictionary<string, string[]>();
        public string[] GetAllAssetBundles() { return bundles.Keys.ToArray(); }
        public string[] GetAllDependencies(string assetBundleName) { string[] d; return bundles.TryGetValue(assetBundleName, out d) ? (string[])d.Clone() : new string[0]; }
        public string[] GetDirectDependencies(string assetBundleName) { return GetAllDependencies(assetBundleName); }
    }

    // Unity reads its own bundle archive format, which nothing here writes: opening a bundle fails as it does on a missing file.
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle CreateFromFile(string path) { return LoadFromFile(path); }
        public static AssetBundle LoadFromFile(string path)
        {
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(LoadFromFile(path)); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            Object o;
            return name != null && assets.TryGetValue(name.ToLowerInvariant(), out o) && type.IsInstanceOfType(o) ? o : null;
        }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var o = LoadAsset(name, type);
            return new AssetBundleRequest(o == null ? new Object[0] : new[] { o });
        }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
        public bool Contains(string name) { return name != null && assets.ContainsKey(name.ToLowerInvariant()); }
        public string[] GetAllAssetNames() { return assets.Keys.ToArray(); }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in assets.Values) if (o) o.destroyed = true;
            assets.Clear();
            destroyed = true;
        }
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

// Stand-in of Unity's Resources: the objects the scene registered under a path, and the files under Resources/ as TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly List<KeyValuePair<string, Object>> registry = new List<KeyValuePair<string, Object>>();

        public static void Register(string path, Object asset) { registry.Add(new KeyValuePair<string, Object>(path, asset)); }
        internal static void Clear() { registry.Clear(); }

        static Object As(Object o, Type type)
        {
            if (o == null || type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            foreach (var kv in registry)
                if (kv.Key == path && As(kv.Value, type)) return As(kv.Value, type);
            // Files on disk come back only as TextAsset, while Unity also loads other asset types,
            // such as textures and prefabs, from Resources.
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            var prefix = path.TrimEnd('/') + "/";
            return registry.Where(kv => kv.Key == path || kv.Key.StartsWith(prefix)).Select(kv => As(kv.Value, type)).Where(o => o).ToArray();
        }

        /// <summary>
        /// Unloads nothing, unlike Unity, which frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}

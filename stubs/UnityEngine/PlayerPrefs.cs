// Stand-in of Unity's PlayerPrefs: kept in memory, in a file under Application.persistentDataPath, written on Save and on quit.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        /// <summary>
        /// The file sits under Application.persistentDataPath, while Unity keeps PlayerPrefs in
        /// platform storage such as the Windows registry.
        /// </summary>
        static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (System.IO.File.Exists(File))
                    foreach (var line in System.IO.File.ReadAllLines(File))
                    {
                        var p = line.Split('\t');
                        if (p.Length < 3) continue;
                        var key = Unescape(p[1]);
                        var raw = Unescape(p[2]);
                        values[key] = p[0] == "i" ? int.Parse(raw, CultureInfo.InvariantCulture) : p[0] == "f" ? (object)float.Parse(raw, CultureInfo.InvariantCulture) : raw;
                    }
                return values;
            }
        }
        /// <summary>
        /// Unity has no such member: it drops the cache so the next access rereads the file, and
        /// any unsaved changes are lost.
        /// </summary>
        internal static void Reload() { values = null; }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static void Save()
        {
            System.IO.File.WriteAllLines(File, Values.Select(kv =>
                (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Escape(kv.Key) + "\t" +
                Escape(System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class SettingsStorage
{
    public static readonly SettingsStorage _ = new SettingsStorage();

    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    private static string ConfigPath
    {
        get { return Path.Combine(Application.persistentDataPath, "settings.cfg"); }
    }

    public object this[string key]
    {
        get { return values[key]; }
        set
        {
            values[key] = value;
            Save();
        }
    }

    private void Save()
    {
        var lines = new List<string>();
        foreach (var pair in values)
        {
            lines.Add(pair.Key + "=" + System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
        }
        File.WriteAllLines(ConfigPath, lines);
    }

    public static void DeleteConfigFile()
    {
        if (File.Exists(ConfigPath))
        {
            File.Delete(ConfigPath);
        }
    }
}

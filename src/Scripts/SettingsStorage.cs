/*
 * An in-memory key-to-object store, reached through the static instance _, plus deletion of
 * settings.cfg in the persistent data folder. Reading a missing key throws KeyNotFoundException,
 * and setting a key adds or overwrites it.
 */
using System.Collections.Generic;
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
        }
    }

    public static void DeleteConfigFile()
    {
        if (File.Exists(ConfigPath))
        {
            File.Delete(ConfigPath);
        }
    }
}

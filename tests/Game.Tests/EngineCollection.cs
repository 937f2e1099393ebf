using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// All tests in this collection share the static Engine. Parallelization is off for the whole
/// assembly, so they run one at a time.
/// </summary>
[CollectionDefinition("Engine")]
public class EngineCollection { }

// A fresh engine and an empty prefs folder (but the NTP server setting) for each test; Scene.Load() builds the host's scene on it.
public static class Fresh
{
    public static string Engine(bool loadScene = true)
    {
        // A new folder for each call keeps prefs saved by one test from reaching the next.
        var dir = Path.Combine(Path.GetTempPath(), "lanerunner-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        UnityEngine.Engine.DataPath = dir;
        UnityEngine.Engine.Reset();
        PlayerPrefs.SetString(SocketClient.ServerPrefsKey, "127.0.0.1"); // the clock's server: this machine, never the public pool
        if (loadScene) Scene.Load();
        return dir;
    }
}

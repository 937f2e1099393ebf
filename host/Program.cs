// The start: loads the scene and plays it, one command a line from stdin or --script FILE (see README):
// show · press NAME [ARG] · swipe left|right|up|down · tap X Y · key NAME · answer positive|negative|... · app pause|resume · wait SECONDS · quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each command is followed by this many frames, so its effects settle before the screen is
    /// read.
    /// </summary>
    const int FramesAfterCommand = 30;

    public static int Main(string[] args)
    {
        string script = null;
        bool log = false, bench = false;
        for (int i = 0; i < args.Length; i++)
        {
            // A flag that needs a value but has none falls through to the usage message and exit
            // code 2.
            if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
            else if (args[i] == "--log") log = true;
            else if (args[i] == "--bench") bench = true;
            else if (args[i] == "--data" && i + 1 < args.Length) Engine.DataPath = Path.GetFullPath(args[++i]);
            else { Console.Error.WriteLine("usage: host [--script FILE] [--log] [--data DIR] [--bench]"); return 2; }
        }
        // With --log every log line is printed. Otherwise only the first line of each exception is
        // printed, plus Google Play messages indented to line up with the output.
        Debug.Logged += line =>
        {
            if (log) Console.WriteLine("  | " + line);
            else if (line.StartsWith("Exception: ")) Console.WriteLine("  ! " + line.Split('\n')[0]);
            else if (line.StartsWith("Google Play ")) Console.WriteLine("  " + line.Replace("\n", "\n  "));
        };

        Console.WriteLine("data: " + Application.persistentDataPath);
        // After the chosen scene is built, the first 30 frames run before the starting screen is
        // printed.
        if (bench) BenchScene.Load(); else Scene.Load();
        Frames(FramesAfterCommand);
        Console.WriteLine("screen: " + Screen());

        var input = script != null ? new StreamReader(script) : Console.In;
        // Commands are echoed when they come from a script or piped input, so the output reads as
        // a transcript.
        bool echo = script != null || Console.IsInputRedirected;
        string line;
        while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (echo) Console.WriteLine("> " + line);
            // The screen is read before and after each command, and "(was ...)" is appended only
            // when it changed.
            string before = Screen();
            try
            {
                // When Run returns false (after show or an error), no screen line is printed.
                if (!Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries))) continue;
            }
            catch (Exception e) { Console.WriteLine("  ! " + (e is TargetInvocationException t ? t.InnerException : e).Message); }
            if (Engine.QuitRequested) break;
            string after = Screen();
            Console.WriteLine("screen: " + after + (after != before ? " (was " + before + ")" : ""));
        }
        Application.Quit();
        Console.WriteLine("quit");
        return 0;
    }

    // Runs one command; false when it printed an error (no frames were run).
    static bool Run(string[] cmd)
    {
        // Only the command word is case-insensitive. The line was trimmed and is non-empty, so cmd
        // always holds at least one element.
        switch (cmd[0].ToLowerInvariant())
        {
            case "show":
                Show();
                return false;
            case "press":
                if (cmd.Length < 2) return Error("press NAME [ARG]");
                // Arguments after the name are joined back with single spaces, because empty
                // entries were removed: "press FieldInput.Type name a  b" passes "name a b".
                if (!Press(cmd[1], cmd.Length > 2 ? string.Join(" ", cmd.Skip(2)) : null)) return false;
                break;
            case "swipe":
                if (cmd.Length < 2 || !Swipe(cmd[1].ToLowerInvariant())) return Error("swipe left|right|up|down");
                break;
            case "tap":
                // The invariant culture makes "1.5" parse the same under any system locale.
                if (cmd.Length < 3 || !float.TryParse(cmd[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    || !float.TryParse(cmd[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var y)) return Error("tap X Y");
                Tap(new Vector2(x, y));
                break;
            case "key":
                if (cmd.Length < 2 || !Enum.TryParse<KeyCode>(cmd[1], true, out var key)) return Error("key NAME");
                Input.PressKey(key);
                Engine.Frame();
                break;
            case "answer":
                if (cmd.Length < 2) return Error("answer positive|negative|neutral|rate|remind|decline");
                if (NativeDialogs.Open == null) return Error("no native dialog is open");
                if (!NativeDialogs.Answer(cmd[1])) return Error("the dialog has no answer " + cmd[1] + ": " + NativeDialogs.Open);
                break;
            case "app":
                // the phone sends the app to the background and back, as the Unity player reports it
                if (cmd.Length < 2 || cmd[1] != "pause" && cmd[1] != "resume") return Error("app pause|resume");
                bool pause = cmd[1] == "pause";
                // Pausing sends focus lost before pause. Resuming sends unpause before focus
                // gained.
                if (pause) Engine.SendToAll("OnApplicationFocus", false);
                Engine.SendToAll("OnApplicationPause", pause);
                if (!pause) Engine.SendToAll("OnApplicationFocus", true);
                break;
            case "wait":
                if (cmd.Length < 2 || !float.TryParse(cmd[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) return Error("wait SECONDS");
                Wait(seconds);
                // wait returns before the usual 30 extra frames, so it runs exactly the frames it
                // asked for.
                return true;
            case "quit":
            case "exit":
                Application.Quit();
                return true;
            default:
                return Error("unknown command " + cmd[0] + " (show, press, swipe, tap, key, answer, app, wait, quit)");
        }
        Frames(FramesAfterCommand);
        return true;
    }

    static bool Error(string message) { Console.WriteLine("  ? " + message); return false; }

    /// <summary>
    /// Stops early once a quit has been requested.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n && !Engine.QuitRequested; i++) Engine.Frame(); }

    // Game time: a paused game (timeScale 0) still lets the real time pass.
    public static void Wait(float seconds)
    {
        // The 1e-4 margin stops rounding in the summed frame times from adding one extra frame
        // when the total lands just under the target.
        for (float t = 0f; t < seconds - 1e-4f && !Engine.QuitRequested;)
        {
            Engine.Frame();
            // When timeScale is 0, deltaTime does not advance, so unscaled time is counted and the
            // loop still ends.
            t += Time.timeScale > 0f ? Time.deltaTime : Time.unscaledDeltaTime;
        }
    }

    public static string Screen()
    {
        // Prints "(none)" when there is no UIController or it reports no screen.
        return UIController.Instance == null ? "(none)" : UIController.Instance.Screen ?? "(none)";
    }

    // ---- show ----
    static readonly string[] Panels =
    {
        "ui_firstScreen", "ui_menu", "ui_main", "ui_gameover", "ui_ingame", "ui_ingame_pause", "ui_pausecalldown", "ui_tutorial",
        "uiSkinsMachine", "uiNewSkin", "uiSettings", "uiShop", "uiCollection", "uiSkinPage", "uiLevelComplete", "uiDailyComplete",
        "uiTimer", "dev_panel",
    };

    static void Show()
    {
        Console.WriteLine("screen: " + Screen());
        // Only active objects are listed from here on.
        var all = AllObjects().Where(g => g && g.activeInHierarchy).ToList();
        Console.WriteLine("panels: " + string.Join(", ", Panels.Where(n => all.Any(g => g.name == n))));
        var popups = all.SelectMany(g => g.GetComponents<UIPopup>()).Select(p => p.name).ToList();
        if (popups.Count > 0) Console.WriteLine("popups: " + string.Join(", ", popups));
        if (NativeDialogs.Open != null) Console.WriteLine("dialog: " + NativeDialogs.Open);
        foreach (var text in all.SelectMany(g => g.GetComponents<Text>()).Where(t => t.enabled && t.text.Trim().Length > 0))
            Console.WriteLine("  " + (text.name == "caption" ? text.transform.parent.name : text.name == "On" || text.name == "Off" ? text.transform.parent.name + "/" + text.name : text.name) + ": " + text.text.Replace("\n", " / "));
        // Distinct collapses buttons that share a name into one entry.
        var buttons = all.SelectMany(g => g.GetComponents<Button>()).Where(b => b.enabled && b.interactable).Select(b => b.name).Distinct();
        Console.WriteLine("buttons: " + string.Join(" ", buttons));
        var player = GameController.Instance ? GameController.Instance.player : null;
        // The road is shown only in the game or pause screens, and only while the player stands on
        // a row.
        if ((Screen() == UIController.SCREEN_GAME || Screen() == UIController.SCREEN_PAUSE) && player && player.currentRow) ShowRoad(player);
        ShowTapPoints(all);
    }

    // The rows ahead, a line each from the player's: its lanes left to right as the player sees them (a swipe left takes the lane
    // on the left), each platform by its letter in GameplayPrefabs, then * the player or c a crystal; the finish and the turns.
    static void ShowRoad(Player player)
    {
        Console.WriteLine("road (lanes left to right, * you, c crystal):");
        var row = player.currentRow;
        // Shows at most 10 rows, following nextRow, and stops at a missing row or one without
        // platforms.
        for (int i = 0; i < 10 && row && row.Platforms != null; i++, row = row.nextRow)
        {
            var line = "  ";
            // Columns are printed from the highest index down, so the lane on the player's left
            // comes first.
            for (int col = row.ColsCount - 1; col >= 0; col--)
            {
                var platform = row.Platforms[col];
                // A crystal belongs to a platform when their local z positions differ by less than
                // 0.1.
                bool crystal = platform && row.Extras.Any(e => e && e.activeSelf && e.GetComponent<Crystal>()
                    && Mathf.Abs(e.transform.localPosition.z - platform.transform.localPosition.z) < 0.1f);
                // Each lane takes three characters: the platform letter (or a space for none),
                // then * for the player, c for a crystal, or a space, then a separator. The player
                // mark wins over a crystal.
                line += (platform ? GameplayPrefabs.Letter(platform) : ' ') + (row == player.currentRow && col == player.CurrentCol ? "*" : crystal ? "c" : " ") + " ";
            }
            if (row.Extras.Any(e => e && e.GetComponent<LevelFinish>())) line += " FINISH";
            // A turn is noted on the first row whose direction differs from the row before it.
            if (row.prevRow && row.prevRow.RowDirection != row.RowDirection) line += " turn " + row.RowDirection;
            Console.WriteLine(line);
        }
    }

    // What a tap reaches: each visible ClickDetector that the main camera's ray at its screen point hits, with that point.
    static void ShowTapPoints(List<GameObject> all)
    {
        var cam = Camera.main;
        if (!cam) return;
        foreach (var detector in all.SelectMany(g => g.GetComponents<ClickDetector>()).Where(d => d.enabled))
        {
            var box = detector.GetComponent<BoxCollider>();
            if (!box || !box.enabled) continue;
            var at = cam.WorldToScreenPoint(box.transform.TransformPoint(box.center));
            // A detector is skipped when its box centre is behind the camera or off screen, or
            // when the ray's first hit belongs to a different detector, meaning something covers
            // it.
            if (at.z <= 0f || at.x < 0f || at.x > UnityEngine.Screen.width || at.y < 0f || at.y > UnityEngine.Screen.height
                || !Physics.Raycast(cam.ScreenPointToRay(at), out var hit, cam.farClipPlane - cam.nearClipPlane)
                || hit.collider.GetComponentInParent<ClickDetector>() != detector) continue;
            // A detector is shown as locked when any renderer below it uses the game's locked-skin
            // material.
            bool locked = detector.GetComponentsInChildren<Renderer>().Any(r => r.sharedMaterials.Contains(GameController.Instance.LockedSkinMat));
            Console.WriteLine("  tap " + Mathf.RoundToInt(at.x) + " " + Mathf.RoundToInt(at.y) + ": " + detector.name.Replace("(Clone)", "") + (locked ? " (locked)" : ""));
        }
    }

    // Every object of the scene, the inactive ones too, and what was added to the scene's roots.
    public static IEnumerable<GameObject> AllObjects()
    {
        // Scene roots come first, with their inactive children. Then come parentless objects
        // outside Scene.Roots that FindObjectsOfType returns, each with all its children.
        foreach (var root in Scene.Roots.Where(r => r))
            foreach (var t in root.GetComponentsInChildren<Transform>(true)) yield return t.gameObject;
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if (t.parent == null && !Scene.Roots.Contains(t.gameObject))
                foreach (var c in t.GetComponentsInChildren<Transform>(true)) yield return c.gameObject;
    }

    // ---- press ----
    // An active, interactable Button by its GameObject's name, or the handler Class.Method such a Button is wired to, or FieldInput's typing.
    public static bool Press(string name, string arg = null)
    {
        // The first active object with that name whose Button is enabled and interactable is
        // clicked.
        var button = AllObjects().Where(g => g && g.activeInHierarchy && g.name == name)
            .Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b && b.enabled && b.interactable);
        if (button != null)
        {
            button.onClick.Invoke();
            return true;
        }
        int dot = name.LastIndexOf('.');
        // A name with no dot, or starting with one, cannot be Class.Method.
        if (dot <= 0) return Error("no active button " + name);
        string cls = name.Substring(0, dot), method = name.Substring(dot + 1);
        // the handler an active button of the scene is wired to (or the host's FieldInput): nothing else of the game is called
        var wired = AllObjects().Where(g => g && g.activeInHierarchy).SelectMany(g => g.GetComponents<Button>()).Where(b => b.enabled && b.interactable).SelectMany(b => Enumerable.Range(0, b.onClick.GetPersistentEventCount())
            .Where(i => b.onClick.GetPersistentMethodName(i) == method && b.onClick.GetPersistentTarget(i) is MonoBehaviour t && t.GetType().Name == cls)
            .Select(i => (MonoBehaviour)b.onClick.GetPersistentTarget(i))).FirstOrDefault();
        // FieldInput is the one exception: any FieldInput found in the scene serves as the target.
        var target = wired ?? (cls == nameof(FieldInput) ? AllObjects().Select(g => g.GetComponent<FieldInput>()).FirstOrDefault(f => f) : null);
        if (target == null) return Error("no button is wired to " + cls + "." + method);
        // The overload is chosen by whether an argument was given: a parameterless method, or one
        // taking a single string. Non-public methods count too.
        var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arg == null ? Type.EmptyTypes : new[] { typeof(string) }, null);
        if (m == null) return Error("no method " + cls + "." + method + (arg == null ? "()" : "(" + arg + ")"));
        m.Invoke(target, arg == null ? null : new object[] { arg });
        return true;
    }

    // ---- touches ----
    // A finger drag across 40% of the screen from its middle, over a few frames: the mouse (as Player reads it) and a touch.
    public static bool Swipe(string direction)
    {
        Vector2 dir;
        switch (direction)
        {
            case "left": dir = Vector2.left; break;
            case "right": dir = Vector2.right; break;
            case "up": dir = Vector2.up; break;
            case "down": dir = Vector2.down; break;
            default: return false;
        }
        var start = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
        // Each step moves a tenth of the screen, and four steps make 40%. On a 1080-wide screen a
        // left swipe moves x from 540 to 108 in steps of 108.
        var delta = new Vector2(dir.x * UnityEngine.Screen.width, dir.y * UnityEngine.Screen.height) * 0.1f;
        Finger(start, TouchPhase.Began, Vector2.zero);
        for (int i = 1; i <= 4; i++) Finger(start + delta * i, TouchPhase.Moved, delta);
        // The finger lifts where the last move ended, with zero delta.
        Finger(start + delta * 4, TouchPhase.Ended, Vector2.zero);
        return true;
    }

    public static void Tap(Vector2 at)
    {
        Finger(at, TouchPhase.Began, Vector2.zero);
        Finger(at, TouchPhase.Ended, Vector2.zero);
    }

    static void Finger(Vector2 at, TouchPhase phase, Vector2 delta)
    {
        // The mouse button stays down for Began and Moved and is released on Ended.
        Input.SetMouse(new Vector3(at.x, at.y, 0f), phase != TouchPhase.Ended);
        Input.SetTouches(new Touch { fingerId = 0, position = at, deltaPosition = delta, phase = phase, tapCount = 1 });
        // Each finger state gets one frame, so a swipe takes 6 frames and a tap takes 2.
        Engine.Frame();
    }
}

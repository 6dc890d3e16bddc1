// The start: does the engine's part (the scenes, frames at Application.targetFrameRate) and takes
// typed commands, one a line, from standard input. Settings: BMS_DATA (persistentDataPath),
// BMS_APP (dataPath, the app package), BMS_DEVICE (the device id), http_proxy (the servers).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    /// <summary>Whether wait runs its frames in real time; tests run them at once.</summary>
    public static bool paced = true;

    public static void Main(string[] args)
    {
        // GetFullPath turns a relative value, such as the default "data", into an absolute path
        // once, against the working directory at start-up.
        Application.persistentDataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("BMS_DATA") ?? "data");
        Application.dataPath = Environment.GetEnvironmentVariable("BMS_APP") ?? Path.Combine(AppContext.BaseDirectory, "app.apk");
        SystemInfo.deviceUniqueIdentifier = Environment.GetEnvironmentVariable("BMS_DEVICE") ?? Environment.MachineName;
        // The folder is made before any scene loads, because scripts list and read files under it.
        Directory.CreateDirectory(Application.persistentDataPath);
        // Register adds the scenes and prefabs by name, so it has to run before the first scene is
        // loaded by name.
        Scenes.Register();
        Engine.LoadScene(args.Length > 0 ? args[0] : "start");
        string line;
        // The quit flag is checked before each read, so no further line is read after a quit
        // command. End of input also ends the loop.
        while (!Engine.quit && (line = Console.ReadLine()) != null)
            Run(line);
    }

    /// <summary>Runs one typed command.</summary>
    public static void Run(string line)
    {
        // The line splits into at most two parts: the command and everything after it. For
        // example, "type Sprite/input/Input my name" gives "type" and "Sprite/input/Input my
        // name".
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            // Find prints a message and gives null when no object is at the path, so the
            // null-conditional call makes a bad path do nothing more.
            case "click": Find(rest)?.SendMessage("OnClick"); break;
            case "type":
                string[] typed = rest.Split(' ', 2);
                Find(typed[0])?.GetComponent<UIInput>().value = typed.Length > 1 ? typed[1] : "";
                break;
            case "send":
                // The method is taken after the last space, so only the path may contain spaces.
                // For example, "send a/b c OnClick" sends OnClick to "a/b c".
                int space = rest.LastIndexOf(' ');
                Find(rest.Substring(0, space))?.SendMessage(rest.Substring(space + 1));
                break;
            // Key names are parsed ignoring case, so "down leftshift" presses KeyCode.LeftShift.
            case "down": Input.Press(Enum.Parse<KeyCode>(rest, true)); break;
            case "up": Input.Release(Enum.Parse<KeyCode>(rest, true)); break;
            case "tap": Input.Tap(); break;
            // The invariant culture makes "0.5" parse the same way under any locale.
            case "wait": Wait(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "show":
                foreach (GameObject root in Engine.roots) Show(root.transform, root.name);
                break;
            case "quit": Application.Quit(); break;
            case "": break;
            default: Console.WriteLine("commands: click PATH, type PATH TEXT, send PATH METHOD, down KEY, up KEY, tap, wait SECONDS, show, quit"); break;
        }
    }

    static void Wait(float seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // The frame count is seconds / deltaTime, rounded. At 60 frames a second, 0.5 gives 30
        // frames, and 0.001 gives round(0.06) = 0 frames.
        int frames = (int)Math.Round(seconds / Time.deltaTime);
        for (int i = 0; i < frames && !Engine.quit; i++)
        {
            Engine.Frame();
            // Each sleep lasts until frame i+1 is due, measured from the start, so a slow frame is
            // caught up rather than added on. Math.Max keeps the value from going below zero:
            // Thread.Sleep(-1) waits forever, and other negative values throw.
            if (paced) Thread.Sleep(Math.Max(0, (int)((i + 1) * Time.deltaTime * 1000 - clock.ElapsedMilliseconds)));
        }
    }

    /// <summary>
    /// The object at a path under the UI root, or under the root object named first; "name[n]" is
    /// the n-th child of that name.
    /// </summary>
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        // The first part is looked for among the UI root's children. If none matches, the root
        // objects are searched by name, so paths printed by show, such as "UI Root/panel", also
        // work.
        Transform t = uiroot.Instance != null ? Child(uiroot.Instance.transform, parts[0]) : null;
        if (t == null) t = Engine.roots.FirstOrDefault(r => r.name == parts[0])?.transform;
        foreach (string part in parts.Skip(1))
            if (t != null) t = Child(t, part);
        if (t == null) Console.WriteLine("No object at " + path);
        return t?.gameObject;
    }

    static Transform Child(Transform parent, string part)
    {
        int index = 0;
        // "directory[2]" becomes index 2 and name "directory", which selects the third child with
        // that name. A part without brackets selects the first match.
        if (part.EndsWith("]") && part.Contains('['))
        {
            index = int.Parse(part.Substring(part.LastIndexOf('[') + 1).TrimEnd(']'));
            part = part.Substring(0, part.LastIndexOf('['));
        }
        // Skip then FirstOrDefault gives null when there are fewer matching children than the
        // index requires.
        return Enumerable.Range(0, parent.childCount).Select(parent.GetChild).Where(c => c.name == part).Skip(index).FirstOrDefault();
    }

    static void Show(Transform t, string path)
    {
        // An object whose own active flag is off is left out, together with its whole subtree.
        if (!t.gameObject.activeSelf) return;
        string what = "";
        // Newlines are escaped so that each object stays on one output line.
        if (t.GetComponent<UILabel>() != null) what += " \"" + t.GetComponent<UILabel>().text.Replace("\n", "\\n") + "\"";
        if (t.GetComponent<UIToggle>() != null) what += t.GetComponent<UIToggle>().value ? " [on]" : " [off]";
        if (t.GetComponent<UIInput>() != null) what += " input \"" + t.GetComponent<UIInput>().value + "\"";
        if (t.GetComponent<UITexture>() != null) what += " texture " + t.GetComponent<UITexture>().mainTexture?.name;
        // Reading material makes this renderer's own copy of the shared material if it does not
        // have one yet.
        if (t.GetComponent<MeshRenderer>()?.material.mainTexture != null) what += " texture " + t.GetComponent<MeshRenderer>().material.mainTexture.name;
        if (t.GetComponent<testmovie>()?.decoder != null) what += " movie " + t.GetComponent<testmovie>().decoder.path;
        Console.WriteLine(path + what);
        for (int i = 0; i < t.childCount; i++)
            Show(t.GetChild(i), path + "/" + t.GetChild(i).name);
    }
}

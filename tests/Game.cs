using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the game through the example's scenes and typed commands, with its own data folder
/// and device, and the server stand-in on loopback. Frames run without real-time waits.
/// </summary>
public sealed class Game : IDisposable
{
    public static readonly ScoreServer server = StartServer();
    public readonly string data = Directory.CreateTempSubdirectory("bms").FullName;
    public readonly string device = Guid.NewGuid().ToString("N");
    readonly TextWriter stdout = Console.Out;
    readonly StringWriter console = new StringWriter();

    static ScoreServer StartServer()
    {
        ScoreServer s = new ScoreServer("1.0");
        s.Start(0);
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + s.port);
        Scenes.Register();
        Program.paced = false;
        return s;
    }

    public Game()
    {
        Engine.Reset();
        Application.persistentDataPath = data;
        Application.dataPath = Path.Combine(AppContext.BaseDirectory, "app.apk");
        SystemInfo.deviceUniqueIdentifier = device;
        Console.SetOut(console);
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(stdout);
        Directory.Delete(data, true);
    }

    public string Log { get { return console.ToString(); } }
    public int Played(int bytes) { return Regex.Matches(Log, "playSound: sound \\d+ \\(" + bytes + " bytes\\)").Count; }

    public void Run(params string[] commands)
    {
        foreach (string command in commands) Program.Run(command);
    }

    /// <summary>Runs frames until the condition holds, for ten seconds at the most.</summary>
    public void Until(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Engine.Frame();
            Thread.Sleep(1);
        }
    }

    public void Load(string scene) { Engine.LoadScene(scene); }
    public bool In(string scene) { return Application.loadedLevelName == scene; }
    public string Text(string path) { return Program.Find(path).GetComponent<UILabel>().text; }
    public bool Shown(string path) { return Program.Find(path).activeInHierarchy; }

    public static string Register(string device, string name)
    {
        lock (server) return server.Answer("/init.php", HttpUtility.ParseQueryString("uudid=" + device + "&username=" + name));
    }

    /// <summary>Writes a chart with CRLF line ends, as chart editors write them, and blank files of the given sizes.</summary>
    public string Chart(string folder, string file, string header, string notes)
    {
        Directory.CreateDirectory(Path.Combine(data, folder));
        string text = "*---------------------- HEADER FIELD\n" + header + "\n*---------------------- MAIN DATA FIELD\n" + notes + "\n";
        string path = Path.Combine(data, folder, file);
        File.WriteAllText(path, text.Replace("\n", "\r\n"));
        return path;
    }
    public void Blank(string folder, string file, int size) { File.WriteAllBytes(Path.Combine(data, folder, file), new byte[size]); }
    public void Prefs(string text) { File.WriteAllText(Path.Combine(data, "playerprefs.txt"), text); }

    /// <summary>A registered device from start to the select screen with its first chart picked.</summary>
    public void ToSelect()
    {
        Register(device, "p" + device.Substring(0, 8));
        Load("start");
        Until(() => In("selectmusic"));
        Run("wait 0.5");
    }

    /// <summary>Starts the selected chart; the frame after this one runs the chart's first frame.</summary>
    public void StartChart()
    {
        Run("send loadingpanel GameLoadingEnd");
        Until(() => gameprocess.Instance != null);
    }

    /// <summary>Frames until the chart has run the given seconds.</summary>
    public void Frames(float seconds) { Run("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

    /// <summary>A key press that the next frame judges.</summary>
    public void Press(string key) { Run("down " + key, "wait 0.0333"); }
}

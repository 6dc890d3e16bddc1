/*
 * Drives the example's scenes end to end through a Game fixture: each test writes its chart
 * folders to disk, loads a scene, feeds it typed commands (wait, click, tap, type, key down and
 * up, send) and then checks scene text and the gamemanager, gameprocess and testmovie singletons.
 * The usual path runs start, then firstconnect, then selectmusic via ToSelect, then gamemode via
 * StartChart, with Frames and Until moving the clock between checks. Static state that a test
 * changes, the server version and the current culture, is put back in a finally block so later
 * tests see the defaults.
 */
using System.Globalization;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using NAsoft_EasyFlow;
using UnityEngine;
using Xunit;

/// <summary>One test a job of JOBS.md, through the example's scenes and typed commands.</summary>
public class JobTests
{
    /// <summary>
    /// At #BPM 240 a 4/4 measure lasts 1 s, so measure 001 notes fall 1 s in and measure 002 starts
    /// at 2 s; WAV ids 01 and 02 name the two sounds that SongFolder writes as blanks.
    /// </summary>
    const string song = "#TITLE Song One\n#ARTIST The Artist\n#GENRE Test\n#BPM 240\n#PLAYLEVEL 3\n#WAV01 kick.wav\n#WAV02 snare.wav";

    /// <summary>
    /// On channel 11 the data 01000200 puts a kick at the start of measure 001 and a snare halfway
    /// through, at 1.0 s and 1.5 s. Channel 16, struck with LeftShift in the play tests, adds a
    /// kick at 1.0 s, and measure 002 adds one more kick.
    /// </summary>
    static void SongFolder(Game g, string folder = "songA")
    {
        g.Chart(folder, "a.bme", song, "#00111:01000200\n#00116:01000000\n#00211:01000000");
        // Played later counts sounds by these byte sizes, so 100 stands for the kick and 200 for
        // the snare.
        g.Blank(folder, "kick.wav", 100);
        g.Blank(folder, "snare.wav", 200);
    }

    [Fact]
    public void StartReadsPrefsCopiesTheMovieAndSendsANewDeviceToRegistration()
    {
        using Game g = new Game();
        g.Prefs("TargetFrame=60\nPreSoundOption=2\n");
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The scene loads under de-DE, whose decimal separator is a comma, and the old culture is
        // restored in finally so it cannot leak into other tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            g.Load("start");
            g.Until(() => g.In("firstconnect"));
        }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Equal(60, Application.targetFrameRate);
        // PreSoundOption=2 from the prefs comes back as PreSoundOption.None.
        Assert.Equal(gamemanager.PreSoundOption.None, gamemanager.Instance.presoundoption);
        Assert.True(File.Exists(Path.Combine(g.data, "Cosmic Lights.wmv")));
        Assert.Equal(g.device, gamemanager.Instance.uuid);
    }

    [Fact]
    public void StartShowsTheUpdateOnANewerVersionAndATapOpensTheStore()
    {
        using Game g = new Game();
        // Game.server is static, so the newer version set here is reset to 1.0 in finally for the
        // tests that follow.
        Game.server.version = "2.5";
        try
        {
            g.Load("start");
            g.Until(() => g.Shown("update"));
            // After another half second the scene is still start, because the update notice waits
            // for a tap; the tap quits and logs the store link.
            g.Run("wait 0.5");
            Assert.True(g.In("start"));
            g.Run("tap", "wait 0.1");
            Assert.True(Engine.quit);
            Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.bmsplayer", g.Log);
        }
        finally { Game.server.version = "1.0"; }
    }

    [Fact]
    public void RegistrationIgnoresAnEmptyNameRefusesATakenOneAndKeepsAFreeOne()
    {
        using Game g = new Game();
        // Registering the name under another device id makes it count as taken, and appending the
        // device keeps these names apart from other tests' names.
        Game.Register("other" + g.device, "taken" + g.device);
        g.Load("start");
        g.Until(() => g.In("firstconnect"));
        g.Run("wait 0.1", "click Sprite/input/ok", "wait 0.2");
        Assert.False(g.Shown("Sprite/popup"));
        g.Run("type Sprite/input/Input taken" + g.device, "click Sprite/input/ok");
        // A taken name shows the popup in place of the input, and its button swaps the two back.
        g.Until(() => g.Text("Sprite/popup/Label") == "already exists.");
        Assert.True(g.Shown("Sprite/popup/Button"));
        Assert.False(g.Shown("Sprite/input"));
        g.Run("click Sprite/popup/Button");
        Assert.True(g.Shown("Sprite/input"));
        Assert.False(g.Shown("Sprite/popup"));
        g.Run("type Sprite/input/Input free" + g.device, "click Sprite/input/ok");
        g.Until(() => g.In("selectmusic"));
        g.Run("wait 0.1");
        Assert.Equal("free" + g.device, g.Text("panel/RightTop/username"));
    }

    [Fact]
    public void SelectScreenListsTheFoldersAndShowsTheSettings()
    {
        using Game g = new Game();
        SongFolder(g, "songA");
        SongFolder(g, "songB");
        g.ToSelect();
        Transform grid = Program.Find("panel/Left/ScrollView/Grid").transform;
        // The grid is expected in the order Directory.GetDirectories returns, with the first entry
        // toggled on and bmspath joined with a forward slash.
        string[] folders = Directory.GetDirectories(g.data).Select(Path.GetFileName).ToArray();
        Assert.Equal(folders, Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).FindChild("Label").GetComponent<UILabel>().text));
        Assert.True(grid.GetChild(0).GetComponent<UIToggle>().value);
        Assert.False(grid.GetChild(1).GetComponent<UIToggle>().value);
        Assert.Equal(g.data + "/" + folders[0], gamemanager.Instance.bmspath);
        Assert.False(g.Shown("panel/Center/Label"));
        // Defaults on arrival: speed x1, version label Ver 1, the data folder as the browse path,
        // and the background movie looping with a screen 1080 high.
        Assert.Equal("x1", g.Text("panel/buttons/speedobj/speed"));
        Assert.Equal("Ver 1", g.Text("panel/RightTop/Label"));
        Assert.Equal(g.data, g.Text("panel/Left/Browse/path"));
        Assert.True(testmovie.Instance.decoder.isplaying && testmovie.Instance.decoder.loop);
        Assert.Equal(1080f, testmovie.Instance.transform.FindChild("screen").localScale.y);
    }

    [Fact]
    public void SelectScreenSaysNothingFoundWithoutAFolderAndShowsNoChartForAnEmptyOne()
    {
        using Game g = new Game();
        g.ToSelect();
        Assert.True(g.Shown("panel/Center/Label"));
        Assert.False(g.Shown("panel/buttons"));
        // The empty folder is only picked up after the scene loads again; it hides the not-found
        // label but shows no cover flow and no chart info.
        Directory.CreateDirectory(Path.Combine(g.data, "empty"));
        g.Load("selectmusic");
        g.Run("wait 0.5");
        Assert.False(g.Shown("panel/Center/Label"));
        Assert.False(g.Shown("CoverFlow"));
        Assert.False(g.Shown("panel/Center/Info"));
        Assert.False(EasyFlow.Instance.stopeed);
    }

    [Fact]
    public void FolderChartsGetCoversAndTheSelectionMovesWithTheArrowsAndFolders()
    {
        using Game g = new Game();
        string first = g.Chart("songA", "a.bms", "#TITLE Covered\n#BPM 150\n#PLAYLEVEL 7\n#STAGEFILE cover.png", "#00111:0100");
        string second = g.Chart("songA", "b.bme", "#TITLE Plain Title\n#ARTIST Some One\n#BPM 120", "#00111:0100");
        g.Blank("songA", "cover.png", 64);
        string other = g.Chart("songB", "c.bml", "#TITLE Missing Cover\n#STAGEFILE none.png", "#00111:0100");
        g.ToSelect();
        // Folder order comes from the file system, so if songB was picked first, index 1 is songA,
        // since only two folders exist.
        if (!gamemanager.Instance.bmspath.EndsWith("songA"))
        {
            g.Run("click panel/Left/ScrollView/Grid/directory(Clone)[1]", "wait 0.3");
        }
        Assert.Equal(new[] { "a.bms", "b.bme" }, Enumerable.Range(0, 2).Select(i => Program.Find("CoverFlow").transform.GetChild(i).name));
        Assert.Equal("cover.png", Program.Find("CoverFlow/a.bms").GetComponent<UITexture>().mainTexture.name);
        Assert.Same(gamemanager.Instance.nofiletexture, Program.Find("CoverFlow/b.bme").GetComponent<UITexture>().mainTexture);
        // texturelist is keyed by the full cover path with forward slashes; b.bme has no
        // STAGEFILE, so it gets nofiletexture.
        Assert.Same(gamemanager.Instance.texturelist[g.data + "/songA/cover.png"], gamemanager.Instance.currentCover);
        Assert.Equal(first, gamemanager.Instance.bmsfilename);
        // currentcrc is the CRC-32 of the chart file's bytes cast to int, so hashes above
        // int.MaxValue show up as negative.
        Assert.Equal((int)Crc32.HashToUInt32(File.ReadAllBytes(first)), gamemanager.Instance.currentcrc);
        Assert.True(gamemanager.Instance.preloadlist.ContainsKey(second));
        Assert.Equal("Covered", g.Text("panel/Center/Info/title"));
        Assert.Equal("LEVEL 7", g.Text("panel/Center/Info/level"));
        Assert.Equal("BPM 150", g.Text("panel/Center/Info/bpm"));

        g.Run("down RightArrow", "wait 0.1", "up RightArrow", "wait 0.1");
        Assert.Equal(second, gamemanager.Instance.bmsfilename);
        Assert.Equal("Plain Title", g.Text("panel/Center/Info/title"));
        Assert.Equal("Some One", g.Text("panel/Center/Info/artist"));

        int b = Directory.GetDirectories(g.data).Select(Path.GetFileName).ToList().IndexOf("songB");
        // songB is clicked twice, and the second click must keep it selected rather than switch it
        // off, as the single-toggle check below shows.
        g.Run("click panel/Left/ScrollView/Grid/directory(Clone)[" + b + "]", "wait 0.3");
        g.Run("click panel/Left/ScrollView/Grid/directory(Clone)[" + b + "]", "wait 0.3");
        Transform grid = Program.Find("panel/Left/ScrollView/Grid").transform;
        Assert.Equal(b, Enumerable.Range(0, grid.childCount).Single(i => grid.GetChild(i).GetComponent<UIToggle>().value));
        Assert.Equal(other, gamemanager.Instance.bmsfilename);
        Assert.Equal(g.data + "/songB", gamemanager.Instance.bmspath);
        // none.png does not exist, so the cover falls back to nofiletexture.
        Assert.Same(gamemanager.Instance.nofiletexture, gamemanager.Instance.currentCover);
        Assert.Equal("Missing Cover", g.Text("panel/Center/Info/title"));
    }

    [Fact]
    public void PreviewPlaysKeySoundsInTimeFadesAndRepeats()
    {
        using Game g = new Game();
        g.Prefs("PreSoundOption=1");
        // Measure 001 is left empty, so the only kick sits at the start of measure 002, 2 s in at
        // BPM 240; the two waits below bracket when it is first heard.
        g.Chart("songA", "a.bme", "#BPM 240\n#WAV01 kick.wav", "#00111:00000000\n#00211:01000000");
        g.Blank("songA", "kick.wav", 100);
        g.ToSelect();
        preloaddata preview = gamemanager.Instance.preloadlist[gamemanager.Instance.bmsfilename];
        g.Run("wait 1.2");
        Assert.Equal(0, g.Played(100));
        g.Run("wait 0.5");
        Assert.Equal(1, g.Played(100));
        // Once the preview's play flag drops, the kick channel has faded below 0.05 volume, and
        // the preview then starts over and plays the kick again.
        g.Until(() => !preview.play);
        Assert.True(gamemanager.Instance.soundlist["kick.wav"].channel.volume < 0.05f);
        g.Until(() => g.Played(100) == 2);
        // The cached filedata is edited so its field marker line reads differently, and a third
        // pass must still play.
        preview.filedata = preview.filedata.Replace("MAIN DATA FIELD", "Data field *");
        g.Until(() => g.Played(100) == 3);
    }

    [Fact]
    public void PreviewPlaysThePreviewFileAndKeepsQuietWithNone()
    {
        using Game g = new Game();
        g.Chart("songA", "a.bme", "#BPM 240\n#PREVIEW preview.ogg\n#WAV01 kick.wav", "#00011:01000000");
        g.Blank("songA", "preview.ogg", 500);
        g.Blank("songA", "kick.wav", 100);
        g.ToSelect();
        // A #PREVIEW file plays once on arrival in place of the key sounds, so the kick is not
        // heard.
        Assert.Equal(1, g.Played(500));
        Assert.Equal(0, g.Played(100));
        Assert.True(gamemanager.Instance.soundlist["preview.ogg"].isplay());

        // With the option set to None and the preview stopped, a second of waiting must not start
        // it again.
        gamemanager.Instance.presoundoption = gamemanager.PreSoundOption.None;
        gamemanager.Instance.soundlist["preview.ogg"].stop();
        g.Run("wait 1");
        Assert.Equal(1, g.Played(500));
    }

    [Fact]
    public void OptionsCycleTheFadeAndHandWaveAndRandomOnAtTheStart()
    {
        using Game g = new Game();
        SongFolder(g);
        g.ToSelect();
        string fade = "panel/buttons/LeftBottom/gameoption/Fade";
        // Fade steps one state per click through off, fadein and fadeout; from fadeout two more
        // clicks land on fadein again.
        Assert.True(g.Shown(fade + "/off"));
        g.Run("click " + fade);
        Assert.True(gamemanager.Instance.gameplayoption["fadein"]);
        Assert.True(g.Shown(fade + "/fadein") && !g.Shown(fade + "/off"));
        g.Run("click " + fade);
        Assert.False(gamemanager.Instance.gameplayoption["fadein"]);
        Assert.True(gamemanager.Instance.gameplayoption["fadeout"]);
        Assert.True(g.Shown(fade + "/fadeout") && !g.Shown(fade + "/fadein"));
        g.Run("click " + fade, "click " + fade);
        Assert.True(gamemanager.Instance.gameplayoption["fadein"]);

        g.Run("click option/ok");
        Assert.False(g.Shown("option"));
        g.Run("click panel/buttons/LeftBottom/gameoption/Wave");
        g.StartChart();
        Assert.True(gamemanager.Instance.gameplayoption["wave"]);
        Assert.False(gamemanager.Instance.gameplayoption["random"]);
        g.Frames(1.1f);
        // With wave on, the bar height after 1.1 s differs from the 35 it has at speed x1, and
        // fadein leaves the first note's tint alpha below 1.
        Assert.NotEqual(35f, gameprocess.Instance.m_barheight);
        GameObject note = Engine.roots.First(r => r.GetComponent<note>() != null);
        Assert.True(note.GetComponent<MeshRenderer>().material.GetColor("_TintColor").a < 1);
    }

    [Fact]
    public void StartingTheChartShowsItsCoverFreesTheOthersAndLoadsTheGame()
    {
        using Game g = new Game();
        g.Chart("songA", "a.bms", "#TITLE A\n#BPM 240\n#STAGEFILE a.png\n#WAV01 kick.wav", "#00011:01000000");
        g.Chart("songA", "b.bms", "#TITLE B\n#BPM 240\n#STAGEFILE b.png", "#00011:01000000");
        g.Blank("songA", "a.png", 10);
        g.Blank("songA", "b.png", 20);
        g.Blank("songA", "kick.wav", 100);
        g.ToSelect();
        // References are taken before leaving the scene: the current cover must survive into the
        // loading panel while the other chart's cover is freed.
        Texture2D cover = gamemanager.Instance.currentCover;
        Texture2D other = gamemanager.Instance.texturelist[g.data + "/songA/b.png"];
        soundclip kick = gamemanager.Instance.soundlist["kick.wav"];
        // Sending GameLoadingEnd starts the switch: the title shows the current cover, the cover
        // flow hides and preview sound stops.
        g.Run("send loadingpanel GameLoadingEnd");
        Assert.Same(cover, Program.Find("loadingpanel/Title").GetComponent<UITexture>().mainTexture);
        Assert.True(g.Shown("loadingpanel/Title"));
        Assert.False(g.Shown("CoverFlow"));
        Assert.False(kick.isplay());
        g.Until(() => g.In("gamemode"));
        // Unity overloads == so that a destroyed texture compares equal to null, which Assert.Null
        // would not detect.
        Assert.True(other == null);
        Assert.False(cover == null);
        g.Run("wait 0.1");
        Assert.NotNull(gameprocess.Instance.m_loader);
    }

    [Fact]
    public void PlayJudgesKeysScoresCombosAndChangesSpeed()
    {
        using Game g = new Game();
        // Channel 01 plays bgm.wav (id 03) at the start of measure 001, channels 11 and 16 hold
        // the key notes, channel 04 switches the background image, and channel 03 in measure 002
        // sets BPM to hex 78, which is 120.
        g.Chart("songA", "a.bme", "#BPM 240\n#WAV01 kick.wav\n#WAV02 snare.wav\n#WAV03 bgm.wav\n#BMP01 a.png\n#BMP02 b.png",
            "#00101:03\n#00111:01000200\n#00116:01000000\n#00104:0001\n#00203:7800");
        g.Blank("songA", "a.png", 10);
        g.Blank("songA", "b.png", 10);
        g.Blank("songA", "kick.wav", 100);
        g.Blank("songA", "snare.wav", 200);
        g.Blank("songA", "bgm.wav", 300);
        g.ToSelect();
        g.StartChart();
        g.Frames(1);
        Assert.Equal("x1", g.Text("gamemode/LeftTop/lefttopimg/speed"));
        Material screen = Program.Find("bga/screen").GetComponent<MeshRenderer>().material;
        Assert.Equal("a.png", screen.mainTexture.name);
        GameObject note = Engine.roots.First(r => r.name == "12");
        Assert.NotNull(note.GetComponent<Sprite>());
        Assert.NotNull(Engine.roots.FirstOrDefault(r => r.GetComponent<barobject>() != null));
        int kicks = g.Played(100);
        // Z on channel 11 and LeftShift on channel 16 strike together at 1 s: each plays a kick,
        // both are PERFECT, the combo reaches 2 and the score is 2 × 170 = 340.
        g.Run("down Z", "down LeftShift", "wait 0.0333", "up Z", "up LeftShift");
        Assert.Equal(kicks + 2, g.Played(100));
        Assert.Equal(1, g.Played(300));
        Assert.Equal("PERFECT", g.Text("gamemode/center/judge"));
        Assert.Equal("2", g.Text("gamemode/center/combo"));
        Assert.Equal("340", g.Text("gamemode/LeftTop/score"));
        Assert.True(gameprocess.Instance.m_notebuttons[1].alpha > 0.9f);
        Assert.Equal(0f, gameprocess.Instance.m_notebuttons[3].alpha);

        g.Frames(0.5f);
        // The snare halfway through the measure is struck 0.5 s later and judged GOOD, which adds
        // 100 to make 440.
        g.Press("Z");
        Assert.Equal("GOOD", g.Text("gamemode/center/judge"));
        Assert.Equal("440", g.Text("gamemode/LeftTop/score"));
        Assert.Equal(3, gameprocess.Instance.maxcombo);
        Assert.Equal("b.png", screen.mainTexture.name);

        // Speed scales the 35 bar height: x1.5 gives 52.5, and three steps down from 1.5 end at
        // 0.5, which gives 17.5.
        g.Run("down UpArrow", "wait 0.0333", "up UpArrow");
        Assert.Equal("x1.5", g.Text("gamemode/LeftTop/lefttopimg/speed"));
        Assert.Equal(52.5f, gameprocess.Instance.m_barheight);
        for (int i = 0; i < 3; i++) g.Run("down DownArrow", "wait 0.0333", "up DownArrow", "wait 0.0333");
        Assert.Equal(0.5f, gamemanager.Instance.speed);
        Assert.Equal(17.5f, gameprocess.Instance.m_barheight);
        // BPM is still 240 at about 1.5 s, drops to 120 once measure 002 starts at 2 s, and stays
        // there a second later.
        Assert.Equal(240f, gameprocess.Instance.m_loader.m_bpm);
        g.Frames(0.5f);
        Assert.Equal(120f, gameprocess.Instance.m_loader.m_bpm);
        g.Frames(1);
        Assert.Equal(120f, gameprocess.Instance.m_loader.m_bpm);
    }

    [Fact]
    public void PauseStopsScrollingAndSoundsAndResumes()
    {
        using Game g = new Game();
        SongFolder(g);
        g.ToSelect();
        g.StartChart();
        g.Frames(1);
        g.Press("Z");
        // m_sounds is indexed by WAV id, so index 1 is the kick just struck.
        soundclip kick = gameprocess.Instance.m_loader.m_sounds[1];
        Assert.True(kick.isplay());
        g.Run("click gamemode/RightTop/pause");
        Assert.True(g.Shown("gamemode/center/Pausemenu"));
        Assert.False(kick.isplay());
        // The loader clock must not advance during half a second of pause, and must move again
        // after resume.
        double time = gameprocess.Instance.m_loader.m_time;
        g.Frames(0.5f);
        Assert.Equal(time, gameprocess.Instance.m_loader.m_time);
        g.Run("click gamemode/center/Pausemenu/resume");
        Assert.False(g.Shown("gamemode/center/Pausemenu"));
        Assert.True(kick.isplay());
        g.Frames(0.5f);
        Assert.True(gameprocess.Instance.m_loader.m_time > time);
    }

    [Fact]
    public void TheEndPostsTheScoreShowsTheRankAndATapGoesBackToTheChart()
    {
        using Game g = new Game();
        SongFolder(g, "songA");
        // A #COMMENT holding the device id makes this chart's bytes, and so its CRC, unique to the
        // run, so the posted score ranks 1 of 1.
        string played = g.Chart("songB", "b.bme", song + "\n#COMMENT " + g.device, "#00111:01000200\n#00211:01000000");
        g.Blank("songB", "kick.wav", 100);
        g.Blank("songB", "snare.wav", 200);
        g.ToSelect();
        if (!gamemanager.Instance.bmspath.EndsWith("songB"))
            g.Run("click panel/Left/ScrollView/Grid/directory(Clone)[" + Directory.GetDirectories(g.data).Select(Path.GetFileName).ToList().IndexOf("songB") + "]", "wait 0.3");
        g.StartChart();
        g.Frames(1);
        g.Press("Z");
        g.Frames(0.5f);
        g.Press("Z");
        g.Until(() => g.Shown("gamemode/center/result"));
        // 270 is one PERFECT (170) at 1.0 s plus one GOOD (100) at 1.5 s; combo reads 0 at the end
        // while maxcombo keeps 2.
        Assert.Equal(270UL, gameprocess.Instance.score);
        Assert.Equal(2, gameprocess.Instance.maxcombo);
        Assert.Equal(0, gameprocess.Instance.combo);
        // The result names the player as p plus the first eight characters of the device id.
        Assert.Equal("RANK 1/1\np" + g.device.Substring(0, 8) + " 270\n", g.Text("gamemode/center/result"));
        g.Run("tap");
        g.Until(() => g.In("selectmusic"));
        g.Run("wait 0.5");
        // A tap returns to selectmusic with the played chart and its folder still selected.
        Assert.Equal(played, gamemanager.Instance.bmsfilename);
        Assert.Equal(g.data + "/songB", gamemanager.Instance.bmspath);
        Assert.Equal("Song One", g.Text("panel/Center/Info/title"));
    }

    [Fact]
    public void MovieCheckDisposesAndReloadsOnEachTap()
    {
        using Game g = new Game();
        // An empty file at the movie path is enough for moviet to start the decoder looping and
        // log a width of 1920.
        File.WriteAllBytes(Path.Combine(g.data, "Cosmic Lights.wmv"), new byte[0]);
        g.Load("moviet");
        g.Run("wait 0.1");
        Assert.True(testmovie.Instance.decoder.isplaying && testmovie.Instance.decoder.loop);
        Assert.Contains("Width:1920", g.Log);
        // The first tap disposes the decoder and leaves it null; the second builds and plays a new
        // one.
        g.Run("tap", "wait 0.1");
        Assert.Null(testmovie.Instance.decoder);
        g.Run("tap", "wait 0.1");
        Assert.True(testmovie.Instance.decoder.isplaying);
    }
}

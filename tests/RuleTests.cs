/*
 * Checks the rules beneath the scenes directly: preloaddata header parsing and cover lookup,
 * bmsloader note linking and lane shuffling, getjudge timing, and scoring while a long note is
 * held. Manager builds a fresh gamemanager with a nofiletexture, because preload hands that
 * texture back for a missing cover. Play sets the chart path and options on that manager before
 * loading gamemode and returns the loader after one frame.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on: chart reading, long notes and judgements.</summary>
public class RuleTests
{
    static gamemanager Manager()
    {
        gamemanager m = new GameObject("gamemanager").AddComponent<gamemanager>();
        m.nofiletexture = new Texture2D(2, 2);
        return m;
    }

    /// <summary>Loads the chart into the gamemode scene and runs its first frame.</summary>
    static bmsloader Play(Game g, string file, bool random = false)
    {
        gamemanager m = Manager();
        m.gameplayoption["random"] = random;
        m.bmsfilename = file;
        m.bmspath = Path.GetDirectoryName(file);
        g.Load("gamemode");
        g.Run("wait 0.0333");
        return gameprocess.Instance.m_loader;
    }

    [Fact]
    public void PreloadReadsTheHeaderKeepsUsedSoundsAndFindsTheCover()
    {
        using Game g = new Game();
        gamemanager m = Manager();
        string file = g.Chart("s", "a.bms", "#TITLE Long Title Here\n#ARTIST Some Body\n#GENRE Hard Core\n#BPM 145.5\n#PLAYLEVEL 9\n#STAGEFILE title.png\n" +
            "#WAV01 used.wav\n#WAV0Z unused.wav\n#WAV0A late.wav\n#WAV02 also used.wav", "#00111:01000000\n#00112:00000200\n#01111:0A000000");
        preloaddata d = new preloaddata { filedata = File.ReadAllText(file) };
        // With no cover file, preload returns nofiletexture; once title.png exists it returns null
        // unless texturelist already holds that path.
        Assert.Same(m.nofiletexture, d.preload(g.data + "/s"));
        Assert.Equal("Long Title Here", d.title.TrimEnd());
        Assert.Equal("Some Body", d.Artist.TrimEnd());
        Assert.Equal("Hard Core", d.genre.TrimEnd());
        Assert.Equal(145.5f, d.bpm);
        Assert.Equal(9, d.level);
        // Only ids 01 and 02 are kept: 0Z is struck by no note, and 0A is struck only in measure
        // 011.
        Assert.Equal(new[] { 1, 2 }, d.m_loadlist.Keys.OrderBy(k => k));
        Assert.Equal("also used.wav", d.m_loadlist[2]);

        g.Blank("s", "title.png", 10);
        Assert.Null(new preloaddata { filedata = d.filedata }.preload(g.data + "/s"));
        Texture2D cached = new Texture2D(2, 2);
        m.texturelist[g.data + "/s/title.png"] = cached;
        Assert.Same(cached, new preloaddata { filedata = d.filedata }.preload(g.data + "/s"));

        // A note after the MAIN DATA FIELD marker line still counts toward the load list.
        preloaddata lf = new preloaddata { filedata = "#WAV01 used.wav\n*---------------------- MAIN DATA FIELD\n#00111:0001" };
        lf.preload(g.data + "/s");
        Assert.Equal("used.wav", lf.m_loadlist[1]);
    }

    [Fact]
    public void LoadbmsLinksLongNoteEndsAndFiveXPairsIntoTheLanes()
    {
        using Game g = new Game();
        string file = g.Chart("s", "a.bme", "#BPM 120\n#WAV01 a.wav",
            "#00111:0100**00\n#00112:00000001\n#00212:**000000\n#00251:01000100\n#00351:01000000\n#00451:00000100");
        // The file is rewritten with LF line ends and no trailing newline, so the last data line
        // ends at the end of the file.
        File.WriteAllText(file, File.ReadAllText(file).Replace("\r\n", "\n").TrimEnd());
        bmsloader loader = Play(g, file);
        // No channel 51 or above remains after loading; their notes turn up in the key lanes
        // checked below.
        Assert.DoesNotContain(loader.m_channel, c => c.m_channel >= 51);
        Assert.Equal("a.wav", loader.m_loadlist[1]);

        barblock[] lane1 = loader.m_channel.Single(c => c.m_channel == 12).m_bar.ToArray();
        // Each long-note head links forward to its end by nextnote and the end links back by
        // prevnote, also when the pair spans two bars, as lane1[2] to lane1[3] and lane2[0] to
        // lane2[1] show.
        noteblock head = lane1[0].m_note[0], end = lane1[0].m_note[2];
        Assert.Equal(noteblock.Notetype.LONG_NOTE, head.m_type);
        Assert.Same(end, head.nextnote);
        Assert.Same(head, end.prevnote);
        Assert.Equal(4, lane1.Length);
        Assert.Same(lane1[1].m_note[2], lane1[1].m_note[0].nextnote);
        Assert.Equal(noteblock.Notetype.LONGEND_NOTE, lane1[1].m_note[2].m_type);
        Assert.Same(lane1[3].m_note[2], lane1[2].m_note[0].nextnote);

        barblock[] lane2 = loader.m_channel.Single(c => c.m_channel == 13).m_bar.ToArray();
        Assert.Same(lane2[1].m_note[0], lane2[0].m_note[3].nextnote);
        Assert.Equal(noteblock.Notetype.LONG_NOTE, lane2[0].m_note[3].m_type);
    }

    [Fact]
    public void RandomLoadsAChartThatLacksADrawnLaneAndKeepsItsNotesInTheKeyLanes()
    {
        using Game g = new Game();
        string file = g.Chart("s", "a.bme", "#BPM 120\n#WAV01 a.wav",
            "#00111:01000000\n#00112:01000000\n#00113:01000000\n#00115:01000000\n#00116:01000000");
        // A fixed seed makes the shuffle repeatable; channel 14 is left empty, yet five distinct
        // lanes, all within 11 to 16, must come out.
        UnityEngine.Random.seed = 1;
        bmsloader loader = Play(g, file, true);
        int[] lanes = loader.m_channel.Select(c => c.m_channel).Where(c => c > 10).ToArray();
        Assert.Equal(5, lanes.Distinct().Count());
        Assert.All(lanes, c => Assert.InRange(c, 11, 16));
        Assert.NotEmpty(loader.m_sounds);
    }

    [Fact]
    public void GetjudgeWindowsAreNarrowerLateThanEarlyForBad()
    {
        using Game g = new Game();
        string file = g.Chart("s", "a.bme", "#BPM 240\n#WAV01 a.wav",
            "#00111:01000000\n#00112:01000000\n#00113:01000000\n#00114:01000000\n#00115:01000000");
        bmsloader loader = Play(g, file);
        // At BPM 240 the measure-001 notes fall 1 s in; steps of 1/30 s walk the clock from
        // several frames early, through the notes, to several frames late, calling getjudge on a
        // different lane at each point.
        g.Frames(1 - 5 / 30f);
        Assert.Equal(bmsloader.JUDGE.COOLMISS, loader.getjudge(5));
        Assert.Equal(bmsloader.JUDGE.COOLMISS, loader.getjudge(6));
        g.Frames(3 / 30f);
        Assert.Equal(bmsloader.JUDGE.GOOD, loader.getjudge(4));
        g.Frames(1 / 30f);
        Assert.Equal(bmsloader.JUDGE.PERFECT, loader.getjudge(1));
        // Asking the same lane again right after a PERFECT returns COOLMISS, so a judged note is
        // not judged twice.
        Assert.Equal(bmsloader.JUDGE.COOLMISS, loader.getjudge(1));
        g.Frames(3 / 30f);
        Assert.Equal(bmsloader.JUDGE.MISS, loader.getjudge(3));
        g.Frames(1 / 30f);
        Assert.Equal(bmsloader.JUDGE.BAD, loader.getjudge(5));
        Assert.Equal(bmsloader.JUDGE.BAD, loader.getjudge(2));
    }

    [Fact]
    public void AHeldLongNoteScoresEachSixteenthUntilReleased()
    {
        using Game g = new Game();
        g.Chart("s", "a.bme", "#BPM 240\n#WAV01 a.wav",
            "#00112:01000000\n#00212:**000000\n#00312:01000000\n#00412:**000000\n#00512:01000000\n#00612:**000000\n#00151:01000000");
        g.ToSelect();
        g.StartChart();
        // Pressing S half a second early scores nothing; Z and S together at the note then score
        // two strikes of 170 each, 340.
        g.Frames(0.5f);
        g.Press("S");
        Assert.Equal(0UL, gameprocess.Instance.score);
        g.Run("up S");
        g.Frames(14 / 30f);
        g.Run("down Z", "down S", "wait 0.0333", "up Z");
        Assert.Equal(340UL, gameprocess.Instance.score);
        g.Frames(0.5f);
        ulong held = gameprocess.Instance.score;
        // Holding for 0.5 s at BPM 240 spans eight sixteenths of a 1 s measure, so about 8 × 170
        // is added; the range allows one tick either way, and releasing stops the gain.
        Assert.InRange(held, 340 + 170UL * 7, 340 + 170UL * 9);
        g.Run("up S", "wait 0.5");
        Assert.Equal(held, gameprocess.Instance.score);

        // The second long note is held past its end; the third can still be struck.
        g.Frames(29 / 30f);
        g.Press("S");
        g.Frames(1.5f);
        g.Run("up S");
        g.Frames(14 / 30f);
        ulong before = gameprocess.Instance.score;
        g.Press("S");
        // A fresh strike on the third long note's head adds exactly one 170.
        Assert.Equal(before + 170, gameprocess.Instance.score);
    }
}

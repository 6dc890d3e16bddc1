/*
 * Loads a BMS chart into lanes of bars and notes, then scores the player against it frame by
 * frame. loadbms reads the header (tempo, sound and background definitions), turns each data line
 * into a bar of notes, links long notes, maps channels to lanes for the key type and can shuffle
 * lanes. Each frame, processnote advances the shared scroll position startpos, spawns bar lines,
 * prunes finished bars, marks notes left too far behind as BAD and refreshes m_keysound. The judge
 * methods read the same startpos or m_time and change note state in place. loadbms must run before
 * any of them, because m_bpm reads bpmlist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class bmsloader
{
    /// <summary>
    /// Tempos in bpm. Entry 0 comes from the #BPM header, and each new tempo from a channel-3 cell
    /// is appended, so a note's action on that channel is an index into this list.
    /// </summary>
    public List<float>               bpmlist;
    /// <summary>
    /// Index into bpmlist for the tempo now in use. Only loadbms sets it here, to 0, when it reads
    /// #BPM.
    /// </summary>
    public int                       m_currentbpm;
    public List<channelblock> m_channel;
    public double                 m_time;
    /// <summary>
    /// Sounds keyed by the base-36 index of a #WAV definition; play, pause and resume use this map.
    /// </summary>
    public Dictionary<int, soundclip> m_sounds;
    /// <summary>
    /// Sound file paths from #WAV lines, keyed by base-36 index. Only the first path given for an
    /// index is kept.
    /// </summary>
    public Dictionary<int, string> m_loadlist;
    /// <summary>
    /// Reads bpmlist at m_currentbpm, so bpmlist must hold an entry at that index before any timing
    /// code runs.
    /// </summary>
    public float m_bpm
    {
        get { return bpmlist[m_currentbpm]; }
    }
    /// <summary>
    /// One entry per channel number minus 11. loadbms fills all 20 with -1, and findnearnotesound
    /// then writes the action of the note nearest the scroll position in each lane 11 to 19.
    /// </summary>
    public int[] m_keysound;
    public int[] score = { 0, 0, 40, 100, 170 };
    private noteblock prevnote;
    /// <summary>
    /// Scroll position in bar-height units. Notes are judged against it by comparing their m_y.
    /// </summary>
    private float startpos;
    /// <summary>
    /// Number of bars scrolled so far. It is kept apart from startpos, so that a change of bar
    /// height rescales the position instead of shifting it.
    /// </summary>
    private float moving;
    /// <summary>
    /// The judge methods return COOLMISS when nothing was judged, for example when the lane does
    /// not exist or holds no note that can be judged.
    /// </summary>
    public enum JUDGE
    {
        COOLMISS,
        BAD,
        MISS,
        GOOD,
        PERFECT
    }

    public JUDGE m_judge;
    /// <summary>
    /// Number of the next bar line that processnote will create.
    /// </summary>
    private int barlineindex;
    public bmsloader()
    {
        m_channel = new List<channelblock>();
        m_sounds = new Dictionary<int, soundclip>();
        m_loadlist = new Dictionary<int, string>();
    }
    /// <summary>
    /// Looks back from nextnote, first earlier in its own bar and then from the end of each earlier
    /// bar, for the nearest note with a nonzero action. That note is marked as a long-note start,
    /// and the two notes are linked both ways. If no earlier note is found, nothing changes.
    /// </summary>
    void findprevnote(List<barblock> bars, int channel, int noteindex, int barindex, noteblock nextnote)
    {
        for (int i = noteindex - 1; i >= 0; i--)
        {
            if (bars[barindex].m_note[i].m_action != 0)
            {
                bars[barindex].m_note[i].m_type = noteblock.Notetype.LONG_NOTE;
                bars[barindex].m_note[i].m_longcheck = true;
                bars[barindex].m_note[i].nextnote = nextnote;
                nextnote.prevnote = bars[barindex].m_note[i];
                return;
            }
        }
        // No earlier note in this bar, so the search moves on to the last note of the bar before
        // it.
        barindex -= 1;
        if (barindex < 0)
        {
            return;
        }
        for (int i = barindex; i >= 0; i--)
        {
            noteindex = bars[i].m_note.Count - 1;
            for (int j = noteindex; j >= 0; j--)
            {
                if (bars[i].m_note[j].m_action != 0)
                {
                    bars[i].m_note[j].m_type = noteblock.Notetype.LONG_NOTE;
                    bars[i].m_note[j].nextnote = nextnote;
                    nextnote.prevnote = bars[i].m_note[j];
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Links long notes in both forms the chart can use. In lanes 11 to 18, each "**" end cell is
    /// linked to the note before it. In channels 51 to 58, nonzero notes pair off in order: for
    /// notes A, B, C and D, A becomes a start and B its end, then C a start and D its end. The bars
    /// of 5x channels are then moved into lanes 11 to 18.
    /// </summary>
    void makelongnote()
    {
        for (int i = 11; i < 19; i++)
        {
            int findchannel = getchannelindex(i);
            if (findchannel > -1)
            {
                for (int j = m_channel[findchannel].m_bar.Count - 1; j >= 0; j--)
                {
                    for (int k = m_channel[findchannel].m_bar[j].m_note.Count - 1; k >= 0; k--)
                    {
                        if (m_channel[findchannel].m_bar[j].m_note[k].m_type == noteblock.Notetype.LONGEND_NOTE)
                        {
                            findprevnote(m_channel[findchannel].m_bar, findchannel, k, j, m_channel[findchannel].m_bar[j].m_note[k]);
                        }
                    }
                }
            }
        }
        // curtype switches between start and end after each nonzero note, and it restarts as a
        // start for each channel, so an odd note left at the end of a channel stays a start with
        // no end.
        noteblock.Notetype curtype = noteblock.Notetype.LONG_NOTE;
        for (int i = 51; i < 59; i++)
        {
            int findchannel = getchannelindex(i);
            if (findchannel > -1)
            {
                curtype = noteblock.Notetype.LONG_NOTE;
                for (int j = 0; j < m_channel[findchannel].m_bar.Count; j++)
                {
                    for (int k = 0; k < m_channel[findchannel].m_bar[j].m_note.Count; k++)
                    {
                        if (m_channel[findchannel].m_bar[j].m_note[k].m_action == 0)
                        {
                            continue;
                        }

                        m_channel[findchannel].m_bar[j].m_note[k].m_type = curtype;
                        m_channel[findchannel].m_bar[j].m_note[k].m_longcheck = true;
                        if (curtype == noteblock.Notetype.LONG_NOTE)
                        {
                            curtype = noteblock.Notetype.LONGEND_NOTE;
                        }
                        else
                        {
                            findprevnote(m_channel[findchannel].m_bar, findchannel, k, j, m_channel[findchannel].m_bar[j].m_note[k]);
                            curtype = noteblock.Notetype.LONG_NOTE;
                        }
                    }
                }

                // Channel 51 goes to 11, 52 to 12, and so on. insertbar then applies the key-type
                // lane mapping, so in FiveKeys channel 51 lands in lane 12.
                for (int j = 0; j < m_channel[findchannel].m_bar.Count; j++)
                {
                    insertbar(m_channel[findchannel].m_bar[j], i - 40);
                }
            }
        }
        // The 5x channels are removed only after all their bars have been handed on. Clearing a
        // channel's bar list leaves the moved bar objects in their new lanes.
        for (int i = 51; i < 59; i++)
        {
            deletechannel(i);
        }
    }
    /// <summary>
    /// Removes only the first channel with this number. A missing channel is ignored.
    /// </summary>
    void deletechannel(int channel)
    {
        for (int i = 0; i < m_channel.Count; i++)
        {
            if (m_channel[i].m_channel == channel)
            {
                m_channel[i].m_bar.Clear();
                m_channel.Remove(m_channel[i]);
                return;
            }
        }
    }
    /// <summary>
    /// Judges a key press on lane index + 11. The judgeable note nearest startpos is found, and its
    /// distance sets the grade in steps of m_barheight / 32: up to 0.5 steps is PERFECT, up to 2.5
    /// is GOOD, up to 4 is MISS. A judged normal note is hidden, and a judged long-note start turns
    /// into a held LONGMIDDLE note.
    /// </summary>
    public JUDGE getjudge(int index)
    {
        int findchannel = index + 11;
        findchannel = getchannelindex(findchannel);
        if (findchannel < 0)
        {
            return JUDGE.COOLMISS;
        }
        float neardistance = 0;
        bool setflag = false;
        int nearbarindex = -1;
        int nearnoteindex = -1;
        for (int i = 0; i < m_channel[findchannel].m_bar.Count; i++)
        {
            for (int j = 0; j < m_channel[findchannel].m_bar[i].m_note.Count; j++)
            {
                // Held long notes are left out here; getjudgepressing tracks them.
                if (m_channel[findchannel].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONGMIDDLE_NOTE)
                {
                    continue;
                }
                if (m_channel[findchannel].m_bar[i].m_note[j].m_action != 0)
                {
                    #region Judge
                    if (!m_channel[findchannel].m_bar[i].m_note[j].m_judgevisible)
                    {
                        continue;
                    }

                    if (m_channel[findchannel].m_bar[i].m_note[j].m_action == 0)
                    {
                        continue;
                    }

                    if (!setflag)
                    {
                        // The first candidate sets the distance, and later ones replace it only
                        // when strictly nearer, so on a tie the earlier note wins.
                        neardistance = Mathf.Abs(m_channel[findchannel].m_bar[i].m_note[j].m_y - startpos);
                        nearbarindex = i;
                        nearnoteindex = j;
                        setflag = true;
                    }
                    else
                    {
                        if (neardistance > Mathf.Abs(m_channel[findchannel].m_bar[i].m_note[j].m_y - startpos))
                        {
                            neardistance = Mathf.Abs(m_channel[findchannel].m_bar[i].m_note[j].m_y - startpos);
                            nearbarindex = i;
                            nearnoteindex = j;
                        }
                    }
                    #endregion
                }
            }
        }
        // No visible note with a nonzero action was found in the lane.
        if (nearnoteindex < 0)
        {
            return JUDGE.COOLMISS;
        }

        // A long note that is already held or is an end cannot be struck again; a press on one
        // cancels the hold and counts as MISS. A long-note start with an end, struck within the
        // PERFECT window, starts the hold; any other start meets the windows below.
        if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONGMIDDLE_NOTE ||
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONGEND_NOTE)
        {
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_longcheck = false;
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
            return JUDGE.MISS;
        }
        else if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONG_NOTE &&
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].nextnote != null &&
            neardistance <= gameprocess.Instance.m_barheight * 0.5f / 32)
        {
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].nextnote.m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
            return JUDGE.PERFECT;
        }

        // A positive value means the note is still ahead of startpos, so the press is early; a
        // negative value means the press is late.
        float judgetime = m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_y - startpos;
        if (judgetime >= 0)
        {
            // With m_barheight 35 the windows are 35 × 0.5 / 32 ≈ 0.55 for PERFECT, 35 × 2.5 / 32
            // ≈ 2.73 for GOOD and 35 × 4 / 32 = 4.375 for MISS.
            if (neardistance <= gameprocess.Instance.m_barheight * 0.5f / 32)
            {
                if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONG_NOTE)
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
                }
                else
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
                }

                // Only a PERFECT on a note that links to no following note releases the note's
                // scene object here.
                if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].nextnote == null)
                {
                    gameprocess.Instance.destroynote(m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_note);
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_note = null;
                }

                return JUDGE.PERFECT;
            }
            if (neardistance <= gameprocess.Instance.m_barheight * 2.5f / 32)
            {
                if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONG_NOTE)
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
                }
                else
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
                }

                return JUDGE.GOOD;
            }
            // Early by 2.5 to 4 steps still uses up the note, but counts as MISS.
            if (neardistance <= gameprocess.Instance.m_barheight * 4f / 32)
            {
                if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONG_NOTE)
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
                }
                else
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
                }

                return JUDGE.MISS;
            }
        }
        else
        {
            // The late side uses the same windows, but any late press beyond 4 steps uses up the
            // note as BAD instead of returning COOLMISS.
            if (neardistance <= gameprocess.Instance.m_barheight * 0.5f / 32)
            {
                if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONG_NOTE)
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
                }
                else
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
                }

                if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].nextnote == null)
                {
                    gameprocess.Instance.destroynote(m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_note);
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_note = null;
                }
                return JUDGE.PERFECT;
            }
            if (neardistance <= gameprocess.Instance.m_barheight * 2.5f / 32)
            {
                if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONG_NOTE)
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
                }
                else
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
                }

                return JUDGE.GOOD;
            }
            if (neardistance <= gameprocess.Instance.m_barheight * 4f / 32)
            {
                if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONG_NOTE)
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
                }
                else
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
                }

                return JUDGE.MISS;
            }

            // A late note that is 4 or more steps away is still judged, and counts as BAD.
            if (neardistance >= gameprocess.Instance.m_barheight * 4f / 32)
            {
                if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONG_NOTE)
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
                }
                else
                {
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
                    m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
                }

                return JUDGE.BAD;
            }
            if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONG_NOTE)
            {
                m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
            }
            else
            {
                m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
                m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
            }

            return JUDGE.GOOD;
        }
        // Reached when the nearest note is ahead of startpos by more than 4 steps. The press is
        // then ignored, and no note changes.
        return JUDGE.COOLMISS;
    }
    /// <summary>
    /// Looks back from noteindex, this note included, first in its bar and then in earlier bars.
    /// The nearest long-note start or held note it finds is hidden and can no longer be judged.
    /// </summary>
    private void longnotestartnotvisible(int channelindex, int barindex, int noteindex)
    {
        for (int j = noteindex; j >= 0; j--)
        {
            if (m_channel[channelindex].m_bar[barindex].m_note[j].m_type == noteblock.Notetype.LONG_NOTE ||
                m_channel[channelindex].m_bar[barindex].m_note[j].m_type == noteblock.Notetype.LONGMIDDLE_NOTE)
            {
                m_channel[channelindex].m_bar[barindex].m_note[j].m_visible = false;
                m_channel[channelindex].m_bar[barindex].m_note[j].m_judgevisible = false;
                return;
            }
        }

        for (int i = barindex - 1; i >= 0; i--)
        {
            for (int j = m_channel[channelindex].m_bar[i].m_note.Count - 1; j >= 0; j--)
            {
                if (m_channel[channelindex].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONG_NOTE ||
                    m_channel[channelindex].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONGMIDDLE_NOTE
                    )
                {
                    m_channel[channelindex].m_bar[i].m_note[j].m_visible = false;
                    m_channel[channelindex].m_bar[i].m_note[j].m_judgevisible = false;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Hides the nearest long-note end at or after the given note: a LONGEND, or a LONGMIDDLE that
    /// was an end until its start was struck.
    /// </summary>
    private void longnoteendnotvisible(int channelindex, int barindex, int noteindex)
    {
        for (int i = barindex; i < m_channel[channelindex].m_bar.Count; i++)
        {
            for (int j = noteindex; j < m_channel[channelindex].m_bar[i].m_note.Count; j++)
            {
                if (m_channel[channelindex].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONGEND_NOTE ||
                    m_channel[channelindex].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONGMIDDLE_NOTE)
                {
                    m_channel[channelindex].m_bar[i].m_note[j].m_visible = false;
                    m_channel[channelindex].m_bar[i].m_note[j].m_judgevisible = false;
                    return;
                }
            }
            // Every bar after the first is searched from its first note.
            noteindex = 0;
        }
    }
    /// <summary>
    /// Returns the m_y of the first LONG_NOTE at or after the given note, searching on through
    /// later bars. If there is none, it logs an error and returns 0.
    /// </summary>
    private float findlongnoteendposy(int channelindex, int barindex, int noteindex)
    {
        for (int i = barindex; i < m_channel[channelindex].m_bar.Count; i++)
        {
            for (int j = noteindex; j < m_channel[channelindex].m_bar[i].m_note.Count; j++)
            {
                if (m_channel[channelindex].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONG_NOTE)
                {
                    return m_channel[channelindex].m_bar[i].m_note[j].m_y;
                }
            }
            noteindex = 0;
        }
        Debug.LogError("Zero");
        return 0f;
    }
    /// <summary>
    /// Handles the end of a hold on lane index + 11. It finds the note nearest timepos, ignoring
    /// notes that are not held and are already behind it. If that note is held, it stops being
    /// judgeable; if it is an end, its start stops being judgeable. Either way m_longcheck is
    /// cleared, so getjudgepressing stops scoring the hold. The result is always COOLMISS.
    /// </summary>
    public JUDGE getlongnotejudge(int index)
    {
        int findchannel = index + 11;
        findchannel = getchannelindex(findchannel);
        if (findchannel < 0)
        {
            return JUDGE.COOLMISS;
        }
        float neardistance = 0;
        bool setflag = false;
        int nearbarindex = -1;
        int nearnoteindex = -1;
        // timepos is the song time converted to scroll units: seconds divided by seconds per
        // bar, times bar height.
        float bartime = 240000f / m_bpm / 1000f;
        float timepos = (float)m_time / bartime * gameprocess.Instance.m_barheight;

        for (int i = 0; i < m_channel[findchannel].m_bar.Count; i++)
        {
            for (int j = 0; j < m_channel[findchannel].m_bar[i].m_note.Count; j++)
            {
                if (m_channel[findchannel].m_bar[i].m_note[j].m_action != 0)
                {
                    if (!m_channel[findchannel].m_bar[i].m_note[j].m_judgevisible)
                    {
                        continue;
                    }
                    // Notes that are not held and have passed timepos can no longer be released
                    // on, so they are skipped. A held note stays a candidate however far behind it
                    // is.
                    if (m_channel[findchannel].m_bar[i].m_note[j].m_type != noteblock.Notetype.LONGMIDDLE_NOTE)
                    {
                        float ahead = m_channel[findchannel].m_bar[i].m_note[j].m_y - timepos;
                        if (ahead < 0)
                        {
                            continue;
                        }
                    }

                    if (!setflag)
                    {
                        // A held note is measured from how far its hold has got: m_y plus
                        // m_longnoteindex sixteenths of a bar. With m_y 70, m_longnoteindex 2 and
                        // m_barheight 35, that point is 70 + 2 × 35 / 16 = 74.375.
                        if (m_channel[findchannel].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONGMIDDLE_NOTE)
                        {
                            neardistance = Mathf.Abs(m_channel[findchannel].m_bar[i].m_note[j].m_y +
                                (m_channel[findchannel].m_bar[i].m_note[j].m_longnoteindex * gameprocess.Instance.m_barheight / 16f)
                                -timepos);
                        }
                        else
                        {
                            neardistance = Mathf.Abs(m_channel[findchannel].m_bar[i].m_note[j].m_y - timepos);
                        }
                        nearbarindex = i;
                        nearnoteindex = j;
                        setflag = true;
                    }
                    else
                    {
                        float distance;

                        if (m_channel[findchannel].m_bar[i].m_note[j].m_type==noteblock.Notetype.LONGMIDDLE_NOTE)
                        {
                            distance = Mathf.Abs((m_channel[findchannel].m_bar[i].m_note[j].m_y +
                                m_channel[findchannel].m_bar[i].m_note[j].m_longnoteindex * gameprocess.Instance.m_barheight / 16f)
                                -timepos);
                        }
                        else
                        {
                            distance = Mathf.Abs(m_channel[findchannel].m_bar[i].m_note[j].m_y-timepos);
                        }
                        if (neardistance > distance)
                        {
                            neardistance = distance;
                            nearbarindex = i;
                            nearnoteindex = j;
                        }
                    }
                }
            }
        }
        if (nearnoteindex < 0)
        {
            return JUDGE.COOLMISS;
        }
        // Clearing m_longcheck stops the hold from being scored further. For an end note, the
        // flags change on its linked start through prevnote.
        if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONGMIDDLE_NOTE)
        {
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_longcheck = false;
        }
        else if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONGEND_NOTE)
        {
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].prevnote.m_judgevisible = false;
            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].prevnote.m_longcheck = false;
        }

        // The grade is not returned; the release only changes the note state.
        return JUDGE.COOLMISS;
    }
    /// <summary>
    /// Called for a key that is held down on lane index + 11. It finds the nearest note, leaving
    /// out end notes and notes that are not held and already behind timepos. When that note is a
    /// held long note whose hold point timepos has reached, it may return PERFECT and move the hold
    /// point on by one sixteenth of a bar. Otherwise it returns COOLMISS.
    /// </summary>
    public JUDGE getjudgepressing(int index)
    {
        int findchannel = index + 11;
        findchannel = getchannelindex(findchannel);
        if (findchannel < 0)
        {
            return JUDGE.COOLMISS;
        }
        float neardistance = 0;
        bool setflag = false;
        int nearbarindex = -1;
        int nearnoteindex = -1;
        // bartime is the number of seconds in a four-beat bar: at 120 bpm, 240000 / 120 / 1000 = 2
        // s. With m_time 3 s and m_barheight 35, timepos is 3 / 2 × 35 = 52.5.
        float bartime = 240000f / m_bpm / 1000f;
        float timepos = (float)m_time / bartime * gameprocess.Instance.m_barheight;

        for (int i = 0; i < m_channel[findchannel].m_bar.Count; i++)
        {
            for (int j = 0; j < m_channel[findchannel].m_bar[i].m_note.Count; j++)
            {
                if (m_channel[findchannel].m_bar[i].m_note[j].m_action != 0)
                {
                    #region Judge
                    if (!m_channel[findchannel].m_bar[i].m_note[j].m_judgevisible)
                    {
                        continue;
                    }
                    if (m_channel[findchannel].m_bar[i].m_note[j].m_action == 0)
                    {
                        continue;
                    }
                    // End notes are never the target while a key is held; the hold is tracked
                    // through its start note.
                    if (m_channel[findchannel].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONGEND_NOTE)
                    {
                        continue;
                    }
                    if (m_channel[findchannel].m_bar[i].m_note[j].m_type != noteblock.Notetype.LONGMIDDLE_NOTE)
                    {
                        float ahead = m_channel[findchannel].m_bar[i].m_note[j].m_y - timepos;
                        if (ahead < 0)
                        {
                            continue;
                        }
                    }

                    if (!setflag)
                    {
                        if (m_channel[findchannel].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONGMIDDLE_NOTE)
                        {
                            neardistance = Mathf.Abs(m_channel[findchannel].m_bar[i].m_note[j].m_y +
                                (m_channel[findchannel].m_bar[i].m_note[j].m_longnoteindex * gameprocess.Instance.m_barheight / 16f)
                                - timepos);
                        }
                        else
                        {
                            neardistance = Mathf.Abs(m_channel[findchannel].m_bar[i].m_note[j].m_y - timepos);
                        }
                        nearbarindex = i;
                        nearnoteindex = j;
                        setflag = true;
                    }
                    else
                    {
                        float distance;

                        if (m_channel[findchannel].m_bar[i].m_note[j].m_type == noteblock.Notetype.LONGMIDDLE_NOTE)
                        {
                            distance = Mathf.Abs((m_channel[findchannel].m_bar[i].m_note[j].m_y +
                                m_channel[findchannel].m_bar[i].m_note[j].m_longnoteindex * gameprocess.Instance.m_barheight / 16f)
                                - timepos);
                        }
                        else
                        {
                            distance = Mathf.Abs(m_channel[findchannel].m_bar[i].m_note[j].m_y - timepos);
                        }
                        if (neardistance > distance)
                        {
                            neardistance = distance;
                            nearbarindex = i;
                            nearnoteindex = j;
                        }
                    }
                    #endregion
                }
            }
        }
        if (nearnoteindex < 0)
        {
            return JUDGE.COOLMISS;
        }
        if (!m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible)
        {
            return JUDGE.COOLMISS;
        }

        // Only a held long note with a linked end can score here; a nearest note of any other type
        // gives COOLMISS.
        if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_type == noteblock.Notetype.LONGMIDDLE_NOTE)
        {
            if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_note != null)
            {
                // The scene object of the held note is renamed "near".
                m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_note.name = "near";
            }
            if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].nextnote != null)
            {
                // The hold point is m_y plus m_longnoteindex sixteenths of a bar. A value of zero
                // or below means timepos has reached it.
                float judgetime = m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_y +
                (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_longnoteindex * gameprocess.Instance.m_barheight / 16f)
                - timepos;
                if (judgetime <= 0)
                {
                    float targety= m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_y +
                        m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_longnoteindex * gameprocess.Instance.m_barheight / 16f;
                    float endy = m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].nextnote.m_y;
                    // The hold reached its end, so the end note, the next one after the start, is
                    // hidden.
                    if(targety>=endy)
                    {
                        longnoteendnotvisible(findchannel, nearbarindex, nearnoteindex + 1);
                        m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_judgevisible = false;
                        m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_visible = false;
                        gameprocess.Instance.destroynote(m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_note);
                        m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_note = null;
                    }
                    // m_longcheck stays true until a release clears it, so each call that reaches
                    // this point scores PERFECT once.
                    if (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_longcheck)
                    {
                        targety = m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_y +
                        (m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_longnoteindex + 1) *
                            gameprocess.Instance.m_barheight / 16f;
                        // The index moves on only while the next step stays at or before the end
                        // note. Once the hold reaches the end, the branch above hides and destroys
                        // the note.
                        if(targety<=endy)
                        {
                            m_channel[findchannel].m_bar[nearbarindex].m_note[nearnoteindex].m_longnoteindex++;
                        }
                        return JUDGE.PERFECT;
                    }
                }
                return JUDGE.COOLMISS;
            }
        }

        return JUDGE.COOLMISS;
    }
    /// <summary>
    /// An index with no loaded sound is ignored.
    /// </summary>
    public void play(int sindex)
    {
        if (m_sounds.ContainsKey(sindex))
        {
            m_sounds[sindex].play();
        }
    }
    /// <summary>
    /// Pauses every loaded sound; resume continues them all.
    /// </summary>
    public void pause()
    {
        foreach (soundclip item in m_sounds.Values)
        {
            item.pause();
        }
    }
    public void resume()
    {
        foreach (soundclip item in m_sounds.Values)
        {
            item.resume();
        }
    }

    /// <summary>
    /// Maps '0' to '9' to 0 to 9 and 'A' onward to 10 onward, so 'Z' gives 35. The caller makes
    /// letters uppercase first.
    /// </summary>
    private int get36index(char _val)
    {
        int id = 0;

        if (_val >= '0' && _val <= '9')
        {
            id = _val - '0';
        }
        else
        {
            id = _val - 'A' + 10;
        }
        return id;
    }

    /// <summary>
    /// Reads the string as a base-36 number, the most significant digit first. For example, "1Z"
    /// gives 1 × 36 + 35 = 71 and "0A" gives 10.
    /// </summary>
    private int oper36to10(string data)
    {
        double sumvalue = 0;
        int length = data.Length;
        // Uppercasing lets lowercase definitions such as "#wav0a" match the same index as "0A".
        data = data.ToUpper();
        for (int i = 0; i < length; i++)
        {
            sumvalue += get36index(char.Parse(data.Substring(i, 1))) * Mathf.Pow(36, length - (i + 1));
        }
        return (int)sumvalue;
    }

    /// <summary>
    /// Appends a bar to the internal lane that channelindex maps to for the key type; for example,
    /// in the FiveKeys layout channel 16 moves to lane 11 and 11 to 15 move up one. A missing lane is
    /// created and the call repeats once, which then finds it.
    /// </summary>
    private void insertbar(barblock barobj, int channelindex)
    {
        int findindex = channelindex;

        if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys)
        {
            if (channelindex >= 11 && channelindex <= 15)
            {
                findindex = channelindex + 1;
            }
            else if (channelindex == 16)
            {
                findindex = 11;
            }
        }
        else if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys_Auto)
        {
            if (channelindex == 16)
            {
                findindex = 17;
            }
        }
        else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys)
        {
            if (channelindex == 16)
            {
                findindex = 11;
            }
            else if (channelindex >= 11 && channelindex <= 15)
            {
                findindex = channelindex + 1;
            }
            else if (channelindex >= 17 && channelindex <= 19)
            {
                findindex = channelindex - 1;
            }
        }
        else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys_Auto)
        {
            if (channelindex == 16)
            {
                findindex = 20;
            }
            else if (channelindex >= 17 && channelindex <= 19)
            {
                findindex = channelindex - 2;
            }
        }

        // Lanes are matched by number after the mapping. Channels outside the ranges above, such
        // as 1, 3 or 51, keep their own number.
        for (int i = 0; i < m_channel.Count; i++)
        {
            channelblock item = m_channel[i];
            if (item.m_channel == findindex)
            {
                item.m_bar.Add(barobj);
                return;
            }
        }

        channelblock channelblockobj = new channelblock();
        channelblockobj.m_channel = findindex;
        m_channel.Add(channelblockobj);
        insertbar(barobj, channelindex);
    }
    /// <summary>
    /// Each channel releases its bars, and then the lane list is emptied.
    /// </summary>
    public void destroy()
    {
        for (int i = 0; i < m_channel.Count; i++)
        {
            m_channel[i].destroy();
        }
        m_channel.Clear();
    }

    /// <summary>
    /// Resets the play state and reads the whole chart file named by gamemanager.bmsfilename. Lines
    /// before a "MAIN DATA" or "Data field" marker line are header; lines after it are note data.
    /// After parsing, it loads the background, builds long notes and, if the "random" option is on,
    /// shuffles lanes.
    /// </summary>
    public void loadbms()
    {
        startpos = 0;
        moving = 0;
        barlineindex = 0;
        m_keysound = new int[20];
        m_time = 0;
        // The file is decoded with the platform's default encoding.
        StreamReader sr = new StreamReader(gamemanager.Instance.bmsfilename, Encoding.Default);
        string bmscontent = sr.ReadToEnd();
        sr.Close();
        char[] splitline = { '\n' };
        // Blank lines are dropped. With "\r\n" endings each line keeps a trailing '\r', which the
        // later steps trim or leave out.
        string[] contentbyline = bmscontent.Split(splitline, StringSplitOptions.RemoveEmptyEntries);
        char[] splitspace = { ' ' };
        // In note mode, "#00111:0101" splits into "00111" and "0101".
        char[] splitcolon = { ':', '#', '\n' };
        int i = 0;
        bool isnote = false;
        // -1 marks a lane for which findnearnotesound has found no note yet.
        for (i = 0; i < 20; i++)
        {
            m_keysound[i] = -1;
        }
        List<string> bgalist = new List<string>();

        // A cell of "**" marks a long-note end instead of a note value.
        string[] longnotedef = { "*", "*" };
        for (i = 0; i < contentbyline.Length; i++)
        {
            string[] tmpsplitarr;
            // The split rule depends on whether the data marker line has been passed.
            if (isnote)
            {
                tmpsplitarr = contentbyline[i].Split(splitcolon, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                tmpsplitarr = contentbyline[i].Split(splitspace, StringSplitOptions.RemoveEmptyEntries);
            }

            if (tmpsplitarr.Length == 0)
            {
                continue;
            }

            if (isnote)
            {
                if (tmpsplitarr.Length < 2)
                {
                    continue;
                }
                // The first three digits give the bar number and the next two the channel, so
                // "00111" is bar 1, channel 11. A shorter field or one that is not numeric makes
                // int.Parse or Substring throw.
                int bar = int.Parse(tmpsplitarr[0].Substring(0, 3));
                int channel = int.Parse(tmpsplitarr[0].Substring(3, 2));
                int j;

                // Each data line becomes its own bar object, added to its lane in file order, even
                // when another line names the same bar and channel.
                barblock barobj = new barblock();
                barobj.m_index = bar;
                barobj.m_visible = true;
                // Each cell is two characters. Stopping at Length - 1 takes every whole pair and
                // leaves out a trailing '\r' left by the split on '\n'.
                for (j = 0; j < tmpsplitarr[1].Length - 1; j += 2)
                {
                    if (tmpsplitarr[1].Length <= j)
                    {
                        continue;
                    }
                    int notedata;
                    // On channel 3 the cell is a hex tempo. The note stores the tempo's index in
                    // bpmlist, adding the tempo if it is new, so "78" is 120 bpm; a "00" cell
                    // stores tempo 0, which changes nothing. This needs a #BPM line first, since
                    // that line creates bpmlist.
                    if (channel == 3)
                    {
                        notedata = Convert.ToInt32(tmpsplitarr[1].Substring(j, 2), 16);
                        if (!bpmlist.Contains(notedata))
                        {
                            bpmlist.Add(notedata);
                        }
                        for (int t = 0; t < bpmlist.Count; t++)
                        {
                            if (bpmlist[t] == notedata)
                            {
                                notedata = t;
                            }
                        }
                    }
                    else
                    {
                        // Other channels hold base-36 values, so "0A" becomes 10. A "00" cell
                        // gives action 0, which the judge and sound code treat as empty.
                        notedata = oper36to10(tmpsplitarr[1].Substring(j, 2));
                    }
                    // The two characters are kept apart to test for the "**" long-note end mark.
                    string[] longnote = new string[2];
                    longnote[0] = tmpsplitarr[1].Substring(j, 1);
                    longnote[1] = tmpsplitarr[1].Substring(j + 1, 1);

                    {
                        noteblock nb = new noteblock();
                        nb.m_judgevisible = true;
                        nb.m_visible = true;
                        nb.m_action = notedata;
                        // Every note starts visible, judgeable and with m_longcheck set.
                        // makelongnote later decides which notes become long-note parts.
                        nb.m_longcheck = true;
                        if (longnote[0] == longnotedef[0] && longnote[1] == longnotedef[1])
                        {
                            nb.m_type = noteblock.Notetype.LONGEND_NOTE;
                        }
                        else
                        {
                            nb.m_type = noteblock.Notetype.NORMAL_NOTE;
                        }
                        barobj.m_note.Add(nb);
                    }
                }
                barobj.regulnotepos();
                // insertbar puts the bar in the lane for this channel under the current key type.
                insertbar(barobj, channel);
            }
            else
            {
                // A #BPM line empties bpmlist and makes its value entry 0. The value is read with
                // the invariant culture, so "120.5" is read the same in any locale.
                if (tmpsplitarr[0] == "#BPM")
                {
                    if (bpmlist == null)
                    {
                        bpmlist = new List<float>();
                    }
                    bpmlist.Clear();
                    m_currentbpm = 0;
                    bpmlist.Add(float.Parse(tmpsplitarr[1], System.Globalization.CultureInfo.InvariantCulture));
                }
                // The length check makes sure the four-letter tag and its two-character index can
                // be read.
                if (tmpsplitarr[0].Length >= 6)
                {
                    if (tmpsplitarr[0].Substring(0, 4) == "#WAV")
                    {
                        // "#WAV0A kick.wav" gives index 10. The rest of the line, rejoined with
                        // single spaces, is the path.
                        int bindex = oper36to10(tmpsplitarr[0].Substring(4, 2));
                        string wavpath = string.Empty;
                        for (int j = 1; j < tmpsplitarr.Length; j++)
                        {
                            wavpath += tmpsplitarr[j];
                            wavpath += " ";
                        }

                        if (!m_loadlist.ContainsKey(bindex))
                        {
                            // Joining fields with spaces leaves a trailing space, and a '\r' may be
                            // left at the line end; both are trimmed. The first definition of an
                            // index wins.
                            m_loadlist.Add(bindex, wavpath.TrimEnd());
                        }
                    }

                    // The two-character index of a #BMP line is not read. Backgrounds are kept in
                    // file order, as paths under gamemanager.bmspath.
                    if (tmpsplitarr[0].Substring(0, 4) == "#BMP")
                    {
                        string bmppath = string.Empty;
                        for (int j = 1; j < tmpsplitarr.Length; j++)
                        {
                            bmppath += tmpsplitarr[j];
                            bmppath += " ";
                        }
                        string bmpfullpath = gamemanager.Instance.bmspath + "/" + bmppath.TrimEnd();
                        bgalist.Add(bmpfullpath);
                    }
                }
                // A header line with at least four fields whose second and third fields are "MAIN
                // DATA" or "Data field" switches every later line to note parsing.
                if (tmpsplitarr.Length >= 4)
                {
                    if ((tmpsplitarr[1] == "MAIN" && tmpsplitarr[2] == "DATA") ||
                        (tmpsplitarr[1] == "Data" && tmpsplitarr[2] == "field"))
                    {
                        isnote = true;
                    }
                }
            }
        }
        // Background files whose last four characters are .jpg, .bmp, .tga or .png, in any case,
        // load as textures. Any other file loads as a movie, but only if it exists, and only when
        // the BGA option is selected.
        bool isimage = false;
        // With several background files, isimage is reset for each, so images and a movie can mix.
        if (bgalist.Count > 1)
        {
            for (i = 0; i < bgalist.Count; i++)
            {
                isimage = false;
                if (bgalist[i].Length > 4)
                {
                    // The length test above means the last four characters can always be taken.
                    string ext = bgalist[i].Substring(bgalist[i].Length - 4, 4);
                    if (ext.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        isimage = true;
                    }
                    if (ext.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
                    {
                        isimage = true;
                    }
                    if (ext.EndsWith(".tga", StringComparison.OrdinalIgnoreCase))
                    {
                        isimage = true;
                    }
                    if (ext.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                    {
                        isimage = true;
                    }
                }

                if (gamemanager.Instance.bgaoption == gamemanager.BgaOption.BGA)
                {
                    if (!isimage)
                    {
                        if (File.Exists(bgalist[i]))
                        {
                            testmovie.Instance.LoadMovie(bgalist[i]);
                        }
                    }
                    else
                    {
                        testmovie.Instance.loadtexture(bgalist[i]);
                    }
                }
            }
        }
        else if (bgalist.Count == 1)
        {
            if (bgalist[0].Length > 4)
            {
                string ext = bgalist[0].Substring(bgalist[0].Length - 4, 4);
                if (ext.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                {
                    isimage = true;
                }
                if (ext.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
                {
                    isimage = true;
                }
                if (ext.EndsWith(".tga", StringComparison.OrdinalIgnoreCase))
                {
                    isimage = true;
                }
                if (ext.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    isimage = true;
                }
            }

            if (gamemanager.Instance.bgaoption == gamemanager.BgaOption.BGA)
            {
                if (!isimage)
                {
                    if (File.Exists(bgalist[0]))
                    {
                        testmovie.Instance.LoadMovie(bgalist[0]);
                    }
                }
                else
                {
                    testmovie.Instance.loadtexture(bgalist[0]);
                }
            }
        }
        // BGA shows texture 0, Cover shows the current cover, and any other option hides the
        // "screen" child of the "bga" object.
        if (gamemanager.Instance.bgaoption == gamemanager.BgaOption.BGA)
        {
            testmovie.Instance.settexture(0);
        }
        else if (gamemanager.Instance.bgaoption == gamemanager.BgaOption.Cover)
        {
            testmovie.Instance.settexture(gamemanager.Instance.currentCover);
        }
        else
        {
            GameObject.Find("bga").transform.FindChild("screen").gameObject.SetActive(false);
        }

        // Long notes are linked only after every data line is parsed, because links can cross bars
        // and lanes from 5x channels must be merged first.
        makelongnote();
        // Shuffling renames lanes by swapping channel numbers between channelblock objects, so
        // each lane keeps its bars and notes.
        if (gamemanager.Instance.gameplayoption["random"])
        {
            int curch;
            int tmpch = 0;
            if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys_Auto)
            {
                // In FiveKeys_Auto, lanes 11 to 15 are visited in turn.
                for (tmpch = 11; tmpch < 16; tmpch++)
                {
                    for (curch = 0; curch < m_channel.Count; curch++)
                    {
                        channelblock tmpchobj = m_channel[curch];
                        if (tmpchobj.m_channel == tmpch)
                        {
                            // Random draws a lane and swaps it with the current one. Drawing the
                            // current lane or one past the range moves it on by one and wraps to
                            // 11. A drawn lane that the chart lacks simply takes the current one.
                            int randchannel = 11 + UnityEngine.Random.Range(0, 5);
                            // Range(0, 5) gives 0 to 4, so draws run from 11 to 15. For example,
                            // lane 12 drawing 12 becomes 13, and a draw of 15 goes to 16 and wraps
                            // to 11. Results therefore stay within 11 to 14.
                            if (randchannel > 14 || randchannel == tmpchobj.m_channel)
                            {
                                randchannel++;
                                if (randchannel > 14)
                                {
                                    randchannel = 11;
                                }
                            }
                            // The lane that held the drawn number takes the current lane's old
                            // number. A renamed lane later in the list, or one moved to a higher
                            // number, can be matched and swapped again.
                            int randindex = getchannelindex(randchannel);
                            if (randindex >= 0)
                            {
                                m_channel[randindex].m_channel = tmpchobj.m_channel;
                            }
                            m_channel[curch].m_channel = randchannel;
                        }
                    }
                    // Reseeding from the clock and the lane after each lane changes the next draw,
                    // even within the same millisecond.
                    UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * 1000.0f) + tmpch;
                }
            }
            else if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys)
            {
                // In FiveKeys, lanes 11 to 16 are visited. Draws are 11 to 16, and anything past
                // 15 or equal to the current lane moves on and wraps within 11 to 15.
                for (tmpch = 11; tmpch < 17; tmpch++)
                {
                    for (curch = 0; curch < m_channel.Count; curch++)
                    {
                        channelblock tmpchobj = m_channel[curch];
                        if (tmpchobj.m_channel == tmpch)
                        {
                            int randchannel = 11 + UnityEngine.Random.Range(0, 6);
                            if (randchannel > 15 || randchannel == tmpchobj.m_channel)
                            {
                                randchannel++;
                                if (randchannel > 15)
                                {
                                    randchannel = 11;
                                }
                            }
                            int randindex = getchannelindex(randchannel);
                            if (randindex >= 0)
                            {
                                m_channel[randindex].m_channel = tmpchobj.m_channel;
                            }
                            m_channel[curch].m_channel = randchannel;
                        }
                    }
                    UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * 1000.0f) + tmpch;
                }
            }
            else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys)
            {
                // In SevenKeys, lanes 11 to 18 are visited. Draws are 11 to 18, and results wrap
                // within 11 to 17.
                for (tmpch = 11; tmpch < 19; tmpch++)
                {
                    for (curch = 0; curch < m_channel.Count; curch++)
                    {
                        channelblock tmpchobj = m_channel[curch];
                        if (tmpchobj.m_channel == tmpch)
                        {
                            int randchannel = 11 + UnityEngine.Random.Range(0, 8);
                            if (randchannel > 17 || randchannel == tmpchobj.m_channel)
                            {
                                randchannel++;
                                if (randchannel > 17)
                                {
                                    randchannel = 11;
                                }
                            }
                            int randindex = getchannelindex(randchannel);
                            if (randindex >= 0)
                            {
                                m_channel[randindex].m_channel = tmpchobj.m_channel;
                            }
                            m_channel[curch].m_channel = randchannel;
                        }
                    }
                    UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * 1000.0f) + tmpch;
                }
            }
            else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys_Auto)
            {
                // In SevenKeys_Auto, lanes 11 to 17 are visited. Draws are 11 to 17, and results
                // wrap within 11 to 16.
                for (tmpch = 11; tmpch < 18; tmpch++)
                {
                    for (curch = 0; curch < m_channel.Count; curch++)
                    {
                        channelblock tmpchobj = m_channel[curch];
                        if (tmpchobj.m_channel == tmpch)
                        {
                            int randchannel = 11 + UnityEngine.Random.Range(0, 7);
                            if (randchannel > 16 || randchannel == tmpchobj.m_channel)
                            {
                                randchannel++;
                                if (randchannel > 16)
                                {
                                    randchannel = 11;
                                }
                            }
                            int randindex = getchannelindex(randchannel);
                            if (randindex >= 0)
                            {
                                m_channel[randindex].m_channel = tmpchobj.m_channel;
                            }
                            m_channel[curch].m_channel = randchannel;
                        }
                    }
                    UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * 1000.0f) + tmpch;
                }
            }
        }
    }

    /// <summary>
    /// For each lane 11 to 19, finds the nonzero note nearest startpos in visible bars and stores
    /// its action in m_keysound for that lane. A lane with no such note keeps its earlier value.
    /// </summary>
    public void findnearnotesound()
    {
        // neardistance is shared across lanes, but each lane's first nonzero note overwrites it,
        // so the lanes are still compared separately.
        float neardistance = 0;
        for (int i = 0; i < m_channel.Count; i++)
        {
            bool setflag;
            float distance;
            channelblock item = m_channel[i];
            if ((item.m_channel >= 11 && item.m_channel < 20))
            {
                setflag = true;
                for (int j = 0; j < item.m_bar.Count; j++)
                {
                    barblock bar = item.m_bar[j];
                    if (!bar.m_visible)
                    {
                        continue;
                    }
                    // Once a best note exists, a bar whose start is farther from startpos than
                    // that note is skipped whole.
                    if (!setflag)
                    {
                        distance = Mathf.Abs(startpos - bar.m_y);
                        if (neardistance < distance)
                        {
                            continue;
                        }
                    }
                    for (int k = 0; k < bar.m_note.Count; k++)
                    {
                        noteblock note = bar.m_note[k];
                        if (note.m_action == 0)
                        {
                            continue;
                        }
                        if (setflag)
                        {
                            neardistance = Mathf.Abs(startpos - note.m_y);
                            setflag = false;
                            // Lane 11 writes entry 0, and lane 19 writes entry 8.
                            m_keysound[item.m_channel - 11] = note.m_action;
                        }
                        else
                        {
                            distance = Mathf.Abs(startpos - note.m_y);
                            if (neardistance > distance)
                            {
                                neardistance = distance;
                                m_keysound[item.m_channel - 11] = note.m_action;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns the position in m_channel of the first lane with this number, or -1 if there is
    /// none. The judge methods use -1 to return COOLMISS.
    /// </summary>
    private int getchannelindex(int channel)
    {
        for (int i = 0; i < m_channel.Count; i++)
        {
            channelblock item = m_channel[i];
            if (item.m_channel == channel)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Runs one frame. It returns false once no lane has bars left, which means the chart has
    /// ended; otherwise it returns true.
    /// </summary>
    public bool processnote()
    {
        // Each frame adds deltaTime / bartime bars. At 120 bpm and a 0.016 s frame, that is 0.008
        // bars.
        float bartime = 240000f / m_bpm / 1000f;
        float currentframe = Time.deltaTime / bartime;
        startpos += currentframe * gameprocess.Instance.m_barheight;
        moving += currentframe;
        #region Speed
        // The arrow keys raise or lower the speed by 0.5 each press.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            gameprocess.Instance.speedchange(gamemanager.Instance.speed + 0.5f);
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            gameprocess.Instance.speedchange(gamemanager.Instance.speed - 0.5f);
        }
        #endregion
        #region BarLine
        if (gameprocess.Instance != null)
        {
            float tmpspeed = gameprocess.Instance.speed;
            // With "wave" on, the bar height swings between 0.4 and 1.6 times the set speed. At
            // speed 2, m_barheight moves between 35 × 0.8 = 28 and 35 × 3.2 = 112.
            if (gamemanager.Instance.gameplayoption["wave"])
            {
                tmpspeed = Mathf.Sin((float)(m_time * 4 / bartime)) * 0.6f * gameprocess.Instance.speed + gameprocess.Instance.speed;
                gameprocess.Instance.m_barheight = 35 * tmpspeed;
            }
            // startpos is rebuilt from the bars scrolled times the current bar height, which keeps
            // it in step when the bar height changes.
            startpos = moving * gameprocess.Instance.m_barheight;
            // Creates bar lines until the next one is at least one bar height ahead. With
            // m_barheight 35 and startpos 100, lines up to number 3 are made (3 × 35 − 100 = 5),
            // and number 4 at 40 stops the loop.
            while (barlineindex * gameprocess.Instance.m_barheight - startpos < gameprocess.Instance.m_barheight)
            {
                gameprocess.Instance.createbar(new Vector3(0, 0, barlineindex * gameprocess.Instance.m_barheight - startpos), barlineindex);
                barlineindex++;
                continue;
            }
        }
        else
        {
            startpos = (float)m_time / bartime * 30;
        }
        #endregion
        // m_judge reports BAD only for a frame in which a note was missed.
        m_judge = JUDGE.COOLMISS;
        // lanecount is the number of playable lanes counted up from channel 11 for the chosen key type;
        // it falls back to 5 when no branch matches.
        int lanecount = 5;
        if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys)
        {
            lanecount = 6;
        }
        else if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys_Auto)
        {
            lanecount = 5;
        }
        else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys)
        {
            lanecount = 8;
        }
        else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys_Auto)
        {
            lanecount = 7;
        }
        int alivecount = 0;
        int curch;
        // A removed channel's slot is visited again, as the next channel slides into it.
        for (curch = 0; curch < m_channel.Count; curch++)
        {
            // Each lane updates against startpos. At most one finished bar, the first, is released
            // per lane per frame.
            m_channel[curch].processnote(startpos);
            if (m_channel[curch].m_bar.Count > 0)
            {
                if (!m_channel[curch].m_bar[0].m_visible)
                {
                    m_channel[curch].m_bar[0].destroy();
                    m_channel[curch].m_bar.Remove(m_channel[curch].m_bar[0]);
                }
                alivecount += m_channel[curch].m_bar.Count;
            }
            else
            {
                m_channel[curch].destroy();
                m_channel.Remove(m_channel[curch]);
                curch--;
            }
        }
        // When no lane holds any bar, the chart is over.
        if (alivecount == 0)
        {
            return false;
        }
        // Only lanes 11 up to 11 + lanecount − 1 are checked for missed notes, for example 11 to
        // 18 in SevenKeys.
        for (curch = 11; curch < 11 + lanecount; curch++)
        {
            int channelindex = getchannelindex(curch);
            if (channelindex > -1)
            {
                for (int k = 0; k < m_channel[channelindex].m_bar.Count; k++)
                {
                    // Bars that start after startpos are skipped, since none of their notes can
                    // have been missed yet.
                    if (-(m_channel[channelindex].m_bar[k].m_y - startpos) < 0)
                    {
                        continue;
                    }
                    for (int j = 0; j < m_channel[channelindex].m_bar[k].m_note.Count; j++)
                    {

                        // Notes linked to a following note, which are long-note starts, are left
                        // out here.
                        if (m_channel[channelindex].m_bar[k].m_note[j].nextnote != null)
                        {
                            continue;
                        }

                        if (m_channel[channelindex].m_bar[k].m_note[j].m_visible)
                        {
                            float judgetime = m_channel[channelindex].m_bar[k].m_note[j].m_y - startpos;
                            // A note counts as missed once it lies more than two bar heights
                            // behind startpos. With m_barheight 35, a note at m_y 100 is missed
                            // once startpos passes 170.
                            if (judgetime < -(gameprocess.Instance.m_barheight * 2))
                            {
                                if (m_channel[channelindex].m_bar[k].m_note[j].m_action != 0 && m_channel[channelindex].m_bar[k].m_note[j].m_judgevisible)
                                {
                                    m_judge = JUDGE.BAD;
                                    if (gameprocess.Instance != null)
                                    {
                                        gameprocess.Instance.badjudge();
                                        Debug.LogError("bad --= Channel:" + channelindex + "NearBarIndex:" + k + "NearNoteIndex:" + j);
                                        Debug.Break();
                                    }
                                }
                                m_channel[channelindex].m_bar[k].m_note[j].m_visible = false;
                                m_channel[channelindex].m_bar[k].m_note[j].m_judgevisible = false;
                                // A missed long-note start turns into a held note with m_longcheck
                                // cleared, so its hold cannot score.
                                if (m_channel[channelindex].m_bar[k].m_note[j].m_type == noteblock.Notetype.LONG_NOTE)
                                {
                                    m_channel[channelindex].m_bar[k].m_note[j].m_type = noteblock.Notetype.LONGMIDDLE_NOTE;
                                    m_channel[channelindex].m_bar[k].m_note[j].m_longcheck = false;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Key sounds are refreshed after the pruning above, so no note that was just hidden is
        // chosen.
        findnearnotesound();
        return true;
    }
}

/*
 * Represents one chart event and, during play, its note object. Notes in lanes covered by the
 * current key layout are spawned by makeobject as they near the judge line. processnote then
 * moves, stretches, fades and removes them each frame, and a long note is drawn as one body from
 * this note to nextnote. Events in other channels fire when the scroll position reaches them:
 * channel 4 sets the movie texture, channel 3 changes bpm, and out-of-lane events play a keysound.
 * m_visible marks an event that has not yet been spawned or fired.
 */
using System.Collections.Generic;
using UnityEngine;

public class noteblock
{
    /// <summary>
    /// Cleared when a missed note is reported through badjudge, so a note is counted as missed at
    /// most once.
    /// </summary>
    public bool m_judgevisible;
    public bool m_visible;
    /// <summary>
    /// When set on a note whose m_longnoteindex is above 0, processnote pins the note's drawn
    /// position to the judge line at 0.
    /// </summary>
    public bool m_longcheck;
    /// <summary>
    /// Its meaning depends on the channel: a sound key for preloadlist or the loader, a movie
    /// texture key on channel 4, or a bpmlist key on channel 3. A value of 0 spawns nothing.
    /// </summary>
    public int m_action;
    public int m_soundindex;
    public enum Notetype
    {
        NORMAL_NOTE,
        LONG_NOTE,
        LONGMIDDLE_NOTE,
        LONGEND_NOTE
    }
    public Notetype m_type;
    public float m_y;
    public int m_barindex;
    public int m_noteindex;
    /// <summary>
    /// Number of notes sharing this note's bar; m_noteindex / m_notecount is the note's fraction of
    /// the bar.
    /// </summary>
    public float m_notecount;
    public int m_longnoteindex;
    /// <summary>
    /// The spawned object, or null before spawning and after removal. makeobject does not spawn
    /// again while it is set.
    /// </summary>
    public GameObject m_note;
    /// <summary>
    /// Set on a long note's head to the note that ends its body. processnote sizes and removes the
    /// body based on it.
    /// </summary>
    public noteblock nextnote;
    public noteblock prevnote;

    public GameObject[] sobj;
    /// <summary>
    /// Spawns this note's GameObject once it is within barheight / speed of scrollpos. It does nothing
    /// for action 0, for a note already spawned or consumed, or for a lane outside the key layout.
    /// </summary>
    public void makeobject(int objindex, float scrollpos)
    {
        if(m_action == 0)
        {
            return;
        }
        if (!m_visible)
        {
            return;
        }
        if (m_note != null)
        {
            return;
        }
        // Lanes allowed per layout: 0 to 4 for FiveKeys_Auto, 0 to 5 for FiveKeys, 0 to 6 for
        // SevenKeys_Auto and 0 to 7 for SevenKeys. Other layouts are not range-checked.
        if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys_Auto)
        {
            if (objindex < 0 || objindex > 4)
            {
                return;
            }
        }
        else if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys)
        {
            if (objindex < 0 || objindex > 5)
            {
                return;
            }
        }
        else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys)
        {
            if (objindex < 0 || objindex > 7)
            {
                return;
            }
        }
        else if(gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys_Auto)
        {
            if (objindex < 0 || objindex > 6)
            {
                return;
            }
        }
        if (gameprocess.Instance == null)
        {
            m_y = m_barindex * 30 + m_noteindex * 30 / m_notecount;
        }
        else
        {
            // The position is the bar's start plus this note's share of the bar. Bar 2, note 1 of
            // 4, with height 30 gives 60 + 7.5 = 67.5.
            m_y = m_barindex * gameprocess.Instance.m_barheight + m_noteindex * gameprocess.Instance.m_barheight / m_notecount;
        }
        float pos = m_y - scrollpos;
        if (gameprocess.Instance != null)
        {
            if (pos > gameprocess.Instance.m_barheight / gamemanager.Instance.speed)
            {
                return;
            }
        }
        else
        {
            // Preview makes no objects, as there is no game to hold them.
            return;
        }
        if (m_type == Notetype.NORMAL_NOTE)
        {
            // Lane 0 passes 1 to createnote, and every other lane passes 0.
            int issound = 0;
            if (objindex == 0)
            {
                issound = 1;
            }
            m_note = gameprocess.Instance.createnote(new Vector3(gameprocess.Instance.m_turntable.judgelines[objindex].transform.position.x,
                gameprocess.Instance.m_turntable.judgelines[objindex].transform.position.y, pos), gameprocess.Instance.m_turntable.judgelines[objindex].localRotation,issound);

            m_note.transform.localScale = new Vector3(gameprocess.Instance.m_turntable.judgelines[objindex].transform.localScale.x,
                gameprocess.Instance.m_turntable.judgelines[objindex].transform.localScale.y, gameprocess.Instance.m_turntable.judgelines[objindex].transform.localScale.z);
            // The object is named after its channel number, which is the lane plus 11.
            m_note.name = (objindex + 11).ToString();
        }
       
        else
        {
            if (nextnote != null)
            {
                // The body is centred halfway between the head and tail offsets, and its length is
                // their gap plus the object's own y scale. A head at 5 and a tail at 20 give a
                // centre of 12.5 and a length of 15 plus that scale.
                nextnote.m_y = nextnote.m_barindex * gameprocess.Instance.m_barheight + nextnote.m_noteindex * gameprocess.Instance.m_barheight / nextnote.m_notecount;
                float nextpos = nextnote.m_y - scrollpos;
                m_y = m_barindex * gameprocess.Instance.m_barheight + m_noteindex * gameprocess.Instance.m_barheight / m_notecount;
                m_note = gameprocess.Instance.createnote(new Vector3(gameprocess.Instance.m_turntable.judgelines[objindex].transform.position.x,
                    gameprocess.Instance.m_turntable.judgelines[objindex].transform.position.y, (nextpos + pos) * 0.5f), gameprocess.Instance.m_turntable.judgelines[objindex].localRotation, 0);
                float mscale = Mathf.Abs(nextpos - pos) + m_note.transform.localScale.y;
                m_note.transform.localScale = new Vector3(m_note.transform.localScale.x,
                mscale, m_note.transform.localScale.z);
            }
        }
        // This is cleared even when no object was made, as for a long note without nextnote, so
        // the event is neither spawned nor fired again.
        m_visible = false;
    }
    /// <summary>
    /// Updates a spawned object's placement and lifetime. Then, while the event is still pending,
    /// it fires channel 4, channel 3 and out-of-lane events once the scroll position reaches them.
    /// </summary>
    public void processnote(int objindex,double scrollpos)
    {
        if (gameprocess.Instance == null)
        {
            m_y = m_barindex * 30 + m_noteindex * 30 / m_notecount;
        }
        else
        {
            m_y = m_barindex * gameprocess.Instance.m_barheight + m_noteindex * gameprocess.Instance.m_barheight / m_notecount;
        }
        // Removal allows a quarter bar height of slack. With height 30, a body is removed once its
        // tail is more than 7.5 behind the scroll position, and a single note once the note itself
        // is.
        if(m_note != null)
        {
            if(nextnote != null)
            {
                nextnote.m_y = nextnote.m_barindex * gameprocess.Instance.m_barheight + nextnote.m_noteindex * gameprocess.Instance.m_barheight / nextnote.m_notecount;
                if(nextnote.m_y-(float)scrollpos < -gameprocess.Instance.m_barheight/4)
                {
                    
                    gameprocess.Instance.destroynote(m_note);
                    m_note = null;
                    return;
                }
            }
            else
            {
                
                if (m_y - (float)scrollpos < -gameprocess.Instance.m_barheight/4)
                {
                    // A single note that is still unjudged at this point counts as a miss.
                    if (m_judgevisible)
                    {
                        gameprocess.Instance.badjudge();
                        m_judgevisible = false;
                    }
                    gameprocess.Instance.destroynote(m_note);
                    m_note = null;

                }
            }
            // These are the same per-layout lane limits as in makeobject. An out-of-range lane
            // leaves the object unmoved and also skips the trigger code below.
            if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys_Auto)
            {
                if (objindex < 0 || objindex > 4)
                {
                    return;
                }
            }
            else if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys)
            {
                if (objindex < 0 || objindex > 5)
                {
                    return;
                }
            }
            else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys)
            {
                if (objindex < 0 || objindex > 7)
                {
                    return;
                }
            }
            else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys_Auto)
            {
                if (objindex < 0 || objindex > 6)
                {
                    return;
                }
            }
            float notepos = m_y + m_longnoteindex * gameprocess.Instance.m_barheight / 16-(float)scrollpos;
            if (m_longnoteindex > 0 && m_longcheck)
            {
                if(notepos != 0)
                {
                    notepos = 0;
                }
            }
            float headpos = notepos;
            if (nextnote != null)
            {
                // tailpos is the tail's offset from the head. The body is dropped once the tail
                // falls more than one lane thickness below the head.
                float tailpos = nextnote.m_y - (float)scrollpos - headpos;
                // The body is centred between the head's drawn offset and the tail's offset, and
                // stretched over their gap plus one lane thickness. A head at 0 and a tail at 10
                // with thickness 1 give a centre of 5 and a length of 11.
                notepos = (notepos + (nextnote.m_y-(float)scrollpos)) * 0.5f;
                
                if (tailpos + gameprocess.Instance.m_turntable.judgelines[objindex].transform.localScale.y < 0)
                {
                    gameprocess.Instance.destroynote(m_note);
                    m_note = null;
                    return;
                }
                float mscale = Mathf.Abs(tailpos + gameprocess.Instance.m_turntable.judgelines[objindex].transform.localScale.y);

                m_note.transform.localScale = new Vector3(m_note.transform.localScale.x,
                mscale, m_note.transform.localScale.z);
            }
            if (m_note != null)
            {
                m_note.transform.position = new Vector3(gameprocess.Instance.m_turntable.judgelines[objindex].transform.position.x,
                    gameprocess.Instance.m_turntable.judgelines[objindex].transform.position.y, notepos);
                // Fade-in alpha is the offset divided by 20, capped at 1, so a note at offset 10
                // is half opaque. Fade-out uses 1 minus that value, and when both options are on,
                // fade-out is the one applied.
                if (gamemanager.Instance.gameplayoption["fadein"])
                {
                    float alpha = notepos / 20;
                    if (alpha > 1)
                    {
                        alpha = 1f;
                    }
                    m_note.GetComponent<MeshRenderer>().material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, alpha));
                }
                if (gamemanager.Instance.gameplayoption["fadeout"])
                {
                    float alpha = notepos / 20;
                    if (alpha > 1)
                    {
                        alpha = 1f;
                    }
                    alpha = 1 - alpha;
                    m_note.GetComponent<MeshRenderer>().material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, alpha));
                }
            }
        }
        // Below this point only pending events are handled, since a spawned note has already
        // cleared m_visible.
        if (!m_visible)
        {
            return;
        }
        if (gameprocess.Instance != null)
        {
            // Channel 4 events set the movie texture from m_action when they reach 0, but only if
            // the BGA option is chosen.
            if (objindex+11 == 4)
            {
                if (m_y - (float)scrollpos <= 0)
                {
                    if(gamemanager.Instance.bgaoption == gamemanager.BgaOption.BGA)
                    {
                        testmovie.Instance.settexture(m_action);
                    }
                }
                return;
            }
            else if(objindex + 11 == 3)
            {
                // Channel 3 sets m_currentbpm to the key m_action, and leaves it as it is when
                // bpmlist holds 0 for that key (a "00" cell).
                if(m_y - (float)scrollpos <= 0)
                {
                    if (gameprocess.Instance.m_loader.bpmlist[m_action] != 0)
                    {
                        gameprocess.Instance.m_loader.m_currentbpm = m_action;
                    }
                }
                return;
            }
        }

        // Preview looks up m_action in the chart's preload list and plays the named sound,
        // creating and caching a soundclip on first use.
        if (gameprocess.Instance == null)
        {
            if (m_y - (float)scrollpos <= 0)
            {
                if (gamemanager.Instance.preloadlist[gamemanager.Instance.bmsfilename].m_loadlist.TryGetValue(m_action, out string value))
                {
                    if (gamemanager.Instance.soundlist == null)
                    {
                        gamemanager.Instance.soundlist = new Dictionary<string, soundclip>();
                    }
                    if (gamemanager.Instance.soundlist.TryGetValue(value, out soundclip sc))
                    {

                        sc.play();
                    }
                    else
                    {
                        gamemanager.Instance.soundlist[value] = new soundclip(value);

                        gamemanager.Instance.soundlist[value].play();
                    }
                }
                m_visible = false;
            }
        }
        else
        {
            // In play, only events in channels outside the layout's lanes play a sound here,
            // through the loader, once they reach the scroll position. Clearing m_visible limits
            // each to one play.
            if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys_Auto)
            {
                if (objindex < 0 || objindex > 4)
                {
                    if (m_y - (float)scrollpos <= 0)
                    {
                        gameprocess.Instance.m_loader.play(m_action);
                        m_visible = false;
                    }
                }
            }
            else if (gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys)
            {
                if (objindex < 0 || objindex > 5)
                {
                    if (m_y - (float)scrollpos <= 0)
                    {
                        gameprocess.Instance.m_loader.play(m_action);
                        m_visible = false;
                    }
                }
            }
            else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys)
            {
                if (objindex < 0 || objindex > 7)
                {
                    if (m_y - (float)scrollpos <= 0)
                    {
                        gameprocess.Instance.m_loader.play(m_action);
                        m_visible = false;
                    }
                }
            }
            else if (gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys_Auto)
            {
                if (objindex < 0 || objindex > 6)
                {
                    if (m_y - (float)scrollpos <= 0)
                    {
                        gameprocess.Instance.m_loader.play(m_action);
                        m_visible = false;
                    }
                }
            }


        }
    }
}

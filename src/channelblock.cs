/*
 * Drives one chart channel's bars each frame. The lane index passed to bars and notes is the
 * channel number minus 11, so channel 11 is lane 0 and channels below 11 give negative indexes. A
 * bar is handled only while it is visible. It is shown again once it comes within two bar heights
 * behind the scroll position, and hidden once it falls further behind. In preview, a hidden bar is
 * never shown again.
 */
using System.Collections.Generic;
using UnityEngine;

public class channelblock
{
    public int m_channel;
    public List<barblock> m_bar;
    public channelblock()
    {
        m_bar = new List<barblock>();
    }
    public void makeobject()
    {
        for (int i = 0; i < m_bar.Count; i++)
        {
            m_bar[i].makeobject( m_channel - 11,m_channel);
        }
    }
    public void destroy()
    {
        for (int i = 0; i < m_bar.Count; i++)
        {
            m_bar[i].destroy();
            m_bar[i].m_note.Clear();
        }
        m_bar.Clear();
    }
    /// <summary>
    /// Called every frame with the current scroll position.
    /// </summary>
    public void processnote(double scrollpos)
    {
        for (int i = 0; i < m_bar.Count; i++)
        {
            
            // Example with height 30: bar 3 starts at 90, and at scroll 160 its offset is -70.
            // That is below -60, so the bar stays hidden.
            if (!m_bar[i].m_visible)
            {
                if (gameprocess.Instance != null)
                {
                    m_bar[i].m_y = m_bar[i].m_index * gameprocess.Instance.m_barheight;
                    double barpos = m_bar[i].m_y - scrollpos;
                    if (barpos < -gameprocess.Instance.m_barheight*2)
                    {
                        
                        continue;
                    }
                    m_bar[i].m_visible = true;
                }
                else
                {
                    continue;
                }
            }
            if (gameprocess.Instance != null)
            {
                m_bar[i].m_y = m_bar[i].m_index * gameprocess.Instance.m_barheight;
                double barpos = m_bar[i].m_y - scrollpos;
                // Notes spawn only within barheight / speed of scrollpos; beyond that they are only
                // updated. Height 30 and speed 2 give 15.
                if (barpos < gameprocess.Instance.m_barheight/gamemanager.Instance.speed)
                {
                    m_bar[i].makeobject(m_channel - 11, (float)scrollpos);
                }
                else
                {
                    m_bar[i].processnote(m_channel - 11, (float)scrollpos);
                }
                if (barpos < -gameprocess.Instance.m_barheight*2)
                {
                    // Before the bar is hidden, each note whose next note is still within half a
                    // bar height behind the scroll position is appended to the following bar's
                    // list. This way a long note body that began here keeps being updated there.
                    foreach (noteblock nb in m_bar[i].m_note)
                    {
                        if (nb.nextnote != null)
                        {
                            if (nb.nextnote.m_y-scrollpos > -gameprocess.Instance.m_barheight*0.5f)
                            {
                                if (m_bar.Count > i + 1)
                                {
                                    m_bar[i+1].m_note.Add(nb);
                                }
                            }
                        }
                    }
                    m_bar[i].m_visible = false;
                }
            }
            else
            {
                m_bar[i].m_y = m_bar[i].m_index * 30;
                double barpos = m_bar[i].m_y - scrollpos;
                m_bar[i].processnote(m_channel - 11, (float)scrollpos);
                // Preview hides a bar once its whole 30-unit span is behind the scroll position.
                if (barpos+30 < 0)
                {
                    m_bar[i].m_visible = false;
                }
            }
        }
    }
}

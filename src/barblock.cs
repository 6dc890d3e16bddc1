/*
 * Holds one bar's notes and spaces them evenly inside it. The bar index times the bar height gives
 * the bar's start, and each note is offset by its share of the bar. The bar height comes from
 * gameprocess when it exists and is 30 otherwise, which is the preview case. The spawn, update and
 * destroy calls pass straight through to each noteblock.
 */
using System.Collections.Generic;
using UnityEngine;

public class barblock
{
    public int m_index;
    public bool m_visible;
    public float m_y;
    public List<noteblock> m_note;
    public barblock()
    {
        m_note = new List<noteblock>();
    }
    public void regulnotepos()
    {
        if (gameprocess.Instance == null)
        {
            m_y = m_index * 30;
        }
        else
        {
            m_y = m_index * gameprocess.Instance.m_barheight;
        }
        int i;
        // Kept as a float so the offset division is not an integer division. With height 30 and 4
        // notes, the offsets are 0, 7.5, 15 and 22.5.
        float notecount = m_note.Count;
        for (i = 0; i < m_note.Count; i++)
        {
            m_note[i].m_noteindex = i;
            m_note[i].m_notecount = notecount;
            m_note[i].m_barindex = m_index;
            if (gameprocess.Instance == null) // use for preview
            {
                m_note[i].m_y = m_y+ i* 30f / m_note.Count;
            }
            else
            {
                m_note[i].m_y = m_y + m_note[i].m_noteindex * gameprocess.Instance.m_barheight / m_note[i].m_notecount;
            }
           
        }
    }
    public void makeobject(int objindex, float scrollpos)
    {
        if (gameprocess.Instance == null)
        {
            m_y = m_index * 30;
        }
        else
        {
            m_y = m_index * gameprocess.Instance.m_barheight;
        }
        for (int i = 0; i < m_note.Count; i++)
        {            
            // Each note is updated right after its spawn attempt, in the same call.
            m_note[i].makeobject(objindex,scrollpos);
            m_note[i].processnote(objindex,scrollpos);
        }

    }
    public void processnote(int objindex,float scrollpos)
    {
        for (int i = 0; i < m_note.Count; i++)
        {
            m_note[i].processnote(objindex, scrollpos);
        }
    }
    /// <summary>
    /// Removes the spawned objects through gameprocess and then empties the note list.
    /// </summary>
    public void destroy()
    {
        for (int i = 0; i < m_note.Count; i++)
        {
            if (m_note[i].m_note != null)
            {
                gameprocess.Instance.destroynote(m_note[i].m_note);
            }
        }
        m_note.Clear();
    }
}

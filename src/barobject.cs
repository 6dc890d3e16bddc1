/*
 * Moves a bar marker along z using the loaded chart's bpm and elapsed time, and destroys it once
 * its position reaches zero, except for bar 0.
 */
using UnityEngine;

public class barobject : MonoBehaviour
{
    public int barindex;
    private void Update()
    {
        if (gameprocess.Instance.m_loader == null)
        {
            return;
        }
        // 240000 / bpm is the length of four beats in milliseconds, so 120 bpm gives a bar of 2
        // after the division by 1000.
        double bartime = 240000f / gameprocess.Instance.m_loader.m_bpm / 1000f;
        double barmove = gameprocess.Instance.m_loader.m_time / bartime * gameprocess.Instance.m_barheight;
        float ypos = barindex * gameprocess.Instance.m_barheight - (float)barmove + 0.35f;
        transform.position = new Vector3(0, 0, ypos);
        if(barindex == 0)
        {
            return;
        }
        if (ypos <= 0)
        {
            Destroy(gameObject);
        }
    }
    
}

// Stand-in for the NGUI widgets: labels, textures, inputs, toggles, scroll views, panels and the root,
// as plain data; a click flips a toggle, or turns on a toggle of a group and its siblings of that group off.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
}

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
}

public class UIInput : MonoBehaviour
{
    public string value = "";
}

public class UIToggle : MonoBehaviour
{
    public bool value;
    public int group;
    void OnClick()
    {
        if (group == 0) { value = !value; return; }
        Transform parent = transform.parent;
        for (int i = 0; i < parent.childCount; i++)
        {
            UIToggle other = parent.GetChild(i).GetComponent<UIToggle>();
            if (other != null && other.group == group) other.value = false;
        }
        value = true;
    }
}

public class UIScrollView : MonoBehaviour
{
    public void ResetPosition() { }
}

public class UIPanel : MonoBehaviour
{
    public float width, height;
}

public class UIRoot : MonoBehaviour
{
    public int manualWidth;
}

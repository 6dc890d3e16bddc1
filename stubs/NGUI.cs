// Stand-in for the NGUI widgets: labels, textures, inputs, toggles, scroll views, panels and the root,
// as plain data; a click flips a toggle.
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
    void OnClick() { value = !value; }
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

/*
 * Closes the popup and shows the name input panel again.
 */
using UnityEngine;

public class inputpopupbutton : MonoBehaviour {

	void OnClick()
	{
		uiroot.Instance.transform.FindChild("Sprite/input").gameObject.SetActive(true);
		uiroot.Instance.transform.FindChild("Sprite/popup").gameObject.SetActive(false);
	}
}

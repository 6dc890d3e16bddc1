/*
 * Hides the option panel under the UI root when clicked.
 */
using UnityEngine;

public class optionokbutton : MonoBehaviour {

	void OnClick()
	{
		uiroot.Instance.transform.FindChild("option").gameObject.SetActive(false);
	}
}

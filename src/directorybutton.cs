using UnityEngine;
using NAsoft_EasyFlow;

public class directorybutton : MonoBehaviour {

	public string directory;

	void OnClick()
	{
		// Picks this folder the way selectmusic.Start picks the first one.
		EasyFlow.Instance.stopeed = true;
		uiroot.Instance.transform.FindChild("CoverFlow").gameObject.SetActive(false);
		uiroot.Instance.transform.FindChild("panel/Center/Info").gameObject.SetActive(false);
		EasyFlow.Instance.currentpath = Application.persistentDataPath+"/"+directory;
		StartCoroutine(EasyFlow.Instance.findpath());
	}
}

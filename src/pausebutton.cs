/*
 * Pauses through the game process when one exists, or else shows the pause menu directly.
 */
using UnityEngine;

public class pausebutton : MonoBehaviour {

	void OnClick()
	{
		if(gameprocess.Instance == null)
		{
			//여기서 화면이 나와야함.
			uiroot.Instance.transform.FindChild("gamemode/center/Pausemenu").gameObject.SetActive(true);
		}
		else
		{
			gameprocess.Instance.setpause();
		}
	}
}

/*
 * Submits the typed name and handles the server's reply. OnClick shows a waiting popup, stores the
 * name on the game manager, subscribes OnCompletedInit to completed and calls sendinit. A first
 * reply line of "Fail" reports the name is taken; "SUCCESS" keeps the second line as the user name
 * and loads the music selection scene.
 */
using UnityEngine;

public class inputnameok : MonoBehaviour {

	public UIInput input;

	public void OnCompletedInit(string text)
	{
		string[] textarray = text.Split(new char[]{'\n'},System.StringSplitOptions.RemoveEmptyEntries);
		if(textarray[0] == "Fail")
		{
			uiroot.Instance.transform.FindChild("Sprite/popup/Label").GetComponent<UILabel>().text = "already exists.";
			uiroot.Instance.transform.FindChild("Sprite/popup/Button").gameObject.SetActive(true);
		}
		else if(textarray[0] == "SUCCESS")
		{
			gamemanager.Instance.username = textarray[1];
			Destroy(uiroot.Instance.gameObject);
			Application.LoadLevel("selectmusic");
		}
		// Unsubscribing after every reply, recognized or not, keeps repeated clicks from stacking
		// handlers.
		gamemanager.Instance.completed -= this.OnCompletedInit;
	}
	void OnClick()
	{
		// An empty name sends nothing and leaves the input panel showing.
		if(uiroot.Instance.transform.FindChild("Sprite/input/Input").GetComponent<UIInput>().value.Length == 0)
		{
			return;
		}

		// Hiding the parent stops a second submit while a reply is pending.
		transform.parent.gameObject.SetActive(false);
		uiroot.Instance.transform.FindChild("Sprite/popup/Label").GetComponent<UILabel>().text = "Wait.";
		uiroot.Instance.transform.FindChild("Sprite/popup").gameObject.SetActive(true);
		uiroot.Instance.transform.FindChild("Sprite/popup/Button").gameObject.SetActive(false);
		gamemanager.Instance.username = uiroot.Instance.transform.FindChild("Sprite/input/Input").GetComponent<UIInput>().value;
		gamemanager.Instance.completed += this.OnCompletedInit;
		gamemanager.Instance.sendinit();
	}
}

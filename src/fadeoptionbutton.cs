using UnityEngine;

public class fadeoptionbutton : MonoBehaviour {

	/// <summary>
	/// Cycles off, fade in, fade out.
	/// </summary>
	void OnClick()
	{
		if(gamemanager.Instance.gameplayoption["fadein"])
		{
			gamemanager.Instance.gameplayoption["fadein"] = false;
			gamemanager.Instance.gameplayoption["fadeout"] = true;
		}
		else if(gamemanager.Instance.gameplayoption["fadeout"])
		{
			gamemanager.Instance.gameplayoption["fadeout"] = false;
		}
		else
		{
			gamemanager.Instance.gameplayoption["fadein"] = true;
		}
		setobject();
	}

	/// <summary>
	/// Shows the child off, fadein or fadeout that is in force.
	/// </summary>
	public void setobject()
	{
		bool fadein = gamemanager.Instance.gameplayoption["fadein"];
		bool fadeout = gamemanager.Instance.gameplayoption["fadeout"];
		transform.FindChild("off").gameObject.SetActive(!fadein && !fadeout);
		transform.FindChild("fadein").gameObject.SetActive(fadein);
		transform.FindChild("fadeout").gameObject.SetActive(!fadein && fadeout);
	}
}

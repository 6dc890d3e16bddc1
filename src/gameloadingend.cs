/*
 * Shows the current cover on the loading panel, hides the cover flow, frees cached textures,
 * copies the option toggles into the manager and starts the game.
 */
using UnityEngine;

public class gameloadingend : MonoBehaviour {



	public void GameLoadingEnd () {
		uiroot.Instance.transform.FindChild("loadingpanel/Title").GetComponent<UITexture>().mainTexture = gamemanager.Instance.currentCover;
		uiroot.Instance.transform.FindChild("loadingpanel/Title").gameObject.SetActive(true);
		uiroot.Instance.transform.FindChild("CoverFlow").gameObject.SetActive(false);
		
		// Destroys every cached texture except the shown cover and the placeholder; startgame then
		// clears the dictionary.
		foreach (Texture2D texture2d in gamemanager.Instance.texturelist.Values) {
			if(texture2d != gamemanager.Instance.currentCover && texture2d != gamemanager.Instance.nofiletexture) {
				Destroy (texture2d);
			}
		}

		// These toggles must be read before startgame, whose coroutine destroys the panel that
		// holds them.
		gamemanager.Instance.gameplayoption["wave"] = uiroot.Instance.transform.FindChild("panel/buttons/LeftBottom/gameoption/Wave").GetComponent<UIToggle>().value;
		gamemanager.Instance.gameplayoption["random"] = uiroot.Instance.transform.FindChild("panel/buttons/LeftBottom/gameoption/Random").GetComponent<UIToggle>().value;
		gamemanager.Instance.startgame ();
	}
}

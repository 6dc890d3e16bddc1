/*
 * Builds the music selection screen. Each subfolder of the persistent data path becomes a toggle
 * button in the grid. The first folder is selected when no chart path is stored, or else the
 * folder matching the stored path, and EasyFlow searches it. Panels switch by whether any folder
 * exists, a looping background movie starts, and labels are filled from game manager settings.
 * Each frame Update runs processnote on the chosen chart's preloaded data.
 */
using UnityEngine;
using System.IO;
using System;
using NAsoft_EasyFlow;

public class selectmusic : MonoBehaviour {

	public Transform grid;
	VideoDecoder backmovie;
	/// <summary>
	/// Without a game manager the scene is left for the start scene, which sets one up.
	/// </summary>
	void OnEnable()
	{
		if(gamemanager.Instance == null)
		{
			Application.LoadLevel("start");
			return;
		}
	}
	// Use this for initialization
	void Start () {
		// Without a game manager the start scene is on its way; OnEnable asked for it.
		if(gamemanager.Instance == null) {return;}
	
		EasyFlow.Instance.stopeed = true;

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		DisableSystemUI.DisableNavUI();
		string[] directorys = Directory.GetDirectories(Application.persistentDataPath);
		GameObject dirtemplete = Resources.Load("ui/directory") as GameObject;
		char[] splitpath = {'\\','/'};
		for(int i = 0; i < directorys.Length;i++)
		{
			GameObject go = Instantiate(dirtemplete) as GameObject;
			// Directories come back as full paths; the last segment is the folder name, e.g.
			// "a/b/songs" gives "songs".
			string[] temp = directorys[i].Split(splitpath,System.StringSplitOptions.RemoveEmptyEntries);
			go.transform.FindChild("Label").GetComponent<UILabel>().text = temp[temp.Length-1];
			go.GetComponent<directorybutton>().directory = temp[temp.Length-1];
			go.transform.parent = grid;
			go.transform.localScale = new Vector3(1,1,1);
			// With no stored chart path the first folder is chosen, and cover flow and info stay
			// hidden until the search fills them.
			if(gamemanager.Instance.bmspath == null || gamemanager.Instance.bmspath.Length == 0)
			{
				if(i == 0)
				{
					go.GetComponent<UIToggle>().value = true;
					uiroot.Instance.transform.FindChild("CoverFlow").gameObject.SetActive(false);
					uiroot.Instance.transform.FindChild("panel/Center/Info").gameObject.SetActive(false);
					EasyFlow.Instance.currentpath = Application.persistentDataPath+"/"+temp[temp.Length-1];
					StartCoroutine(EasyFlow.Instance.findpath());
				}
			}
			else
			{
				// Selection needs the stored path to equal the persistent path, a '/' and the
				// folder name exactly.
				if(gamemanager.Instance.bmspath == Application.persistentDataPath+"/"+temp[temp.Length-1])
				{
					go.GetComponent<UIToggle>().value = true;
					EasyFlow.Instance.currentpath = Application.persistentDataPath+"/"+temp[temp.Length-1];
					StartCoroutine(EasyFlow.Instance.findpath());
				}
			}
		}
		// Resets the scroll view after the buttons are added so the list starts at its top.
		grid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
		
		// With folders, the list and buttons show and the empty-folder label hides; with none, the
		// reverse.
		if(directorys.Length > 0)//검색하는 파일이 있음.
		{
			uiroot.Instance.transform.FindChild("panel/Left/Sprite").gameObject.SetActive(true);
			uiroot.Instance.transform.FindChild("panel/Center/Label").gameObject.SetActive(false);
			uiroot.Instance.transform.FindChild("panel/buttons").gameObject.SetActive(true);

		}
		else
		{
			uiroot.Instance.transform.FindChild("panel/Left/Sprite").gameObject.SetActive(false);
			uiroot.Instance.transform.FindChild("panel/Center/Label").gameObject.SetActive(true);
			uiroot.Instance.transform.FindChild("panel/buttons").gameObject.SetActive(false);
		}
		testmovie.Instance.LoadMovie(Application.persistentDataPath+"/Cosmic Lights.wmv");
		testmovie.Instance.decoder.loop = true;
		testmovie.Instance.Play();
		
		uiroot.Instance.transform.FindChild("panel/buttons/speedobj/speed").GetComponent<UILabel>().text = "x"+gamemanager.Instance.speed;
		uiroot.Instance.transform.FindChild("panel/buttons/LeftBottom/gameoption/Fade").GetComponent<fadeoptionbutton>().setobject();
		uiroot.Instance.transform.FindChild("panel/buttons/LeftBottom/gameoption/Wave").GetComponent<UIToggle>().value = gamemanager.Instance.gameplayoption["wave"];
		uiroot.Instance.transform.FindChild("panel/buttons/LeftBottom/gameoption/Random").GetComponent<UIToggle>().value = gamemanager.Instance.gameplayoption["random"];
		uiroot.Instance.transform.FindChild("panel/Left/Browse/path").GetComponent<UILabel>().text = Application.persistentDataPath;
		uiroot.Instance.transform.FindChild("panel/RightTop/username").GetComponent<UILabel>().text = gamemanager.Instance.username;
		uiroot.Instance.transform.FindChild("panel/RightTop/Label").GetComponent<UILabel>().text = "Ver "+gamemanager.Instance.version;
	}
	
	// Update is called once per frame
	void Update () {
		// Preview is skipped when sound preview is off or the chosen chart has no preloaded data.
		if(gamemanager.Instance == null) {return;}
		if(gamemanager.Instance.presoundoption == gamemanager.PreSoundOption.None){return;}
		if(gamemanager.Instance.preloadlist == null) { return;}
		if(!gamemanager.Instance.preloadlist.ContainsKey(gamemanager.Instance.bmsfilename)) {return;}
			gamemanager.Instance.preloadlist[gamemanager.Instance.bmsfilename].processnote();
	}
}

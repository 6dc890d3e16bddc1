/*
 * Loads the game mode UI at start and strips "(Clone)" so paths like gamemode/center/Pausemenu
 * resolve. It then parents it under the UI root at unit scale and shows the speed.
 */
using UnityEngine;

public class testmode : MonoBehaviour {


	void Start () {

		GameObject o = Resources.Load("ui/gamemode") as GameObject;
		o = Instantiate(o) as GameObject;
		o.name = o.name.Replace("(Clone)",string.Empty);
		o.transform.parent = uiroot.Instance.transform;
		o.transform.localScale = new Vector3(1,1,1);
		o.transform.FindChild("LeftTop/lefttopimg/speed").GetComponent<UILabel>().text = "x"+gamemanager.Instance.speed;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

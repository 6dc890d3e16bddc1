/*
 * Sets height to 1920 / screen width * screen height, e.g. 1080 on a 1920x1080 screen.
 */
using UnityEngine;

public class strechmovie : MonoBehaviour {

	// Use this for initialization
	void Start () {
		transform.localScale = new Vector3(transform.localScale.x,1920.0f / Screen.width * Screen.height,transform.localScale.z);
	}
}

/*
 * Keeps the uiroot that woke most recently as Instance. It is cleared only when that same uiroot
 * is destroyed.
 */
using UnityEngine;

public class uiroot : MonoBehaviour {

	private static uiroot msInstance = null;
	public static uiroot Instance {
		get { return msInstance;}
	}

	void Awake () {
		msInstance = this;
	}

	void OnDestroy () {
		if(msInstance == this)
			msInstance = null;
	}
}

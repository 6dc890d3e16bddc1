/*
 * Logs the panel's width scaled by its ratio to the root's manual width, and its height, each
 * frame, edit mode included.
 */
using UnityEngine;


[ExecuteInEditMode]
public class test : MonoBehaviour {


	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Debug.LogError("Width:"+GetComponent<UIPanel>().width*(GetComponent<UIPanel>().width/transform.parent.GetComponent<UIRoot>().manualWidth));
		Debug.LogError("height:"+GetComponent<UIPanel>().height);
	}
}

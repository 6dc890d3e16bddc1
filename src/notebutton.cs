using UnityEngine;

public class notebutton : MonoBehaviour {
	public float alpha;
	// Use this for initialization
	void Start () {
		alpha = 1;
	}
	// Update is called once per frame
	void Update () {
		// Fades from full alpha to zero in half a second, then stays at zero.
		alpha -= Time.deltaTime*2;
		if(alpha < 0)
		{
			alpha = 0;
		}
		GetComponent<MeshRenderer>().material.SetColor("_TintColor",new Color(1,1,1,alpha));
	}
}

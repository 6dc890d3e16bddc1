using UnityEngine;

public class note : MonoBehaviour {

	public float m_angle;
	// Use this for initialization
	void Start () {
		// The angle always starts at zero, whatever value the scene sets.
		m_angle = 0;
	}
	
	// Update is called once per frame
	void Update () {
	}
}

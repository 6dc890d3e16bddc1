using UnityEngine;

public class turntable : MonoBehaviour {

	/// <summary>
	/// One judge line per lane (0 is channel 11); a lane's notes are placed on its line.
	/// </summary>
	public Transform[] judgelines = new Transform[8];
}

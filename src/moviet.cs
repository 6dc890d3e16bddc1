/*
 * Plays a looping background movie from the persistent data folder at start, and each left click
 * alternates between disposing it and loading and playing it again.
 */
using UnityEngine;

public class moviet : MonoBehaviour {

	/// <summary>
	/// True while the movie is disposed, so the next click reloads it.
	/// </summary>
	public bool check;
	// Use this for initialization
	void Start () {
		Debug.Log("After gc: " + System.GC.GetTotalMemory(false));
		testmovie.Instance.LoadMovie(Application.persistentDataPath+"/Cosmic Lights.wmv");
		testmovie.Instance.decoder.loop = true;
		testmovie.Instance.Play();
		check = false;
	}
	// Update is called once per frame
	void Update () {
		if(Input.GetMouseButtonDown(0))
		{
			if(!check)
			{
				testmovie.Instance.dispose();
				check = true;
			}
			else
			{
				testmovie.Instance.LoadMovie(Application.persistentDataPath+"/Cosmic Lights.wmv");
				testmovie.Instance.decoder.loop = true;
				testmovie.Instance.Play();
				check = false;
			}
		}
	}
}

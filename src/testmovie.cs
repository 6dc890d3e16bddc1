using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Plays the background movie, or shows the chart's BGA images, on the child screen.
/// </summary>
public class testmovie : MonoBehaviour {

	public VideoDecoder decoder;
	List<Texture2D> m_textures = new List<Texture2D>();
	Transform screen;

	private static testmovie msInstance = null;
	public static testmovie Instance {
		get { return msInstance;}
	}

	void Awake () {
		msInstance = this;
		screen = transform.FindChild("screen");
	}

	void OnDestroy () {
		dispose();
		foreach(Texture2D texture in m_textures)
			Destroy(texture);
		if(msInstance == this)
			msInstance = null;
	}

	public void LoadMovie(string path)
	{
		dispose();
		decoder = new VideoDecoder();
		if(!decoder.open(path))
			Debug.LogError("No movie:"+path);
	}

	public void Play()
	{
		if(decoder == null) {return;}
		decoder.play();
		screen.gameObject.SetActive(true);
	}

	public void dispose()
	{
		if(decoder == null) {return;}
		decoder.dispose();
		decoder = null;
	}

	/// <summary>
	/// The image becomes the next BGA image; a missing file keeps its number with a blank image.
	/// </summary>
	public void loadtexture(string path)
	{
		Texture2D texture = new Texture2D(2,2);
		if(File.Exists(path))
			texture.LoadImage(File.ReadAllBytes(path));
		texture.name = Path.GetFileName(path);
		m_textures.Add(texture);
	}

	public void settexture(int index)
	{
		if(index < 0 || index >= m_textures.Count) {return;}
		settexture(m_textures[index]);
	}

	public void settexture(Texture2D texture)
	{
		screen.gameObject.SetActive(true);
		screen.GetComponent<MeshRenderer>().material.mainTexture = texture;
	}
}

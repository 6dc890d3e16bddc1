using UnityEngine;
using System.Collections;
using System.IO;

public class start : MonoBehaviour {

	public enum UpdateProcess{
		VERSIONCHECK,
		VERSIONCHECKED,
		BACKFILECOPY,
		STOREWAIT,
		SENDFIRSTCHECK
	};
	public UpdateProcess process;
	public UILabel label;
	/// <summary>
	/// Copies the background movie out of the APK assets, then does the same server check as the
	/// usual path.
	/// </summary>
	IEnumerator ttload(string path)
	{
		yield return null;
		WWW ww = new WWW(path);
		yield return ww;
		// After yield return ww this loop ends at once; if the download is not done, it blocks the
		// main thread.
		do{
		}while(!ww.isDone);
		if(ww.error != null)
		{
			Debug.LogError("Error:"+ww.error);
		}
		else
		{
			Debug.LogError("Found:"+path);
			// Only a finished copy is written, so a failed one is tried again on the next launch.
			File.WriteAllBytes(Application.persistentDataPath+"/Cosmic Lights.wmv",ww.bytes);
		}

		
		gamemanager.Instance.completed += OnCompleted;
		gamemanager.Instance.sendcheckdata();
		yield return null;
	}
	IEnumerator checkversion()
	{
		string url = "http://www.bmsplayer-updates.example/games/bmsplayer/version-android.txt";
		WWW www = new WWW(url);
		yield return www;
		if(string.IsNullOrEmpty(www.error))
		{
			string versionstring = www.text;
			www.Dispose();
			// The version is read with a '.' decimal point on any device; a text that is not a
			// number, like a failed request, skips the update prompt.
			if(float.TryParse(versionstring, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float serverversion) && serverversion > gamemanager.Instance.version)
			{
				process = UpdateProcess.STOREWAIT;
				label.gameObject.SetActive(true);
			}
			else
			{
				process = UpdateProcess.VERSIONCHECKED;
			}
		}
		else
		{
			process = UpdateProcess.VERSIONCHECKED;
		}
	}
	void Start () {
		process = UpdateProcess.VERSIONCHECK;
		StartCoroutine(checkversion());
	}

	public void OnCompleted(string text)
	{
		string[] textarray = text.Split(new char[]{'\n'},System.StringSplitOptions.RemoveEmptyEntries);
		gamemanager.Instance.completed -= this.OnCompleted;
		// Any reply other than SUCCESS sends the player to name registration.
		if(textarray[0] == "SUCCESS")
		{
			gamemanager.Instance.username = textarray[1];
			Application.LoadLevel("selectmusic");
		}
		else
		{
			//이름 설정으로 넘어가주면됨.
			Application.LoadLevel("firstconnect");
		}
	}
	// Update is called once per frame
	void Update () {
		// Once the version is checked, the movie is copied from the APK if missing, then the
		// server check runs.
		if(process == UpdateProcess.VERSIONCHECKED)
		{
			if(File.Exists(Application.persistentDataPath+"/Cosmic Lights.wmv"))
			{
				process = UpdateProcess.SENDFIRSTCHECK;
				gamemanager.Instance.completed += OnCompleted;
				gamemanager.Instance.sendcheckdata();
			}
			else
			{
				process = UpdateProcess.BACKFILECOPY;
				//파일을 가져와야함.
				string path = "file://"+Application.dataPath+"/StreamingAssets/";
				// This overwrites the line above; on Android, StreamingAssets sits inside the jar.
				path = "jar:file://"+Application.dataPath+"!/assets/";
				
				StartCoroutine(ttload(path+"Cosmic Lights.wmv"));
			}
		}
		else if(process == UpdateProcess.STOREWAIT)
		{
			if(Input.GetMouseButtonDown(0))
			{
				Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.bmsplayer");
				Application.Quit();
			}
		}
	}
}

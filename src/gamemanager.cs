/*
 * Keeps one manager alive across scene loads to hold play settings, per-song caches of textures,
 * preload data and sounds, and the FMOD system. OnEnable sets it up once, reading saved settings
 * from PlayerPrefs over defaults; FixedUpdate pumps FMOD until OnDisable closes it. loadsound
 * builds FMOD sounds from files under bmspath, and startgame tears down the menu and loads the
 * gameplay scene asynchronously. Each request method runs a coroutine that waits for an HTTP reply
 * and passes its text to the shared completed event.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;


public class gamemanager : MonoBehaviour {
	public enum KeyType {
		FiveKeys,
		FiveKeys_Auto,
		SevenKeys,
		SevenKeys_Auto,
		TenKeys,
		FourteenKeys}
    ;

    public enum BgaOption
    {
        BGA,
        Cover,
        None
    }

    public enum PreSoundOption
    {
        Once,
        Repeat,
        None
    }

    /// <summary>
    /// Name-keyed cache; gameloadingend destroys its textures before startgame clears it.
    /// </summary>
    public Dictionary<string, Texture2D> texturelist;
    public Dictionary<string, preloaddata> preloadlist;
    public Dictionary<string, soundclip> soundlist;
    public float version = 0.0f;
	public string bmsfilename = "";
	public string bmspath;
	public float speed = 1.0f;
	public FMOD.System system = null;
	public Texture2D nofiletexture = null;
	public Texture2D currentCover = null;
	/// <summary>
	/// Sent with the rank request to identify the chart.
	/// </summary>
	public int currentcrc = 0;
    public Dictionary<string, bool> gameplayoption;	
    public BgaOption bgaoption;
    public PreSoundOption presoundoption;
    public int targetframe;
    public KeyType keytype;

    public string uuid = "";
    public string username = "";
	
	/// <summary>
	/// Set only by the first instance's OnEnable; later instances leave it untouched.
	/// </summary>
	private static gamemanager msInstance = null;
	public static gamemanager Instance {
		get { return msInstance;}
	}
		
	/// <summary>
	/// Returns null when the FMOD system is missing or no candidate file exists.
	/// </summary>
	public FMOD.Sound loadsound(string filename)
	{
		if(system == null)
			return null;

		string []exts = {"ogg", "wav", "mp3"};
		string tmpname = filename;
		// Drops the last three characters as the extension, so "kick.wav" becomes "kick." and
		// "kick.ogg" is tried first, then wav, then mp3; names of three characters or fewer get an
		// extension appended directly.
		if(filename.Length > 3)
			tmpname = filename.Substring(0, filename.Length - 3);
		
		for(int i=0;i<exts.Length;i++)
		{
			filename = tmpname + exts[i];
			if(File.Exists(Instance.bmspath+"/"+filename) == false)
				continue;
						
			byte[] data = File.ReadAllBytes(Instance.bmspath+"/"+filename);
			
			if(data.Length < 0)
				continue;
			
			FMOD.CREATESOUNDEXINFO exinfo = new FMOD.CREATESOUNDEXINFO();
			exinfo.length = (uint)data.Length;
			exinfo.format = FMOD.SOUND_FORMAT.PCMFLOAT;
			
			FMOD.Sound sound = null;
			// OPENMEMORY makes FMOD read the sound from the byte array, with exinfo.length giving
			// its size; only the first existing candidate is loaded.
			ERRCHECK(system.createSound(data, FMOD.MODE.OPENMEMORY | FMOD.MODE._2D | FMOD.MODE.LOOP_OFF, ref exinfo, ref sound));
			GC.Collect ();
			return sound;
		}
		
		return null;
	}
	

	
	IEnumerator _startgame()
	{
		testmovie.Instance.dispose();
		Destroy(uiroot.Instance.transform.FindChild("panel").gameObject);
		GC.Collect();
		AsyncOperation async = Application.LoadLevelAsync("gamemode");
		while (!async.isDone)
			yield return null;
		
		yield return null;
	}

    public delegate void OnDataCompleted(String data);

    public event OnDataCompleted completed;
	
	public void startgame()
	{
		testmovie.Instance.dispose();
		texturelist.Clear();
		// Throws if the current file has no preload entry.
		preloadlist[Instance.bmsfilename].loadedsound =false;
		if(soundlist != null)
			foreach (soundclip c in soundlist.Values)
				c.stop ();
		// The coroutine disposes the movie, destroys the menu panel and yields until the gamemode
		// scene finishes loading.
		StartCoroutine(_startgame());

		if(Advertisement.isReady())
		{
			Debug.LogError("Ready");
			Advertisement.Show();
		}
	}
		
	void ERRCHECK(FMOD.RESULT result)
	{
		if (result != FMOD.RESULT.OK)
			Debug.LogError("FMOD error! " + result + " - " + FMOD.Error.String(result));
	}
	
	void OnDisable()
	{
        if (system != null)
        {
            system.close();
            system.release();
        }
	}
	
	void OnEnable()
	{
		// Only the first instance initializes; a later OnEnable with the singleton already set
		// does nothing.
		if(msInstance == null)
		{
			Advertisement.Initialize("UNITY_ADS_GAME_ID");

			bgaoption = BgaOption.BGA;
            presoundoption = PreSoundOption.Once;
			
			targetframe = 30;
			// Saved values override the defaults of 30 frames per second, BGA shown and one
			// pre-sound play.
			if(PlayerPrefs.HasKey("TargetFrame"))
				targetframe = PlayerPrefs.GetInt("TargetFrame");

			if(PlayerPrefs.HasKey("BgaOption"))
				bgaoption = (BgaOption)PlayerPrefs.GetInt("BgaOption");

            if(PlayerPrefs.HasKey("PreSoundOption"))
                presoundoption = (PreSoundOption)PlayerPrefs.GetInt("PreSoundOption");

			Application.targetFrameRate = targetframe;
			gameplayoption = new Dictionary<string, bool>();
			gameplayoption["random"] = false;
			gameplayoption["wave"] = false;
			gameplayoption["fadein"] = false;
			gameplayoption["fadeout"] = false; 
			
			ERRCHECK(FMOD.Factory.System_Create(ref system));
			
			if(system != null)
				ERRCHECK(system.init(64, FMOD.INITFLAGS.NORMAL, (IntPtr)0));
			else Debug.LogError("Error Init");

            uuid = SystemInfo.deviceUniqueIdentifier;
			
			speed=1.0f;
			
			Application.runInBackground = true;
			msInstance = this;
			texturelist = new Dictionary<string, Texture2D>();
			preloadlist = new Dictionary<string, preloaddata>();

			
			// Keeps the manager, its caches and the FMOD system alive through scene loads such as
			// the switch to gamemode.
			DontDestroyOnLoad(this.gameObject);
		}
	}

    IEnumerator sendinitdata()
    {
        WWW www;

        if (username.Length > 0)
        {
            var name = WWW.EscapeURL(username);
            www = new WWW("http://www.scores.example/games/bmsplayer/init.php?uudid=" + uuid +"&username="+name);
        }
        else
        {
            www = new WWW("http://www.scores.example/games/bmsplayer/init.php?uudid=" + uuid);
        }
       
        while (!www.isDone)
        {
            yield return www;
        }

        // Init, check, score and rank replies all arrive through this one event, so a subscriber
        // cannot tell them apart and must know which request it made.
        completed(www.text);
        www.Dispose();
        yield return www;
    }

    IEnumerator sendcheckuser()
    {
        var www = new WWW("http://www.scores.example/games/bmsplayer/checkuser.php?uudid=" + uuid);

        while (!www.isDone)
        {
            yield return www;
        }

        completed(www.text);
        www.Dispose();
        yield return www;
    }
	
	public void sendinit()
    {
        StartCoroutine(sendinitdata());
    }

    public void sendcheckdata()
    {
        StartCoroutine(sendcheckuser());
    }

    IEnumerator sendscore(int crc, ulong score, int maxcombo)
    {
        var www = new WWW("http://www.scores.example/games/bmsplayer/scorepost.php?uudid=" + uuid + "&crc="+crc+"&score="+score+"&maxcombo="+maxcombo);

        while (!www.isDone)
        {
            yield return www;
        }

        completed(www.text);
        www.Dispose();
        yield return www;
    }

    public void sendscoredata(int crc, ulong score, int maxcombo)
    {
        StartCoroutine(sendscore(crc, score, maxcombo));
    }

    IEnumerator sendrankdata()
    {
        // Uses the stored currentcrc, unlike sendscore, which takes its crc as a parameter.
        var www = new WWW("http://www.scores.example/games/bmsplayer/rank.php?crc=" + currentcrc + "&uudid="+uuid);

        while (!www.isDone)
        {
            yield return www;
        }

        completed(www.text);
        www.Dispose();
        yield return www;
    }

    public void sendrank()
    {
        StartCoroutine(sendrankdata());
    }

	void Start () {
	}
	
	void FixedUpdate() {
		// FMOD needs update called regularly; here it runs once per fixed timestep.
		if(system != null)
			system.update();
	}

}

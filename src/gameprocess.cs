/*
 * Turns the held keys of each active lane into calls to bmsloader's judge methods every frame,
 * then advances the chart clock by deltaTime until processnote reports the chart done. Start reads
 * the speed and key type from gamemanager, loads the chart and a sound clip for each loaded wave,
 * and starts the movie. At the end, two server calls are chained through gamemanager.completed:
 * sendscoredata first, then sendrank, whose text becomes the result label. A tap after that
 * returns to selectmusic. setjudge turns each judgement into score, combo and the three labels.
 */
using UnityEngine;

/// <summary>
/// Plays the selected chart: scrolls it, judges the keys, keeps the score and posts it at the end.
/// </summary>
public class gameprocess : MonoBehaviour {

	public bmsloader m_loader;
	public turntable m_turntable;
	public notebutton[] m_notebuttons;
	public float m_barheight;
	public float speed;
	public ulong score;
	public int combo;
	public int maxcombo;
	public bool m_pause;
	public bool m_end;
	public bool m_result;
	// Scratch, then keys 1 to 7.
	KeyCode[] m_keys = {KeyCode.LeftShift, KeyCode.Z, KeyCode.S, KeyCode.X, KeyCode.D, KeyCode.C, KeyCode.F, KeyCode.V};
	/// <summary>
	/// A lane's key is m_keys[lane + m_firstkey]. For example, SevenKeys_Auto has 7 lanes starting
	/// at index 1, so lane 0 uses Z.
	/// </summary>
	int m_lanes;
	int m_firstkey;

	private static gameprocess msInstance = null;
	public static gameprocess Instance {
		get { return msInstance;}
	}

	void Awake () {
		msInstance = this;
	}

	void OnDestroy () {
		if(msInstance == this)
			msInstance = null;
	}

	void Start () {
		speed = gamemanager.Instance.speed;
		// The bar height is 35 per unit of speed; speed 2 gives 70. speedchange keeps this in
		// step.
		m_barheight = 35 * speed;
		// The lanes that bmsloader judges for the key type; the auto types have no scratch lane.
		m_lanes = 6;
		m_firstkey = 0;
		if(gamemanager.Instance.keytype == gamemanager.KeyType.FiveKeys_Auto)
		{
			m_lanes = 5;
			m_firstkey = 1;
		}
		else if(gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys)
		{
			m_lanes = 8;
		}
		else if(gamemanager.Instance.keytype == gamemanager.KeyType.SevenKeys_Auto)
		{
			m_lanes = 7;
			m_firstkey = 1;
		}
		m_loader = new bmsloader();
		m_loader.loadbms();
		foreach(var wav in m_loader.m_loadlist)
			m_loader.m_sounds[wav.Key] = new soundclip(wav.Value);
		testmovie.Instance.Play();
	}

	void Update () {
		if(m_end)
		{
			if(m_result && Input.GetMouseButtonDown(0))
				Application.LoadLevel("selectmusic");
			return;
		}
		// Nothing is judged or scrolled while the game is paused.
		if(m_pause || m_loader == null) {return;}
		for(int lane = 0; lane < m_lanes; lane++)
		{
			KeyCode key = m_keys[lane+m_firstkey];
			if(Input.GetKeyDown(key))
			{
				// The lane's key sound is played on every press, whether or not a note is there.
				m_loader.play(m_loader.m_keysound[lane]);
				m_notebuttons[lane].alpha = 1;
				setjudge(m_loader.getjudge(lane));
			}
			else if(Input.GetKey(key))
			{
				setjudge(m_loader.getjudgepressing(lane));
			}
			// Release is checked separately from press, so a key pressed and released in one frame
			// gets both its press judgement and its long-note judgement.
			if(Input.GetKeyUp(key))
			{
				m_loader.getlongnotejudge(lane);
			}
		}
		// The clock advances only after the keys are judged, so a frame's judgements use the
		// previous frame's time.
		m_loader.m_time += Time.deltaTime;
		if(!m_loader.processnote())
		{
			m_end = true;
			// The handler is attached before the call so that it is in place for the completion.
			gamemanager.Instance.completed += OnScoreSent;
			gamemanager.Instance.sendscoredata(gamemanager.Instance.currentcrc, score, maxcombo);
		}
	}

	public void OnScoreSent(string text)
	{
		// Each handler detaches itself before the next call, so OnRank handles only the completion
		// of sendrank.
		gamemanager.Instance.completed -= OnScoreSent;
		gamemanager.Instance.completed += OnRank;
		gamemanager.Instance.sendrank();
	}

	public void OnRank(string text)
	{
		gamemanager.Instance.completed -= OnRank;
		UILabel result = label("gamemode/center/result");
		result.gameObject.SetActive(true);
		result.text = text;
		m_result = true;
	}

	UILabel label(string path)
	{
		return uiroot.Instance.transform.FindChild(path).GetComponent<UILabel>();
	}

	/// <summary>
	/// Adds the judgement's score; PERFECT and GOOD carry the combo on, MISS and BAD break it.
	/// </summary>
	void setjudge(bmsloader.JUDGE judge)
	{
		// COOLMISS leaves the score, the combo and the labels unchanged.
		if(judge == bmsloader.JUDGE.COOLMISS) {return;}
		score += (ulong)m_loader.score[(int)judge];
		if(judge == bmsloader.JUDGE.PERFECT || judge == bmsloader.JUDGE.GOOD)
		{
			combo++;
			if(combo > maxcombo)
				maxcombo = combo;
		}
		else
		{
			combo = 0;
		}
		label("gamemode/center/judge").text = judge.ToString();
		label("gamemode/center/combo").text = combo.ToString();
		label("gamemode/LeftTop/score").text = score.ToString();
	}

	public void badjudge()
	{
		setjudge(bmsloader.JUDGE.BAD);
	}

	public void speedchange(float newspeed)
	{
		// A zero or negative speed is refused, and the old speed stays.
		if(newspeed <= 0) {return;}
		speed = newspeed;
		gamemanager.Instance.speed = newspeed;
		m_barheight = 35 * speed;
		label("gamemode/LeftTop/lefttopimg/speed").text = "x"+speed;
	}

	public void setpause()
	{
		m_pause = !m_pause;
		if(m_pause)
			m_loader.pause();
		else
			m_loader.resume();
		uiroot.Instance.transform.FindChild("gamemode/center/Pausemenu").gameObject.SetActive(m_pause);
	}

	public GameObject createnote(Vector3 position, Quaternion rotation, int issound)
	{
		// Lane 0, the scratch, has a note of its own.
		Object prefab = Resources.Load(issound == 1 ? "note/scratch" : "note/note");
		return Instantiate(prefab, position, rotation) as GameObject;
	}

	public void destroynote(GameObject note)
	{
		Destroy(note);
	}

	public void createbar(Vector3 position, int barindex)
	{
		GameObject bar = Instantiate(Resources.Load("note/bar"), position, Quaternion.identity) as GameObject;
		bar.GetComponent<barobject>().barindex = barindex;
	}
}

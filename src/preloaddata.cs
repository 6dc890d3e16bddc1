/*
 * Parses chart text in filedata for a song preview. Header lines set title, artist, genre, bpm,
 * level, stage image, preview sound and WAV ids, and lines after the data marker become bars
 * grouped into channels. WAV ids that no note uses are then dropped. filedata must be set before
 * preload. processnote then runs once per frame. It either keeps the preview sound playing or
 * scrolls the chart, fading sound channels out once fewer than 30 bars remain. With the Repeat
 * option it reparses the notes through reload.
 */
using UnityEngine;
using System.Collections.Generic;

public class preloaddata {

	public string titlefilename;
	public string path;
	public float bpm;
	public string Artist;
	public string title;
	public string genre;
	public int level;
	/// <summary>
	/// WAV id, decoded from base 36, to its trimmed file name; after parsing, only ids some note
	/// uses remain.
	/// </summary>
	public Dictionary<int,string> m_loadlist;
	/// <summary>
	/// Distinct note action values across all channels, used to filter m_loadlist.
	/// </summary>
	public List<int> visibleloadcount;
	public bool loadedsound = false;

	public List<channelblock> m_channel;
	/// <summary>
	/// Bar lines passed by the scroll; processnote only ever increases it.
	/// </summary>
	private int barlineindex;
	/// <summary>
	/// Seconds of chart scrolled since the last preload or reload.
	/// </summary>
	public float m_time = 0;
	public bool play = false;
	public bool preview = false;
	public string previewfilename;
	public string filedata;
	/// <summary>
	/// Seconds of fade left, from 3 down to 0; sound volume fades toward fade/3.
	/// </summary>
	public float fade = 3;
	/// <summary>
	/// Real time at which play last stopped, used to wait a second before repeating.
	/// </summary>
	public float prevplaytime = 0;

	private int get36index(char _val)
	{
		int id = 0;
		if(_val >= '0' && _val <= '9')
		{
			id = _val-'0';
		}
		else
		{
			id = _val-'A'+10;
		}
		return id;
	}

	/// <summary>
	/// Reads the string as a base-36 number after uppercasing, so "1z" and "1Z" both give 1*36 + 35
	/// = 71.
	/// </summary>
	private int oper36to10(string data)
	{
		double retval = 0;
		int length = data.Length;
		data = data.ToUpper();
		for(int i = 0; i < length; i++)
		{
			retval += get36index(char.Parse(data.Substring(i,1))) * Mathf.Pow(36,length-(i+1));
		}

		return (int)retval;
	}
	/// <summary>
	/// Returns the stage image: the cached texture, the no-file texture when the image is missing
	/// on disk, and null when the file exists uncached or no #STAGEFILE line is present.
	/// </summary>
	public Texture2D preload(string filepath)
	{
		m_time = 0;
		path = filepath;
		char[] splitspace = {' '};
		// A data line such as "#00111:01AA" splits into "00111" and "01AA"; lines still end with
		// any '\r' because only '\n' splits lines.
		char[] splitcolon = {':','#','\n'};
		char[] splitline = {'\n'};
		m_channel = new List<channelblock>();
		string[] textsr = filedata.Split(splitline,System.StringSplitOptions.RemoveEmptyEntries);
		bool data = false;
		int i;
		Texture2D tt = null;
		preview = false;
		// Before the marker, lines split on spaces as headers; after it, each line is read as note
		// data.
		for (i = 0; i < textsr.Length; i++) {
			string[] linesr;
			if (data) {
				linesr = textsr [i].Split (splitcolon, System.StringSplitOptions.RemoveEmptyEntries);
			}
			else {
				linesr = textsr [i].Split (splitspace, System.StringSplitOptions.RemoveEmptyEntries);
			}
			if (linesr.Length == 0) {
				continue;
			}
			if(data)
			{
				if(linesr.Length < 2) {continue;}
				// The first three digits are the bar and the next two the channel, e.g. "00111"
				// gives bar 1 on channel 11; only bars 0 to 10 are kept.
				int id = int.Parse(linesr[0].Substring(0,3));
				int id2 = int.Parse(linesr[0].Substring(3,2));
				if(id >10)
				{
					continue;
				}

				if(id2 == 3 || id2 == 4 || id2 == 6)
				{
					continue;
				}
				barblock bar = new barblock();
				bar.m_index = id;
				bar.m_visible = true;

				int I;
				// Each note is two characters; a trailing '\r' is a lone character and is left out.
				for(I = 0; I < linesr[1].Length-1;I+=2)
				{
					if(linesr[1].Length <= I) {continue;}
					int notedata;
					if(id2 != 3)
					{
						// Each two-character pair becomes one note, e.g. "01AA" gives actions 1
						// and 370.
						notedata = oper36to10(linesr[1].Substring(I,2));
					}
					else
					{
						notedata = System.Convert.ToInt32(linesr[1].Substring(I,2),16);
					}
					noteblock note = new noteblock();
						note.m_judgevisible = true;
						note.m_visible = true;
						note.m_action = notedata;
						bar.m_note.Add(note);
				}
				if(id2 == 5 || id2 == 6)
				{
					Debug.LogError("add Channel:"+id2);
				}
				bar.regulnotepos();
				// Bars keep file order within their channel.
				insertbar(bar,id2);
			}
			else
			{
				// "#WAV01 kick.wav" maps id 1 to "kick.wav"; names split by spaces are rejoined
				// with single spaces.
				if(linesr[0].Length >= 4 && linesr[0].Substring(0,4) == "#WAV")
				{
					int id = oper36to10(linesr[0].Substring(4,2));
					string s = string.Empty;
					int j;
					for(j = 1; j < linesr.Length; j++)
					{
						s += linesr[j];
						s += " ";
					}

					if(m_loadlist == null)
					{
						m_loadlist = new Dictionary<int, string>();
					}
					if(!m_loadlist.ContainsKey(id))
					{
						// The value has its trailing space and any '\r' removed; for duplicate ids
						// the first one wins.
						m_loadlist.Add(id,s.TrimEnd());
					}
				}
				if(linesr[0] == "#BPM")
				{
					// Invariant culture reads "150.5" with a '.' decimal point whatever the device
					// locale.
					bpm = float.Parse(linesr[1], System.Globalization.CultureInfo.InvariantCulture);
				}
				if(linesr[0] == "#GENRE")
				{
					genre = linesr[1];
					// Multiword values are rejoined with single spaces between the parts.
					for(int j = 2; j < linesr.Length; j++)
					{
						genre += " ";
						genre += linesr[j];
					}
				}
				if(linesr[0] == "#ARTIST")
				{
					Artist = linesr[1];
					for(int j = 2; j < linesr.Length; j++)
					{
						Artist += " ";
						Artist += linesr[j];
					}
				}
				if(linesr[0] == "#TITLE")
				{
					title = linesr[1];
					for(int j = 2; j < linesr.Length; j++)
					{
						title += " ";
						title += linesr[j];
					}
				}
				if(linesr[0] == "#PREVIEW")
				{
					preview = true;
					previewfilename = string.Empty;
					int j;
					for(j = 1; j < linesr.Length; j++)
					{
						previewfilename += linesr[j];
						previewfilename += " ";
					}
					// The same trimming drops the added space and any '\r'.
					previewfilename = previewfilename.TrimEnd();
					if(gamemanager.Instance.soundlist == null)
					{
						gamemanager.Instance.soundlist = new Dictionary<string,soundclip>();
					}
						
					// Each preview name is registered once, and bmspath is set before the
					// soundclip constructor runs its load through the game manager.
					if(!gamemanager.Instance.soundlist.ContainsKey(previewfilename))
					{
						gamemanager.Instance.bmspath = path;
						gamemanager.Instance.soundlist.Add(previewfilename,new soundclip(previewfilename));
					}
				}
				if(linesr[0] == "#PLAYLEVEL")
				{
					level = int.Parse(linesr[1]);
				}
				if(linesr[0] == "#STAGEFILE")
				{
					// Backslashes become '/' so the cache key and the file check use one form of
					// path.
					path = path.Replace("\\","/");
					titlefilename = linesr[1].TrimEnd();
					if(gamemanager.Instance.texturelist.ContainsKey(path+"/"+titlefilename))
					{
						tt = gamemanager.Instance.texturelist[path+"/"+titlefilename];
					}
					else
					{
						if(!System.IO.File.Exists(path+"/"+titlefilename)){
							tt = gamemanager.Instance.nofiletexture;
						}
						else{
							tt = null;
						}
					}
				}

				// A header like "*--- MAIN DATA FIELD" (at least four words) switches to note
				// parsing from the next line on.
				if(linesr.Length >= 4 && (linesr[1] == "MAIN" && linesr[2] == "DATA" || (linesr[1] == "Data" && linesr[2] == "field")))
				{
					data = true;
				}
			}
		}
		visibleloadcount = new List<int>();
		for(int j = 0; j < m_channel.Count;j++)
		{
			for(i = 0; i < m_channel[j].m_bar.Count;i++)
			{
				for(int k = 0; k < m_channel[j].m_bar[i].m_note.Count;k++)
				{
					if(!visibleloadcount.Contains(m_channel[j].m_bar[i].m_note[k].m_action))
					{
						visibleloadcount.Add(m_channel[j].m_bar[i].m_note[k].m_action);
					}
				}
			}
		}
		// Keys are gathered first because the dictionary cannot be changed while its keys are
		// enumerated.
		List<int> removelist = new List<int>();
		if(m_loadlist != null)
		{
			foreach(int key in m_loadlist.Keys)
			{
				if(!visibleloadcount.Contains(key))
				{
					removelist.Add(key);
				}
			}
		}
		foreach(int id in removelist)
		{
			m_loadlist.Remove(id);
		}
		// Enables the scroll in processnote.
		play = true;
		return tt;
	}


	/// <summary>
	/// Reparses only the note data for a repeat; header fields and the already filtered m_loadlist
	/// are kept, and time and fade restart.
	/// </summary>
	private void reload()
	{
		m_time = 0;
		fade = 3;
		char[] splitspace = {' '};
		char[] splitcolon = {':','#','\n'};
		char[] splitline = {'\n'};
		m_channel = new List<channelblock>();
		string[] textsr = filedata.Split(splitline,System.StringSplitOptions.RemoveEmptyEntries);
		bool data = false;
		int i;
		for (i = 0; i < textsr.Length; i++) {
			string[] linesr;
			if (data) {
				linesr = textsr [i].Split (splitcolon, System.StringSplitOptions.RemoveEmptyEntries);
			}
			else {
				linesr = textsr [i].Split (splitspace, System.StringSplitOptions.RemoveEmptyEntries);
			}
			if (linesr.Length == 0) {
				continue;
			}
			if(data)
			{
				if(linesr.Length < 2) {continue;}
				int id = int.Parse(linesr[0].Substring(0,3));
				int id2 = int.Parse(linesr[0].Substring(3,2));
				if(id >10)
				{
					continue;
				}
				
				if(id2 == 3 || id2 == 4 || id2 == 6)
				{
					continue;
				}
				barblock bar = new barblock();
				bar.m_index = id;
				bar.m_visible = true;
				
				int I;
				for(I = 0; I < linesr[1].Length-1;I+=2)
				{
					if(linesr[1].Length <= I) {continue;}
					int notedata;
					if(id2 != 3)
					{
						notedata = oper36to10(linesr[1].Substring(I,2));
					}
					else
					{
						notedata = System.Convert.ToInt32(linesr[1].Substring(I,2),16);
					}
					noteblock note = new noteblock();
					note.m_judgevisible = true;
					note.m_visible = true;
					note.m_action = notedata;
					bar.m_note.Add(note);
				}
				if(id2 == 5 || id2 == 6)
				{
					Debug.LogError("add Channel:"+id2);
				}
				bar.regulnotepos();
				insertbar(bar,id2);
			}
			else
			{
				if(linesr.Length >= 4 && (linesr[1] == "MAIN" && linesr[2] == "DATA" || (linesr[1] == "Data" && linesr[2] == "field")))
				{
					data = true;
				}
			}
		}
		visibleloadcount = new List<int>();
		for(int j = 0; j < m_channel.Count;j++)
		{
			for(i = 0; i < m_channel[j].m_bar.Count;i++)
			{
				for(int k = 0; k < m_channel[j].m_bar[i].m_note.Count;k++)
				{
					if(!visibleloadcount.Contains(m_channel[j].m_bar[i].m_note[k].m_action))
					{
						visibleloadcount.Add(m_channel[j].m_bar[i].m_note[k].m_action);
					}
				}
			}
		}
		List<int> removelist = new List<int>();
		if(m_loadlist != null)
		{
			foreach(int key in m_loadlist.Keys)
			{
				if(!visibleloadcount.Contains(key))
				{
					removelist.Add(key);
				}
			}
		}
		foreach(int id in removelist)
		{
			m_loadlist.Remove(id);
		}
		play = true;
	}

	/// <summary>
	/// Example: channel 1 has no block on first use, so one is created and the recursive call adds
	/// the bar to it.
	/// </summary>
	private void insertbar(barblock barobj,int channelindex)
	{
		// Channels 11 to 15 move up by one and 16 becomes 11, e.g. 11 gives 12.
		if(11<=channelindex && channelindex <= 15)//2P 인식
		{
			channelindex++;
		}
		else if(channelindex == 16)//1P 인식
		{
			channelindex = 11;
		}

		for(int i = 0; i < m_channel.Count; i++)
		{
			if(m_channel[i].m_channel == channelindex)
			{
				m_channel[i].m_bar.Add(barobj);
				return;
			}
		}
		channelblock channelobj = new channelblock();
		channelobj.m_channel = channelindex;
		m_channel.Add(channelobj);
		insertbar(barobj,channelindex);
	}

	public void processnote()
	{
		// With a preview file the chart is not scrolled; the preview sound is restarted whenever
		// it stops.
		if(preview)
		{
			if(gamemanager.Instance.soundlist.ContainsKey(previewfilename) && !gamemanager.Instance.soundlist[previewfilename].isplay())
			{
				gamemanager.Instance.soundlist[previewfilename].play();
			}
			return;
		}
		if(!play)
		{
			// After play stops, the Repeat option restarts the chart once more than a real second
			// has passed.
			if(Time.realtimeSinceStartup - prevplaytime > 1 && gamemanager.Instance.presoundoption == gamemanager.PreSoundOption.Repeat)
			{
				reload();
			}
			return;
		}
		// Seconds per four-beat bar: 240/bpm, e.g. 2 s at 120 bpm; each bar spans 30 scroll units,
		// so 3 s of play gives scrollpos 45.
		double processtime = 240000.0f/bpm/1000.0f;//마디를 처리하는 시간임.
		double scrollpos = m_time/processtime * 30;//bar 인덱스임.bar는 0~255
		// With scrollpos 45 the index climbs from 0 to 3, the first bar line at least 30 units
		// ahead (90 - 45).
		while((float)barlineindex*30-scrollpos < 30)//끝마디보다 작을경우 끝마디의 시간을 증가시킴
		{
			barlineindex++;
		}
		int count = 0;
		for(int i = 0; i < m_channel.Count; i++)
		{
			m_channel[i].processnote(scrollpos);
			if(m_channel[i].m_bar.Count > 0)
			{
				if(!m_channel[i].m_bar[0].m_visible)
				{
					// At most one spent bar per channel is dropped each frame.
					m_channel[i].m_bar.Remove(m_channel[i].m_bar[0]);
				}
				count += m_channel[i].m_bar.Count;
			}
			else
			{
				m_channel.Remove(m_channel[i]);
				// Stepping back keeps the channel that shifted into this slot from being skipped.
				i--;
			}
		}

		// Fewer than 30 bars left starts the fade: each playing channel gets a fade point at its
		// current DSP clock at volume fade/3.
		if(count < 30) {
			ulong ticlo;
			ulong ticr;
			if(gamemanager.Instance.soundlist != null)
			{
				foreach(soundclip clip in gamemanager.Instance.soundlist.Values)
				{
					if(clip.channel == null) {continue;}
					if(clip.channel.getDSPClock(out ticlo,out ticr) == FMOD.RESULT.OK)
					{
						clip.channel.addFadePoint(ticlo,fade/3);
					}
				}
			}
			fade-=Time.deltaTime;
			if(fade < 0)
			{
				fade = 0;
				if(play)
				{
					prevplaytime = Time.realtimeSinceStartup;
				}
				play = false;
			}
		}
		else {
			if(!play) {
				play = true;}
			// Enough bars ahead again restores full volume.
			fade = 3;
		}
		m_time+=Time.deltaTime;
	}
}

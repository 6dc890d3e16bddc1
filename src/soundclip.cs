/*
 * Wraps an FMOD sound loaded through the game manager, plus the channel of its latest play.
 * Channel calls do nothing until a play has set a channel. release counts m_loadedcount down from
 * 2 and frees the sound at zero, so it takes two releases.
 */
using UnityEngine;

public class soundclip {

	FMOD.Sound sound;
	public FMOD.Channel channel;
	public string m_filename;
	public int m_loadedcount = 2;
	public soundclip(string filename)
	{
		load(filename);
	}

	public void play()
	{
		if(sound == null) {return;}
		// Each play replaces channel, so later stop or pause calls reach only the newest playback.
		gamemanager.Instance.system.playSound(sound,null,false,out channel);
	}

	public void stop()
	{
		if(channel == null) {return;}
		channel.stop();
	}

	public bool isplay()
	{
		if(channel == null) {return false;}
		bool ret;
		channel.isPlaying(out ret);
		return ret;
	}

	public void pause()
	{
		if(channel == null) {return;}
		channel.setPaused(true);
	}

	public void resume()
	{
		if(channel == null) {return;}
		bool paused;
		channel.getPaused(out paused);
		// Unpauses only a paused channel.
		if(paused)
		{	
			channel.setPaused(false);
		}
	}

	public void load(string filename)
	{
		m_filename = filename;
		sound = gamemanager.Instance.loadsound(filename);
	}

	public void release()
	{
		m_loadedcount--;
		if(m_loadedcount == 0)
		{
			if(sound != null)
			{
				sound.release();
				sound = null;
			}
		}
	}
}

/*
 * Central switch for game audio, kept as static state. Init loads the enabled flags and volumes
 * from PlayerPrefs and creates the lists of tracked sources, so it must run before any play, pause
 * or volume call. PlayStream and PlayMusic register sources so that later volume, enable and pause
 * calls reach them. StopStream and StopMusic unregister sources, and PlaySound fires untracked
 * one-shots. The effective volume is the stored volume times 0 or 1 for the enabled flag, so
 * disabling keeps the chosen level for later.
 */
using UnityEngine;
using System.Collections.Generic;

public static class AudioController
{																				
	private static List<AudioSource> streams;
	private static List<AudioSource> musics;
	
	private static bool sounds_enabled = true;
	private static bool music_enabled = true;

	private static float sounds_volume = 1.0f;
	private static float music_volume = 1.0f;
	public static void Init()
	{
        if (PlayerPrefs.HasKey("music_enabled"))
        {
            music_enabled = (PlayerPrefs.GetInt("music_enabled") == 1);
        }
        if (PlayerPrefs.HasKey("sounds_enabled"))
        {
            sounds_enabled = (PlayerPrefs.GetInt("sounds_enabled") == 1);
        }
        if (PlayerPrefs.HasKey("music_volume"))
        {
            music_volume = PlayerPrefs.GetFloat("music_volume");
        }
        if (PlayerPrefs.HasKey("sounds_volume"))
        {
            sounds_volume = PlayerPrefs.GetFloat("sounds_volume");
        }
		streams = new List<AudioSource>();
		musics = new List<AudioSource>();
	}

	/// <summary>
	/// Stops every tracked source and forgets it. The flags and volumes stay in memory.
	/// </summary>
	public static void Release()
	{
		ReleaseSources(streams);
		ReleaseSources(musics);
	}

	private static void ReleaseSources(List<AudioSource> sources)
	{
		foreach (AudioSource s in sources)
		{
			s.Stop();
		}
		
		sources.Clear();
	}

	public static bool IsSoundsEnabled()
	{
		return sounds_enabled;
	}

	public static bool IsMusicEnabled()
	{
		return music_enabled;
	}

	public static void EnableSounds(bool enable)
	{
		// Reapplies the stored volume so tracked sources go silent or return to their level at
		// once. For example, a volume of 0.8 becomes 0 when disabled and 0.8 again when
		// re-enabled.
		sounds_enabled = enable;
		SetSoundsVolume(sounds_volume);
        PlayerPrefs.SetInt("sounds_enabled", enable ? 1 : 0);
    }

	public static void EnableMusic(bool enable)
	{
		music_enabled = enable;
		SetMusicVolume(music_volume);
        PlayerPrefs.SetInt("music_enabled", enable ? 1 : 0);
    }

	public static void SetSoundsVolume(float volume = 1.0f)
	{
		// Saves the level even while sounds are disabled, so the setting survives a mute.
		sounds_volume = volume;
		SetVolume(streams,sounds_volume * (sounds_enabled ? 1 : 0));
        PlayerPrefs.SetFloat("sounds_volume", volume);
    }

	public static void SetMusicVolume(float volume = 1.0f)
	{
		music_volume = volume;
		SetVolume(musics,music_volume * (music_enabled ? 1 : 0));
        PlayerPrefs.SetFloat("music_volume", volume);
    }

	private static void PauseSources(List<AudioSource> sources, bool pause, bool enabled)
	{
		foreach (AudioSource s in sources)
		{
			// Unpausing plays every source; muted ones play at volume 0, so enabling them later
			// is heard.
			if (pause) s.Pause(); else s.Play();
		}
	}

	public static void PauseStreams(bool pause)
	{
		PauseSources(streams,pause,sounds_enabled);
	}

	public static void PauseMusics(bool pause)
	{
		PauseSources(musics,pause,music_enabled);
	}

	public static void Pause(bool pause)
	{
		PauseStreams(pause);
		PauseMusics(pause);
	}
	
	private static void SetVolume(List<AudioSource> sources, float volume)
	{
		foreach (AudioSource s in sources)
		{
			s.volume = volume;
		}
	}
	
	private static void AddStream(AudioSource stream)
	{
		// Duplicates are skipped, so a source that is replayed many times is stored only once.
		if (!ExistsStream(stream))
		{
			streams.Add(stream);
		}
	}
	
	private static bool ExistsStream(AudioSource stream)
	{
		return streams.Contains(stream);
	}
	
	private static void RemoveStream(AudioSource stream)
	{
		if (ExistsStream(stream))
		{
			streams.Remove(stream);
		}
	}
	
	public static void PlayStream(AudioSource stream, AudioClip clip = null, bool loop = false)
	{
		if (clip != null)
		{
			stream.clip = clip;
		}
		
		stream.loop = loop;
		// Volume is set on every play, so a source that missed a settings change picks up the
		// current level.
		stream.volume = sounds_volume * (sounds_enabled ? 1 : 0);
		stream.Play();
		
		AddStream(stream);
	}

    public static void PauseStream(AudioSource stream)
    {
        stream.Pause();
    }
	
	public static void StopStream(AudioSource stream)
	{
		stream.Stop();
		
		RemoveStream(stream);
	}
	
	private static void AddMusic(AudioSource music)
	{
		if (!ExistsMusic(music))
		{
			musics.Add(music);
		}
	}
	
	private static bool ExistsMusic(AudioSource music)
	{
		return musics.Contains(music);
	}
	
	private static void RemoveMusic(AudioSource music)
	{
		if (ExistsMusic(music))
		{
			musics.Remove(music);
		}
	}
	
	public static void PlayMusic(AudioSource music, AudioClip clip = null, bool loop = true)
	{
		if (clip != null)
		{
			music.clip = clip;
		}
		
		music.volume = music_volume * (music_enabled ? 1 : 0);
		music.loop = loop;
		music.Play();
		
		AddMusic(music);
	}
	
	public static void PauseMusic(AudioSource music)
	{
		music.Pause();
	}

	public static void StopMusic(AudioSource music)
    {
        music.Stop();
		
		RemoveMusic(music);
	}
	
	/*
	Sound Effects	
	*/
	
	public static void PlaySound(AudioClip clip, Vector3 point = new Vector3())
	{
		if (sounds_enabled)
		{
			
			// One-shot clips are not tracked, so later volume, mute or pause calls don't reach a
			// clip that is already playing.
			AudioSource.PlayClipAtPoint(clip, point, sounds_volume);
		}
	}
}

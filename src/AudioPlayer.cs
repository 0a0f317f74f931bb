using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects on a pool of AudioSources (children of this object), each in a
/// sound group that the player can switch off in the options (a switched-off group plays muted, so
/// callbacks and timings stay the same), and fades sources out. Music is played by MusicController
/// on the source this keeps in _musicAudioSource.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
	public enum SoundGroup
	{
		Important,  // sound effects: the "sounds" option
		Music,      // music and ambience: the "music" option
	}

	/// <summary>
	/// The length in seconds of one coin sound in the classic games' coin loop.
	/// </summary>
	public const float CLASSIC_COIN_SOUND_LENGTH = 0.1f;

	public static AudioPlayer instance;

	/// <summary>The shared sounds, from the "global-audio" prefab in Resources.</summary>
	[NonSerialized] public AudioPlayerGlobalAudio _globalAudio;

	/// <summary>The source the music plays on; MusicController gets it through GetMusicSource.</summary>
	[NonSerialized] public AudioSource _musicAudioSource;

	private readonly List<AudioSource> _sources = new List<AudioSource>();
	private readonly Dictionary<AudioSource, SoundGroup> _sourceGroups = new Dictionary<AudioSource, SoundGroup>();
	// sources handed to a PlaySoundEffect that has not finished yet
	private readonly HashSet<AudioSource> _inUse = new HashSet<AudioSource>();
	// sources stopped by a fade with killOnComplete: their finish callback is dropped
	private readonly HashSet<AudioSource> _killed = new HashSet<AudioSource>();
	private readonly Dictionary<AudioSource, Coroutine> _fades = new Dictionary<AudioSource, Coroutine>();
	private readonly Dictionary<SoundGroup, bool> _groupEnabled = new Dictionary<SoundGroup, bool>
	{
		{ SoundGroup.Important, true },
		{ SoundGroup.Music, true },
	};

	private void Awake()
	{
		instance = this;

		GameObject globalAudio = Resources.Load("global-audio") as GameObject;
		_globalAudio = globalAudio.GetComponent<AudioPlayerGlobalAudio>();
	}

	#region Playing
	/// <summary>
	/// Plays a sound after delay seconds at volume (times the clip's own volume) and pitch, on a free
	/// pooled source. onStart gets the source when it starts (at once when there is no delay),
	/// onFinish when it stops (unless a fade killed it). startTime, fadeInTime and source are not
	/// used: every caller passes 0, 0 and null.
	/// </summary>
	public void PlaySoundEffect(FCSoundClip clip, float delay = 0f, float volume = 1f,
		Action<AudioSource> onStart = null, Action<AudioSource> onFinish = null,
		float startTime = 0f, float pitch = 1f, float fadeInTime = 0f, AudioSource source = null,
		SoundGroup priority = SoundGroup.Important)
	{
		if (clip == null || clip._audioClip == null)
		{
			return;
		}

		StartCoroutine(PlaySoundEffectCor(clip, delay, volume, onStart, onFinish, pitch, priority));
	}

	/// <summary>
	/// Plays one of the clips, picked at random, as PlaySoundEffect does.
	/// </summary>
	public void PlayRandomSoundEffect(FCSoundClip[] clips, float delay = 0f, float volume = 1f,
		Action<AudioSource> onStart = null, Action<AudioSource> onFinish = null,
		float startTime = 0f, float pitch = 1f, float fadeInTime = 0f, AudioSource source = null,
		SoundGroup priority = SoundGroup.Important)
	{
		if (clips == null || clips.Length == 0)
		{
			return;
		}

		FCSoundClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
		PlaySoundEffect(clip, delay, volume, onStart, onFinish, startTime, pitch, fadeInTime, source, priority);
	}

	private IEnumerator PlaySoundEffectCor(FCSoundClip clip, float delay, float volume,
		Action<AudioSource> onStart, Action<AudioSource> onFinish, float pitch, SoundGroup group)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		// a free source is neither fading nor killed
		AudioSource src = GetFreeSource();
		_inUse.Add(src);
		SetSourceGroup(src, group);

		src.clip = clip._audioClip;
		src.loop = clip._loop;
		src.pitch = pitch;
		src.volume = Mathf.Clamp01(volume * clip._volume);
		src.Play();

		if (onStart != null)
		{
			onStart(src);
		}

		while (src != null && src.isPlaying)
		{
			yield return null;
		}

		_inUse.Remove(src);
		bool killed = _killed.Remove(src);
		if (!killed && onFinish != null)
		{
			onFinish(src);
		}
	}
	#endregion

	#region Fading
	/// <summary>
	/// After delay seconds, fades the source from its current volume to silence over duration seconds
	/// and stops it. forcedCurentVolumeDecibells is not used: every caller passes 0. killOnComplete
	/// also drops the finish callback of the sound that played on it.
	/// </summary>
	public void FadeAudioSource(AudioSource src, float duration, float forcedCurentVolumeDecibells, float delay, bool killOnComplete)
	{
		if (src == null)
		{
			return;
		}

		StopFade(src);
		StartFade(src, FadeCor(src, duration, delay, src.volume, killOnComplete));
	}

	/// <summary>
	/// The entry is made before the fade starts, as a fade of no length ends (and removes it) inside
	/// StartCoroutine.
	/// </summary>
	private void StartFade(AudioSource src, IEnumerator fade)
	{
		_fades[src] = null;
		Coroutine running = StartCoroutine(fade);
		if (_fades.ContainsKey(src))
		{
			_fades[src] = running;
		}
	}

	private IEnumerator FadeCor(AudioSource src, float duration, float delay, float from, bool kill)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		float t = 0f;
		while (t < duration && src != null)
		{
			src.volume = Mathf.Lerp(from, 0f, t / duration);
			yield return null;
			t += Time.deltaTime;
		}

		_fades.Remove(src);
		if (src == null)
		{
			yield break;
		}

		src.volume = 0f;
		if (kill && _inUse.Contains(src))
		{
			_killed.Add(src);
		}
		src.Stop();
	}

	private void StopFade(AudioSource src)
	{
		Coroutine fade;
		if (_fades.TryGetValue(src, out fade))
		{
			if (fade != null)
			{
				StopCoroutine(fade);
			}
			_fades.Remove(src);
		}
	}
	#endregion

	#region Groups
	public bool GetGroupEnabled(SoundGroup group)
	{
		return _groupEnabled[group];
	}

	/// <summary>
	/// Switches a group on or off; the sources now playing in it are muted or unmuted at once.
	/// </summary>
	public void SetGroupEnabled(SoundGroup group, bool enabled)
	{
		_groupEnabled[group] = enabled;
		foreach (KeyValuePair<AudioSource, SoundGroup> kvp in _sourceGroups)
		{
			if (kvp.Value == group && kvp.Key != null)
			{
				kvp.Key.mute = !enabled;
			}
		}
	}

	private void SetSourceGroup(AudioSource src, SoundGroup group)
	{
		_sourceGroups[src] = group;
		src.mute = !_groupEnabled[group];
	}
	#endregion

	#region Sources
	/// <summary>
	/// The source music plays on, in the Music group; a new one is taken from the pool when there
	/// is none (the lobby drops it when a machine has no music).
	/// </summary>
	public AudioSource GetMusicSource()
	{
		if (_musicAudioSource == null)
		{
			_musicAudioSource = GetFreeSource();
			SetSourceGroup(_musicAudioSource, SoundGroup.Music);
		}
		return _musicAudioSource;
	}

	/// <summary>
	/// A pooled source that is not playing, not fading and not held by a sound or the music; a new
	/// one when all are busy.
	/// </summary>
	private AudioSource GetFreeSource()
	{
		for (int i = 0; i < _sources.Count; i++)
		{
			AudioSource src = _sources[i];
			if (src != null && !src.isPlaying && !_inUse.Contains(src) && !_fades.ContainsKey(src) && src != _musicAudioSource)
			{
				return src;
			}
		}

		GameObject go = new GameObject("AudioSource " + _sources.Count);
		go.transform.SetParent(transform, false);
		AudioSource created = go.AddComponent<AudioSource>();
		_sources.Add(created);
		return created;
	}
	#endregion
}

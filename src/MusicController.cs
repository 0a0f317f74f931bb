using System.Collections;
using UnityEngine;

/// <summary>
/// The music: one track at a time on AudioPlayer's music source (so the "music" option mutes it).
/// The lobby, the daily bonus and the level-up play their own tracks; in a machine the machine's
/// music plays, or its free-spins music during free spins. A track that replaces a looping one
/// remembers it, so PlaySavedMusic can bring it back where it was.
/// </summary>
public class MusicController : MonoBehaviour
{
	public static MusicController instance;

	private SlotMachine _slotMachine;
	private FCMusicClip _freeSpinsMusic;

	private FCMusicClip _currentMusic;
	private bool _currentLoop;
	private float _volumePercent = 100f;

	private FCMusicClip _savedMusic;
	private float _savedTime;

	private Coroutine _fade;

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Plays a track, fading it in over fadeInTime seconds, at volumePercent of the track's volume.
	/// A looping track it replaces is kept for PlaySavedMusic.
	/// </summary>
	public void Play(FCMusicClip clip, bool loop = true, float fadeInTime = 0f, int volumePercent = 100)
	{
		if (clip == null || clip._audioClip == null)
		{
			return;
		}

		AudioSource src = AudioPlayer.instance.GetMusicSource();
		if (_currentMusic != null && _currentMusic != clip && _currentLoop && src.isPlaying)
		{
			_savedMusic = _currentMusic;
			_savedTime = src.time;
		}

		_volumePercent = volumePercent;
		StartMusic(clip, loop, fadeInTime, 0f, TargetVolume(clip));
	}

	/// <summary>
	/// Plays the current machine's music (looping); with no music in the machine the music fades out.
	/// The track goes on where it is if it is already playing, unless restart is set.
	/// </summary>
	public void PlayMusic(float fadeInTime, bool restart = false)
	{
		FCMusicClip music = _slotMachine != null ? _slotMachine._music : null;
		if (music == null || music._audioClip == null)
		{
			FadeMusic(fadeInTime, false);
			return;
		}

		AudioSource src = AudioPlayer.instance.GetMusicSource();
		_savedMusic = null;
		if (!restart && _currentMusic == music && src.isPlaying)
		{
			StopFade();
			src.volume = TargetVolume(music);
			return;
		}

		StartMusic(music, true, fadeInTime, 0f, TargetVolume(music));
	}

	/// <summary>
	/// Fades the music out (and stops it) or back in, over duration seconds after delay seconds.
	/// Fading in restarts the current track if it had stopped, and goes up to volumePercent of its
	/// volume.
	/// </summary>
	public void FadeMusic(float duration, bool fadeIn, float delay = 0f, int volumePercent = 100)
	{
		AudioSource src = AudioPlayer.instance.GetMusicSource();
		StopFade();

		float target = 0f;
		if (fadeIn)
		{
			if (_currentMusic == null)
			{
				return;
			}
			_volumePercent = volumePercent;
			target = TargetVolume(_currentMusic);
			if (!src.isPlaying)
			{
				src.clip = _currentMusic._audioClip;
				src.loop = _currentLoop;
				src.volume = 0f;
				src.Play();
			}
		}

		_fade = StartCoroutine(FadeCor(src, duration, delay, target, !fadeIn));
	}

	public void SetFreeSpinsMusic(FCMusicClip clip)
	{
		_freeSpinsMusic = clip;
	}

	/// <summary>
	/// Plays the free-spins music set by SetFreeSpinsMusic, looping, until PlayMusic goes back to the
	/// machine's music.
	/// </summary>
	public void PlayFreeSpinsMusic()
	{
		if (_freeSpinsMusic == null || _freeSpinsMusic._audioClip == null)
		{
			return;
		}

		StartMusic(_freeSpinsMusic, true, 0f, 0f, TargetVolume(_freeSpinsMusic));
	}

	/// <summary>
	/// Brings back the looping track that the last Play replaced, where it was, at the music
	/// source's current volume (fade it in with FadeMusic).
	/// </summary>
	public void PlaySavedMusic()
	{
		if (_savedMusic == null)
		{
			return;
		}

		AudioSource src = AudioPlayer.instance.GetMusicSource();
		FCMusicClip saved = _savedMusic;
		_savedMusic = null;
		StartMusic(saved, true, 0f, _savedTime, src.volume);
	}

	public void SetSlotMachineRef(SlotMachine slotMachine)
	{
		_slotMachine = slotMachine;
	}

	private float TargetVolume(FCMusicClip clip)
	{
		return Mathf.Clamp01(clip._volume * _volumePercent / 100f);
	}

	private void StartMusic(FCMusicClip clip, bool loop, float fadeInTime, float startTime, float volume)
	{
		StopFade();
		AudioSource src = AudioPlayer.instance.GetMusicSource();
		src.clip = clip._audioClip;
		src.loop = loop;
		src.pitch = 1f;
		src.Play();
		if (startTime > 0f)
		{
			src.time = startTime;
		}
		_currentMusic = clip;
		_currentLoop = loop;

		if (fadeInTime > 0f)
		{
			src.volume = 0f;
			_fade = StartCoroutine(FadeCor(src, fadeInTime, 0f, volume, false));
		}
		else
		{
			src.volume = volume;
		}
	}

	private void StopFade()
	{
		if (_fade != null)
		{
			StopCoroutine(_fade);
			_fade = null;
		}
	}

	private IEnumerator FadeCor(AudioSource src, float duration, float delay, float to, bool stopAtEnd)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		float from = src.volume;
		float t = 0f;
		while (t < duration)
		{
			src.volume = Mathf.Lerp(from, to, t / duration);
			yield return null;
			t += Time.deltaTime;
		}

		src.volume = to;
		if (stopAtEnd)
		{
			src.Stop();
		}
		_fade = null;
	}
}

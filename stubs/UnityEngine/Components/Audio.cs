// Stand-in for Unity's audio: AudioClip (a length) and AudioSource. Nothing is heard, but a source plays
// on the simulated clock: Play starts it, it lasts the clip's length (at its pitch) and then stops unless
// it loops; Stop (or disabling it) rewinds it.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		[SerializeField] float m_Length;

		public float length { get { return m_Length; } }
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_Mute;

		[NonSerialized] bool _playing;
		[NonSerialized] double _position;   // seconds into the clip
		[NonSerialized] double _lastSync;

		public AudioSource() { _lastSync = Time.time; }

		public AudioClip clip { get { return m_Clip; } set { Sync(); m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { Sync(); m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { Sync(); m_Loop = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }

		public bool isPlaying { get { Sync(); return _playing; } }

		/// <summary>The playback position in seconds.</summary>
		public float time
		{
			get { Sync(); return (float)_position; }
			set { Sync(); _position = Math.Max(0f, value); }
		}

		public void Play()
		{
			Sync();
			_position = 0;
			_playing = m_Clip != null;
		}

		public void Stop()
		{
			Sync();
			_playing = false;
			_position = 0;
		}

		/// <summary>A source that is disabled (or whose object goes inactive) stops, as in Unity.</summary>
		void OnDisable() { Stop(); }

		/// <summary>Brings the playback position up to the simulated clock.</summary>
		void Sync()
		{
			double now = Time.time;
			double dt = Math.Max(0, now - _lastSync);
			_lastSync = now;
			if (!_playing)
				return;
			if (m_Clip == null)
			{
				_playing = false;
				return;
			}
			double length = m_Clip.length;
			_position += dt * Math.Abs(m_Pitch);
			if (_position < length)
				return;
			if (m_Loop && length > 0)
				_position %= length;
			else
			{
				_playing = false;
				_position = 0;
			}
		}
	}
}

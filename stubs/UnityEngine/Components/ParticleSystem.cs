// Stand-in for UnityEngine.ParticleSystem: nothing is drawn, but it plays on the simulated clock. While
// playing (and emitting) it gives off particles at its rate for its duration (again and again when it
// loops); each lives its lifetime. Stop ends the emission, Clear removes the particles, Pause freezes it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		enum State { Stopped, Playing, Paused }

		[SerializeField] float m_Duration = 5f;
		[SerializeField] bool m_Looping = true;
		[SerializeField] bool m_PlayOnAwake = true;
		[SerializeField] bool m_EmissionEnabled = true;
		[SerializeField] float m_RateOverTime = 10f;
		[SerializeField] float m_StartLifetime = 5f;
		[SerializeField] int m_MaxParticles = 1000;

		[NonSerialized] State? _state;
		[NonSerialized] double _time;          // time since Play, on the system's own clock
		[NonSerialized] double _lastSync;      // Time.time when the clock was last brought up to date
		[NonSerialized] double _toEmit;        // fraction of a particle owed to the emission
		[NonSerialized] readonly Queue<double> _births = new Queue<double>();

		public ParticleSystem() { _lastSync = Time.time; }

		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

		public bool enableEmission { get { return m_EmissionEnabled; } set { Sync(); m_EmissionEnabled = value; } }

		/// <summary>The playback position within the duration.</summary>
		public float time
		{
			get
			{
				Sync();
				return (float)(m_Looping ? _time % m_Duration : Math.Min(_time, m_Duration));
			}
			set
			{
				Sync();
				_time = value;
			}
		}

		public int particleCount { get { Sync(); return _births.Count; } }

		public void Play(bool withChildren = true) { ForEach(withChildren, p => p.DoPlay()); }
		public void Pause(bool withChildren = true) { ForEach(withChildren, p => { p.Sync(); p._state = State.Paused; }); }
		public void Stop(bool withChildren = true) { ForEach(withChildren, p => { p.Sync(); p._state = State.Stopped; }); }
		public void Clear(bool withChildren = true) { ForEach(withChildren, p => { p.Sync(); p._births.Clear(); }); }

		void DoPlay()
		{
			Sync();
			if (_state == State.Paused)
			{
				_state = State.Playing;
				return;
			}
			if (_state != State.Playing)
			{
				_time = 0;
				_toEmit = 0;
				_state = State.Playing;
			}
		}

		void ForEach(bool withChildren, Action<ParticleSystem> action)
		{
			if (!withChildren)
			{
				action(this);
				return;
			}
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
				action(p);
		}

		/// <summary>Brings the system up to the simulated clock: emission, ageing, and the end of a one-shot run.</summary>
		void Sync()
		{
			double now = Time.time;
			double dt = Math.Max(0, now - _lastSync);
			_lastSync = now;
			if (_state == null)
				_state = m_PlayOnAwake && gameObject != null && gameObject.activeInHierarchy ? State.Playing : State.Stopped;
			if (_state == State.Paused || dt == 0)
				return;
			double start = _time;
			_time += dt;
			if (_state == State.Playing && m_EmissionEnabled && m_RateOverTime > 0)
			{
				double emitUntil = m_Looping ? _time : Math.Min(_time, m_Duration);
				double span = Math.Max(0, emitUntil - start);
				_toEmit += span * m_RateOverTime;
				int n = (int)_toEmit;
				_toEmit -= n;
				for (int i = 0; i < n; i++)
				{
					_births.Enqueue(start + span * (i + 1) / n);
					if (_births.Count > m_MaxParticles)
						_births.Dequeue();
				}
			}
			while (_births.Count > 0 && _time - _births.Peek() >= m_StartLifetime)
				_births.Dequeue();
			// A one-shot system is done once its duration is over and its last particle is gone.
			if (_state == State.Playing && !m_Looping && _time >= m_Duration && _births.Count == 0)
				_state = State.Stopped;
		}
	}
}

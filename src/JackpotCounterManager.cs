/*
 * Animates jackpot amounts for each tournament key. Prize pool updates from TournamentDataManager
 * set a target, and a coroutine for each key moves the shown amount toward it every two seconds at
 * an estimated rate. _winAmount is -1 when no win is pending; otherwise the next differing update
 * snaps the counter instead of easing it. _lastSync is shared by all keys and times the gap
 * between update batches. SetCounter attaches a JackpotCounter view and creates and seeds the
 * container if needed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

public class JackpotCounterManager : MonoBehaviour {
	public static JackpotCounterManager instance;

	/// <summary>
	/// KEY = tournament key, VALUE = counter list
	/// </summary>
	public Dictionary<string, CounterContainer> _counterList;

	double _winAmount;
	System.DateTime _lastSync;

	void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		_winAmount = -1;
		_lastSync = DateTime.UtcNow;

		_counterList = new Dictionary<string, CounterContainer>();
		TournamentDataManager.instance.TournamentsUpdated += TournamentsUpdated;
	}

	void TournamentsUpdated(Tournament[] tournaments) {
		foreach(Tournament t in tournaments) {
			UpdatePrizePool(t.key, t.prizePool);
		}
		_lastSync = DateTime.UtcNow;
	}

	public void SetWin(string key, double win) {
		_winAmount = win;
		if(_counterList.ContainsKey(key)) {
			CounterContainer counter = _counterList[key];
			counter.ResetCounter(win);
			if(counter._animCor != null) {
				StopCoroutine(counter._animCor);
				counter._animCor = null;
			}
		}
	}

	public void UpdatePrizePool(string key, double prizePool) {
		// An update equal to the pending win value leaves the counter showing the win.
		if(prizePool == _winAmount) {
			return;
		}
		System.DateTime updateTime = DateTime.UtcNow;
		if(!_counterList.ContainsKey(key)) {
			// A new key moves the shared _lastSync to this update's time, so this key's interval
			// below is zero.
			_counterList.Add(key, new CounterContainer());
			_lastSync = updateTime;
			_counterList[key].ResetCounter(prizePool);
		}
		// After a win, the next differing pool resets the counter to that pool and clears the
		// pending win. The animation that SetWin stopped restarts only on a later update.
		if(_winAmount != -1) {
			_counterList[key].ResetCounter(prizePool);
			_winAmount = -1;
		} else {
			// The full length of the interval in seconds; zero skips the velocity update.
			_counterList[key].SetPrizePool(prizePool, (float)(updateTime - _lastSync).TotalSeconds);
			if(_counterList[key]._animCor == null) {
				_counterList[key]._animCor = StartCoroutine(_counterList[key].UpdateAnimation());
			}
		}
	}

	public void SetCounter(Tournament tourney, JackpotCounter counter) {
		if(tourney == null) {
			FC.Debug.LogError("JackpotCounterManager.SetCounter Error: null tourney!!");
			return;
		}
		string key = tourney.key;
		if(!_counterList.ContainsKey(key)) {
			double prizePool = TournamentDataManager.instance.GetPrizePool(key);
			CounterContainer container = new CounterContainer();
			// A positive pool seeds both the shown amount and the target. The zero interval means
			// no velocity is set yet.
			if(prizePool > 0) {
				container.ResetCounter(prizePool);
				container.SetPrizePool(prizePool, 0f);
			}
			_counterList.Add(key, container);
		}
		_counterList[key].SetCounter(counter);
		counter.SetText("Bet "+tourney.minBetAmount+" or above to win jackpot");
		if(_counterList[key]._animCor == null) {
			_counterList[key]._animCor = StartCoroutine(_counterList[key].UpdateAnimation());
		}
	}

	public class CounterContainer {
		JackpotCounter _counter;
		double _targetPrizePool;
		double _currentAmount;
		double _velocity;
		float _animInterval;

		Queue<double> _velocityList;

		public Coroutine _animCor;

		public CounterContainer() {
			_animInterval = 2f;
			_velocity = 0;
			_velocityList = new Queue<double>();
		}

		public void SetCounter(JackpotCounter counter) {
			_counter = counter;
			if(_counter != null) {
				_counter.SetAmount(_currentAmount);
			}
		}

		public void ResetCounter(double newValue) {
			_currentAmount = newValue;
			if(_counter != null) {
				_counter.SetAmount(_currentAmount, _animInterval);
			}

			// The two zero entries damp the average, so the rate after a reset builds up over
			// several updates.
			_velocityList.Clear();
			_velocityList.Enqueue(0d);
			_velocityList.Enqueue(0d);
		}

		public void SetPrizePool(double prizePool, float syncTimeDifference) {
			// A falling pool snaps the counter down instead of easing it.
			if(prizePool < _targetPrizePool) {
				ResetCounter(prizePool);
			}
			double prevTarget = _targetPrizePool;
			_targetPrizePool = prizePool;
			if(syncTimeDifference != 0) {
				// Velocity blends closing a third of the gap with the averaged pool growth.
				// Example: current 1000, target rising from 1000 to 1300 over 10 s. desiredFirst
				// is 1100. Adding the rate 30 to [0,0] gives an average of 10 and a projection of
				// 1100. The velocity is (1100-1000)/10 = 10 per second.
				double desiredFirst = ((_targetPrizePool - _currentAmount) / 3d) + _currentAmount;
				double potentialVelocity = (_targetPrizePool - prevTarget) / (double)syncTimeDifference;

				UpdateVelocityList(potentialVelocity);
				double potentialAvg = _velocityList.Sum((v)=>v)/_velocityList.Count;

				double potentialVel = potentialAvg * syncTimeDifference + _currentAmount;
				double finalAmount = (potentialVel + desiredFirst)/2;

				_velocity = (finalAmount - _currentAmount)/syncTimeDifference;
			}
		}

		void UpdateVelocityList(double newVel) {
			_velocityList.Enqueue(newVel);
			while(_velocityList.Count > 4) {
				_velocityList.Dequeue();
			}
		}

		public IEnumerator UpdateAnimation() {
			while(true) {
				double addAmount = _velocity * _animInterval;
				// Each tick adds at least 1, so the amount grows even with zero or negative
				// velocity. The view animates each step over the same two seconds.
				if(addAmount < 1) {
					addAmount = 1;
				}
				_currentAmount += addAmount;
				if(_counter != null) {
					_counter.AddToCounter(addAmount, _animInterval);
				}
				yield return new WaitForSeconds(_animInterval);
			}
		}
	}
}

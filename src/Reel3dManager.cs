using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Singleton that creates five reels and animates their spins. The reels are placed along x at
/// indices -2 to 2, and each receives the same per-reel settings. Spins are DOTween tweens whose
/// setters feed only the change since the last update into a reel's MoveBySymbols, so several spins
/// can add together on one reel.
/// </summary>
public class Reel3dManager : MonoBehaviour
{
		[Header ("Reel Setup")]
		public GameObject _reelPrefab;
		public Transform _reelsRoot;
		public float _reelDistance;

		[Header ("Per Reel")]
		public float _symbolDistance;
		public float _radius;
		public float _zOffset;
		public int _numSymbols;
		public int _slotOffset;
		public int _poolSize;

		[HideInInspector]
		public Reel3dController[] _reels;

		public static Reel3dManager instance = null;

		public void TestSpin ()
		{
				for (int i = 0; i < _reels.Length; i++)
				{
						SpinReel (i, 20f, 2f, Ease.Linear);
				}
		}

		void Awake ()
		{
				// A second instance is logged but still takes over the static reference.
				if (instance != null)	ZENLANIX.Debug.LogError ("Multiple Reel3dManager instances");
				instance = this;

				var list = new List<Reel3dController> ();
				for (int i = -2; i <= 2; i++)
				{
						var reel = Instantiate (_reelPrefab).transform;
						reel.SetParent (_reelsRoot, false);
						// Centres the row: a reel distance of 2 gives x positions -4, -2, 0, 2 and
						// 4.
						reel.localPosition = new Vector3 (i * _reelDistance, 0f, 0f);

						var r = reel.GetComponent<Reel3dController> ();
						// Init runs right after Instantiate, before the controller's Start needs
						// these values.
						r.Init (_symbolDistance, _radius, _zOffset, _numSymbols, _slotOffset, _poolSize);
						list.Add (r);
				}
				_reels = list.ToArray ();
		}

		//symbolSteps of animation = slotDistance x number of symbols Reel should do
		//animation dependent only on local distance = spin neutral
		public void SpinReel (int id, float distance, float time, Ease easeType = Ease.Linear, Action<int> onComplete = null)
		{
				// The tween yields absolute values from 0 to distance. Only the delta is applied,
				// so samples 0, 3.5 and 7 move the reel 3.5 symbols and then 3.5 more.
				float prevDistance = 0f;

				DOTween.To ( () => 0, (animDistance) =>
				{
						_reels [id].MoveBySymbols (animDistance - prevDistance);
						prevDistance = animDistance;
				}
								, distance
								, time
						).SetEase (easeType)
						.OnComplete (() =>
								{
										// The callback receives the reel index, so one handler can
										// serve every reel.
										if (onComplete != null) onComplete (id);
								}
						);
		}

		//animCurve along the reel
		public void SpinReel (int id, AnimationCurve curve, float distance, float speed, float time, Ease easeType = Ease.Linear, Action<int> onComplete = null)
		{
				// Tweens a curve input from 0 to speed and moves by distance times the curve
				// value. The curve's time axis therefore has to cover 0 to speed.
				float animPos = 0f;

				DOTween.To ( () => 0, (animTime) =>
				{
						float animDistance = distance * curve.Evaluate (animTime);
						_reels [id].MoveBySymbols (animDistance - animPos);
						animPos = animDistance;
				}
								, speed
								, time
						).SetEase (easeType)
						.OnComplete (() =>
								{
										if (onComplete != null) onComplete (id);
								}
						);
		}
}

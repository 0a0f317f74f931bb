/*
 * Animates objects inside a box in one of three ways: looping tween sequences that trace the box's
 * edges, an Animator state named "anim", or, when _doBlink is set, a loop that hides and shows a
 * root object timed from the payline animation length. Start builds the sequences once and keeps
 * them in _sequence, so Stop, Restart and OnDestroy can pause, replay or kill them. When type is
 * 1, Update also flickers the alpha and scale of the objects. Stop and Restart pick tweens or
 * Animators from the current _useTween, so changing it after Start makes them act on the other
 * set.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class FrameAnimation : MonoBehaviour {

	[System.Serializable]
	public class AnimatedObject {
		/// <summary>
		/// Values 1 to 4 choose where the edge loop begins; Start coerces anything else to 1.
		/// </summary>
		public int startPosition;
		public Transform _t;
		public Animator _animator;
		[HideInInspector]
		public Renderer _r;
		[HideInInspector]
		public Vector3 _initPos;
		[HideInInspector]
		public Vector3 _startPos;
	}
	
	public int type = 1;
	public bool _useTween = true;
	public float boxWidth;
	public float boxHeight;
	public float singleLoopTime = 2f;
	public float loops = 1f;

	/// <summary>
	/// Counter shared across all objects and frames, used by Update to flicker only every other
	/// step.
	/// </summary>
	private float ii;

	public Vector3 _startPos;
	public List<AnimatedObject> _animatedObjects = new List<AnimatedObject>();

	public bool _doBlink;
	public Transform _blinkRoot;
	public int _blinkNum = 2;

	private List<Sequence> _sequence = new List<Sequence>();

	// Use this for initialization
	void Start () {
		if (_animatedObjects == null) {
			_animatedObjects = new List<AnimatedObject>();
		}

		if (_doBlink) {
			DoBlink();
		}
		else {

		for (int i = 0; i < _animatedObjects.Count; i++) {
			AnimatedObject ao = _animatedObjects[i];

			// The Renderer may be missing; Update checks for null before tinting.
			ao._r = ao._t.GetComponent<Renderer>();
			ao._initPos = ao._t.localPosition;

			// Set random rotation
			ao._t.localRotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(0f, 360f)));

			if (_useTween) {
				// Each edge's duration is its share of the perimeter. For a 4x2 box with
				// singleLoopTime 2 and loops 1, the perimeter is 12, horizontal legs take about
				// 0.667s and vertical legs about 0.333s, so one lap takes 2s.
				float totalLength = boxWidth * 2 + boxHeight * 2;
				
				float horzmove = boxWidth / totalLength * (singleLoopTime * loops);
				float vertmove = boxHeight / totalLength * (singleLoopTime * loops);

				Vector3 move1 = Vector3.zero;
				Vector3 move2 = Vector3.zero;
				Vector3 move3 = Vector3.zero;
				Vector3 move4 = Vector3.zero;

				if (ao.startPosition < 1 || ao.startPosition > 4) ao.startPosition = 1;

				switch (ao.startPosition) {
				case 1:
					// Starts half a box left and below the initial position and runs up, right,
					// down, left.
					ao._startPos = new Vector3(ao._initPos.x - boxWidth / 2, ao._initPos.y - boxHeight / 2, 0);
					ao._t.localPosition = ao._startPos;

					move1 = new Vector3(0, boxHeight, 0);
					move2 = new Vector3(boxWidth, 0, 0);
					move3 = new Vector3(0, -boxHeight, 0);
					move4 = new Vector3(-boxWidth, 0, 0);
					break;
				case 2:
					// Starts half a box above the initial position and runs right, down, left, up.
					ao._startPos = new Vector3(ao._initPos.x, ao._initPos.y + boxHeight / 2, 0);
					ao._t.localPosition = ao._startPos;
					
					move1 = new Vector3(boxWidth, 0, 0);
					move2 = new Vector3(0, -boxHeight, 0);
					move3 = new Vector3(-boxWidth, 0, 0);
					move4 = new Vector3(0, boxHeight, 0);
					break;
				case 3:
					// Starts half a box right and above the initial position and runs down, left,
					// up, right.
					ao._startPos = new Vector3(ao._initPos.x + boxWidth / 2, ao._initPos.y + boxHeight / 2, 0);
					ao._t.localPosition = ao._startPos;
					
					move1 = new Vector3(0, -boxHeight, 0);
					move2 = new Vector3(-boxWidth, 0, 0);
					move3 = new Vector3(0, boxHeight, 0);
					move4 = new Vector3(boxWidth, 0, 0);
					break;
				case 4:
					// Starts half a box right of the initial position; although assigned out of
					// order, the legs still run down, left, up, right.
					ao._startPos = new Vector3(ao._initPos.x + boxWidth / 2, ao._initPos.y, 0);
					ao._t.localPosition = ao._startPos;
					
					move2 = new Vector3(-boxWidth, 0, 0);
					move3 = new Vector3(0, boxHeight, 0);
					move4 = new Vector3(boxWidth, 0, 0);
					move1 = new Vector3(0, -boxHeight, 0);
					break;
				}

				// Loops(-1) repeats forever; the moves are relative offsets that sum to zero, so
				// each lap ends where it began.
				Sequence mySequence = new Sequence(new SequenceParms().Loops(-1));

				
				// Vertical legs use vertmove as their duration and horizontal legs use horzmove.
				mySequence.Append(HOTween.To(ao._t, vertmove,
				                             new TweenParms()
				                             .Prop("localPosition", move1, true)
				                             .Ease(EaseType.Linear)
				                             .OnComplete(Turn)
				                             ));
				
				mySequence.Append(HOTween.To(ao._t, horzmove,
				                             new TweenParms()
				                             .Prop("localPosition", move2, true)
				                             .Ease(EaseType.Linear)
				                             .OnComplete(Turn)
				                             ));
				
				mySequence.Append(HOTween.To(ao._t, vertmove,
				                             new TweenParms()
				                             .Prop("localPosition", move3, true)
				                             .Ease(EaseType.Linear)
				                             .OnComplete(Turn)
				                             ));

				mySequence.Append(HOTween.To(ao._t, horzmove,
				                             new TweenParms()
				                             .Prop("localPosition", move4, true)
				                             .Ease(EaseType.Linear)
				                             .OnComplete(Turn)
				                             ));

				mySequence.Play();

				_sequence.Add(mySequence);
			}
			else {
				if (ao._animator != null) {
					ao._animator.enabled = true;
					ao._animator.Play("anim", -1, 0f);
				}
			}
		}

		}
	}

	void Update () {
		for (int i = 0; i < _animatedObjects.Count; i++) {
			AnimatedObject ao = _animatedObjects[i];
			// ii is bumped once per object per frame. With one object the flicker fires every
			// second frame; with two, object 1 flickers each frame and object 0 never does.
			ii++;
			if (ii > 1) {
				ii = 0;

				if (type == 1) { // cubes
					
					if (ao._r != null) {
						// Reading material gives this renderer its own material instance, so the
						// alpha change does not spread to objects that share the asset.
						ao._r.material.color = new Color(1, 1, 1, Random.Range(0.4f, 1f));
					}
					
					float sizer = Random.Range(0.6f, 1f);
					// Zero z scale flattens the object in depth.
					ao._t.localScale = new Vector3(sizer, sizer, 0f);
				}
			}
		}
	}

	void OnDestroy () {
		for (int i = 0; i < _sequence.Count; i++) {
			Sequence seq = _sequence[i];
			if (seq != null) seq.Kill();
		}
	}
	
	void Turn () {
		
	}

	public void Stop () {
		if (_useTween) {
			for (int i = 0; i < _sequence.Count; i++) {
				Sequence seq = _sequence[i];
				// Pause holds the current position; Restart later rewinds to the start.
				if (seq != null) seq.Pause();
			}
		} else {
			for (int i = 0; i < _animatedObjects.Count; i++) {
				AnimatedObject ao = _animatedObjects[i];
				if (ao._animator != null) {
					ao._animator.enabled = false;
				}
			}
		}
	}

	public void Restart () {
		if (_useTween) {
			for (int i = 0; i < _sequence.Count; i++) {
				Sequence seq = _sequence[i];
				if (seq != null) {
					// Rewinds to the first tween, then Play makes sure the paused sequence runs
					// again.
					seq.Restart();
					seq.Play();
				}
			}
		} else {
			for (int i = 0; i < _animatedObjects.Count; i++) {
				AnimatedObject ao = _animatedObjects[i];
				if (ao._animator != null) {
					ao._animator.enabled = true;
					ao._animator.Play("anim", -1, 0f);
				}
			}
		}
	}

	void DoBlink() {
		// Each tween half of a blink lasts t; with _blinkNum 2 and a payline time of 2s, t is
		// 0.5s, giving two hide-show cycles per payline animation.
		float t = SlotMachine._paylineAnimTime / (_blinkNum * 2f);
		if (_blinkRoot == null)
			return;

		// Both tweens move by a zero offset, so they only act as timers: the first hides the root
		// when it ends, and completing a lap shows it again.
		Sequence mySequence = new Sequence(new SequenceParms()
			.Loops(-1)
			.OnStepComplete(delegate()
			{
				_blinkRoot.gameObject.SetActive(true);
			})
		);

		mySequence.Append(HOTween.To(transform, t, 
		                             new TweenParms()
		                             .Prop("localPosition", Vector3.zero, true)
		                             .OnComplete(delegate()
			                         {
				                         _blinkRoot.gameObject.SetActive(false);
			                         })
		));
		
		mySequence.Append(HOTween.To(_blinkRoot, t, 
		                             new TweenParms()
		                             .Prop("localPosition", Vector3.zero, true)
									)
		);

		mySequence.Play();

		_sequence.Add(mySequence);
	}
}

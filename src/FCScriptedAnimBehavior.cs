/*
 * Plays a list of scripted position tweens in order once the component starts. Each entry waits
 * its delay, then moves its transform by an offset along an animation curve, either once, forever,
 * or forever back and forth. An entry that loops never finishes, so entries listed after a looping
 * one never run.
 */
using UnityEngine;

using System.Collections;

public class FCScriptedAnimBehavior : MonoBehaviour {
	public FCScriptedAnim[] _anims;

	private void Start() {
		if ( _anims.Length > 0 ) {
			StartCoroutine(Animate());
		}
	}
	
	private IEnumerator Animate() {
		for ( int i = 0; i < _anims.Length; i++ ) {
			FCScriptedAnim anim = _anims[i];
			
			if ( anim._delay > 0 ) {
				yield return new WaitForSeconds(anim._delay);
			}
			
			if ( anim._loopType == FCScriptAnimLoopType.OneTime ) {
				yield return StartCoroutine(RunAnim(anim));
			} 
			else if ( anim._loopType == FCScriptAnimLoopType.Continuous ) {
				while ( true ) {
					yield return StartCoroutine(RunAnim(anim));
				}
			} 
			else if ( anim._loopType == FCScriptAnimLoopType.BackAndForth ) {
				while ( true ) {
					yield return StartCoroutine(RunAnim(anim));
					// Negating the offset sends the next run back from where the previous run
					// ended. The second negation restores it, so each pass of the loop starts with
					// the offset as authored.
					anim._position = anim._position * -1;
					yield return StartCoroutine(RunAnim(anim));
					anim._position = anim._position * -1;
				}
			}
		}
	}
	
	private IEnumerator RunAnim(FCScriptedAnim anim) {
		// A zero offset makes the run finish at once, without waiting a frame. Start and end are
		// read from the transform's current position, so every run moves relative to wherever the
		// object is now.
		if ( anim._position != Vector3.zero ) {
			Vector3 startPos, endPos;
			if ( anim._coordinatesType == FCScriptAnimCoordinatesType.World ) {
				startPos = anim._t.position;
				endPos = startPos + anim._position;
			} else {
				startPos = anim._t.localPosition;
				endPos = startPos + anim._position;
			}
		
			float t = 0;
			float time = 0;	
			while ( t < 1 ) {
				// The value t is computed before time advances, so the first frame evaluates the
				// curve at 0. For example, with _time 1 and steps of 0.3 s, t goes 0, 0.3, 0.6,
				// 0.9, 1.2, and the curve is sampled slightly past 1 on the last frame.
				t = time / anim._time;
				time += Time.deltaTime;
				if ( anim._coordinatesType == FCScriptAnimCoordinatesType.World ) {
					anim._t.position = Vector3.Lerp (startPos, endPos, anim._curve.Evaluate(t));
				} else {
					anim._t.localPosition = Vector3.Lerp (startPos, endPos, anim._curve.Evaluate(t));
				}
				yield return 1;
			}
		}
	}
}

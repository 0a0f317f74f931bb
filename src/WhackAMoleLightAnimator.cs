/*
 * Starts endless linear yoyo tweens on this object's local rotation toward _rotationFinal and,
 * when enabled and a Light is present, on its intensity toward _intensityFinal.
 */
using UnityEngine;
using Holoville.HOTween;

public class WhackAMoleLightAnimator : MonoBehaviour
{
	public bool _animateRotation = true;
	public float _rotationDelay;
	public float _rotationTime = 3;
	public Vector3 _rotationFinal = Vector3.zero;

	public bool _animateIntensity;
	public float _intensityDelay;
	public float _intensityTime = 3;
	public float _intensityFinal = 1;

	void Start()
	{
		if (_animateRotation) {
			// Loops(-1, Yoyo) repeats forever, going to the final value and back. The delay is
			// drawn from 0 to _rotationDelay, so otherwise identical lights start at different
			// times.
			HOTween.To(transform, _rotationTime, new TweenParms()
		               .Prop("localRotation", Quaternion.Euler(_rotationFinal))
		               .Ease(EaseType.Linear)
		               .Loops(-1, LoopType.Yoyo)
		               .Delay(UnityEngine.Random.Range(0, _rotationDelay)));
		}

		if (_animateIntensity) {
			// Without a Light component the intensity tween is skipped.
			Light lightComponent = GetComponent<Light>();
			if (lightComponent != null) {
				HOTween.To(lightComponent, _intensityTime, new TweenParms()
				           .Prop("intensity", _intensityFinal)
				           .Ease(EaseType.Linear)
				           .Loops(-1, LoopType.Yoyo)
				           .Delay(UnityEngine.Random.Range(0, _intensityDelay)));
			}
		}
	}
}

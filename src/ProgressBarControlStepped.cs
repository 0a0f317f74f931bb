using System.Collections;
using UnityEngine;

/// <summary>
/// A progress bar made of segments lit from the first: a value within the range lights the share
/// of the segments it stands for. Animated, the segments light (or go out) one at a time.
/// </summary>
public class ProgressBarControlStepped : MonoBehaviour
{
	public GameObject[] _steps;
	public float _stepTime = 0.05f;

	private float _minValue = 0f;
	private float _maxValue = 1f;
	private int _litSteps = -1;
	private int _targetSteps;
	private Coroutine _stepping;

	public void SetValueRange(float minValue, float maxValue)
	{
		_minValue = minValue;
		_maxValue = maxValue;
	}

	public void SetValue(float value, bool animate)
	{
		float share = (_maxValue > _minValue) ? Mathf.Clamp01((value - _minValue) / (_maxValue - _minValue)) : 0f;
		_targetSteps = Mathf.FloorToInt(share * _steps.Length);

		if (!animate || _litSteps < 0)
		{
			if (_stepping != null)
			{
				StopCoroutine(_stepping);
				_stepping = null;
			}
			LightSteps(_targetSteps);
		}
		else if (_stepping == null)
		{
			_stepping = StartCoroutine(StepToTarget());
		}
	}

	private IEnumerator StepToTarget()
	{
		while (_litSteps != _targetSteps)
		{
			LightSteps(_litSteps + (_targetSteps > _litSteps ? 1 : -1));
			yield return new WaitForSeconds(_stepTime);
		}
		_stepping = null;
	}

	private void LightSteps(int count)
	{
		_litSteps = count;
		for (int i = 0; i < _steps.Length; i++)
		{
			_steps[i].SetActive(i < count);
		}
	}
}

using UnityEngine;

/// <summary>
/// A progress bar made of segments lit from the first: a value within the range lights the share
/// of the segments it stands for.
/// </summary>
public class ProgressBarControlStepped : MonoBehaviour
{
	public GameObject[] _steps;

	private float _minValue = 0f;
	private float _maxValue = 1f;

	public void SetValueRange(float minValue, float maxValue)
	{
		_minValue = minValue;
		_maxValue = maxValue;
	}

	/// <summary>Lights the share of the segments at once; animate is not acted on (callers pass false).</summary>
	public void SetValue(float value, bool animate)
	{
		float share = (_maxValue > _minValue) ? Mathf.Clamp01((value - _minValue) / (_maxValue - _minValue)) : 0f;
		LightSteps(Mathf.FloorToInt(share * _steps.Length));
	}

	private void LightSteps(int count)
	{
		for (int i = 0; i < _steps.Length; i++)
		{
			_steps[i].SetActive(i < count);
		}
	}
}

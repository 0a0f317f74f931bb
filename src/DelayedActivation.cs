using System.Collections;
using UnityEngine;

/// <summary>
/// Part of an animation: each time it is enabled its objects are switched off and come on again
/// after the delay.
/// </summary>
public class DelayedActivation : MonoBehaviour
{
	public GameObject[] _objects;
	public float _delay;

	void OnEnable()
	{
		for (int i = 0; i < _objects.Length; i++)
		{
			_objects[i].SetActive(false);
		}
		StartCoroutine(ActivateAfterDelay());
	}

	private IEnumerator ActivateAfterDelay()
	{
		yield return new WaitForSeconds(_delay);

		for (int i = 0; i < _objects.Length; i++)
		{
			_objects[i].SetActive(true);
		}
	}
}

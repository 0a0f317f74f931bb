using UnityEngine;

/// <summary>
/// The cameras that draw symbol animations off screen. The animations live under _animationsRoot:
/// each spin hides the ones left from the last spin, and leaving the machine removes them.
/// </summary>
public class OffScreenCameras : MonoBehaviour
{
	public static OffScreenCameras instance;

	public Transform _animationsRoot;

	private void Awake()
	{
		instance = this;
	}

	/// <summary>Hides the animations of the last spin.</summary>
	public void ResetForSpin()
	{
		foreach (Transform anim in _animationsRoot)
		{
			anim.gameObject.SetActive(false);
		}
	}

	/// <summary>Removes every animation.</summary>
	public void CleanAnimations()
	{
		foreach (Transform anim in _animationsRoot)
		{
			Destroy(anim.gameObject);
		}
	}
}

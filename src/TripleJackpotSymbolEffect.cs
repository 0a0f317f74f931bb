using UnityEngine;

/// <summary>
/// The effect a theme shows when three jackpot symbols land; the machine stops it when it resets
/// for the next spin.
/// </summary>
public class TripleJackpotSymbolEffect : MonoBehaviour
{
	public GameObject _effect;

	public void StopAnimation()
	{
		_effect.SetActive(false);
	}
}

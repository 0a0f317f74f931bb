using UnityEngine;

/// <summary>
/// The particles that run along a payline as it is drawn. Simplify swaps the particle system for a
/// plain trail, for when many lines are drawn at once.
/// </summary>
public class PaylineFx : MonoBehaviour
{
	public ParticleSystem _fx;
	public GameObject _simpleTrail;

	[System.NonSerialized]
	public Transform _t;

	void Awake()
	{
		_t = transform;
	}

	public void Simplify()
	{
		_fx.Stop();
		_fx.gameObject.SetActive(false);
		_simpleTrail.SetActive(true);
	}
}

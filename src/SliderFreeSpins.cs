using UnityEngine;

/// <summary>
/// The free-spins notice slider; the machine hides it when a bonus game or free spins end and when
/// it goes back to the lobby.
/// </summary>
public class SliderFreeSpins : SliderOutOfBoosts
{
	public static SliderFreeSpins instance;

	public GameObject _go { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		instance = this;
		_go = gameObject;
	}
}

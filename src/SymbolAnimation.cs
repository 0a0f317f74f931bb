using UnityEngine;

/// <summary>
/// The root of a symbol's custom art: a prefab (animated or static) shown on a reel cell, in the
/// paytable or over an expanding symbol in place of the symbol's plain sprite.
/// </summary>
public class SymbolAnimation : MonoBehaviour
{
	[System.NonSerialized]
	public Transform _t;

	protected virtual void Awake()
	{
		_t = transform;
	}
}

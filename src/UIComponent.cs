using System;
using UnityEngine;

/// <summary>
/// A screen part (top bar, lobby middle, bottom) that UiManager slides in and out: it keeps its
/// transform, its object and the local position it was laid out at.
/// </summary>
public class UIComponent : MonoBehaviour
{
	[NonSerialized]
	public Transform _t;
	[NonSerialized]
	public GameObject _go;
	[NonSerialized]
	public Vector3 _startPosition;

	void Awake()
	{
		_t = transform;
		_go = gameObject;
		_startPosition = _t.localPosition;
	}
}

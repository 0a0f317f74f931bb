using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A chest of the level-up prize pick. While it is set for picking, a tap reports it through
/// OnClick; the level-up animation then opens it and marks it picked.
/// </summary>
public class TreasureChestButton : MonoBehaviour, IPointerClickHandler
{
	public GameObject _highlight;

	[NonSerialized]
	public Transform _t;
	[NonSerialized]
	public bool _wasPicked;

	public event Action<TreasureChestButton> OnClick;

	private bool _pickable;

	void Awake()
	{
		_t = transform;
	}

	public void SetForPicking()
	{
		_pickable = true;
	}

	public void MakeDisabled()
	{
		_pickable = false;
	}

	public void Highlight()
	{
		_highlight.SetActive(true);
	}

	public void StopHighlight()
	{
		_highlight.SetActive(false);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (_pickable && OnClick != null)
		{
			OnClick(this);
		}
	}
}

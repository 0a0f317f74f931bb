using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
[RequireComponent(typeof(VerticalLayoutGroup))]
public class UIColumn : MonoBehaviour
{
	public bool _isReserved; // Set false when we actually want to fill the column. This will allow the grid to place a promo you desire. Expects you'll edit this number manually at runtime, before the lobby is loaded
	public int _maxItems = 2;
	private RectTransform _trans;

	public VerticalLayoutGroup _vGroup;

	private void Awake()
	{
		_vGroup = GetComponent<VerticalLayoutGroup>();
	}

	/// <summary>
	/// A reserved column counts as full, so the grid skips it and leaves room for a promo.
	/// </summary>
	public bool _isFull => _isReserved || !(_childs < _maxItems);

	public int _childs => _cachedTransform.childCount;

	public RectTransform _cachedTransform
	{
		get
		{
			if(this._trans == null)
			{
				this._trans = this.transform as RectTransform;
			}
			return this._trans;
		}
	}

	public void Resize()
	{
		// Halves the current height; 100 becomes 50.
		Resize((int) (_cachedTransform.sizeDelta.y / 2));
	}

	public void Resize(int height)
	{
		// The layout group runs only at height zero; any other height disables it so the manual
		// size holds.
		_vGroup.enabled = height == 0; //Disable the layout role if we are resizing, otherwise it spazzes. This also allows us to set the size dynamically.
		
		Vector2 size = new Vector2(_cachedTransform.sizeDelta.x, height);
		_cachedTransform.sizeDelta = size;
	}
}

using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One option on a pick screen: its id (the free-spins option's colour, also the wild's skin name)
/// and the multiplier set it stands for. A tap on it fires OnClick.
/// </summary>
public class OptionPickScreenButton : MonoBehaviour, IPointerClickHandler
{
	public string _pickOptionId;
	public FreeSpinsWithMultipliers.Multipliers _multiplier;

	public event Action<OptionPickScreenButton> OnClick;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (OnClick != null)
		{
			OnClick(this);
		}
	}
}

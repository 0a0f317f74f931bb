using System;
using UnityEngine;

/// <summary>
/// The window for a locked machine that keys unlock. With enough keys it shows the price and a buy
/// button (OnBuy asks KeyManagerUI to pay and unlock; the keys fly into _smallKeyT and the window
/// closes when the last one lands). Without, it shows what the machine requires. When the window
/// goes, OnBeforeDestroy lets the tile that opened it start the machine it unlocked.
/// </summary>
public class KeyManagerWindow : FullScreenWindow
{
	[NonSerialized]
	public string _themeId;
	[NonSerialized]
	public UnityEngine.Object _sender;

	public Transform _smallKeyT;
	public TextBoxProxy _priceText;
	public TextBoxProxy _detailsText;
	public GameObject _buyButton;

	public event Action<KeyManagerWindow> OnBuy;
	public event Action<KeyManagerWindow> OnBeforeDestroy;

	private bool _bought;

	public override void Start()
	{
		base.Start();
		DoneLoading();
	}

	/// <summary>
	/// Enough keys: the prefab's unlock layout with the price filled in.
	/// </summary>
	public void SetFromPrefab(int keyCost)
	{
		_priceText.text = string.Format("{0} key{1}", keyCost, keyCost == 1 ? "" : "s");
		_buyButton.SetActive(true);
	}

	/// <summary>
	/// Too few keys: the requirement in place of the price, and no buy button.
	/// </summary>
	public void SetLocked(int keyCost, string priceText, string detailsText)
	{
		_priceText.text = priceText;
		_detailsText.text = detailsText;
		_buyButton.SetActive(false);
	}

	public void BuyButtonClicked()
	{
		if (_bought)
		{
			return;
		}
		_bought = true;
		_buyButton.SetActive(false);

		if (OnBuy != null)
		{
			OnBuy(this);
		}
	}

	/// <summary>
	/// The last key has landed: the machine is unlocked and the window closes.
	/// </summary>
	public void AnimationIsCompleted()
	{
		Hide(true);
	}

	void OnDestroy()
	{
		if (OnBeforeDestroy != null)
		{
			OnBeforeDestroy(this);
		}
	}
}

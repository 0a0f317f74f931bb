/*
 * Fills one coin-package tile in the store from an IAPPackageData: base and total coins, a bonus
 * percentage tinted with the player's VIP level colour, VIP points and a price. IAPScreen creates
 * the tiles and calls SetPackageData and SetHighlight on them. The tile's buy button goes back
 * through IAPScreen.instance to buy this tile's package.
 */
using System;


using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class IAPPackage : MonoBehaviour 
{
	/// <summary>
	/// Set by SetPackageData. IAPScreen reads it when this tile is selected or when it matches a
	/// purchased sku against the tiles.
	/// </summary>
	public IAPPackageData _data;

	public TextBoxProxy _baseCreditAmount;
	public TextBoxProxy _symbol;
	public TextBoxProxy _percentBonus;
	public LayoutElement _baseCoinAndPercentageBox;
	public float _valueAddSaleBoxWidth;
	public TextBoxProxy _totalCredits;
	public TextBoxProxy _beforeDollarPrice;
	public TextBoxProxy _dollarPrice;
	public TextBoxProxy _vipPoints;
	public Transform _t;
	public RectTransform _hotTag;

	[Serializable]
	public struct HighlightImage
	{
		public Image _elementImage;
		public Sprite _normal;
		public Sprite _highlight;

		public void Highlight()
		{
			_elementImage.sprite = _highlight;
		}

		public void UnHighlight()
		{
			_elementImage.sprite = _normal;
		}
	}
	public HighlightImage[] _highlightImages;

	public string _bonusPercentPreText;

	private void Awake()
	{
		// Cached here because IAPScreen parents the tile through _t right after Instantiate, so
		// Awake must already have run by then.
		_t = transform;
	}

	/// <summary>
	/// Buttons
	/// </summary>
	public void BuyButtonClicked()
	{
		IAPScreen.instance.SelectPackageAndPurchase(this);
	}

	/// <summary>
	/// Data
	/// </summary>
	public void SetPackageData(IAPPackageData data)
	{
        VipManagerModel vip = Brain.instance._vipManagerModel;

		_data = data;
		if (_baseCreditAmount != null)
			_baseCreditAmount.text = data.baseCreditAmount.ToString("##,#");
		if (_symbol != null)
		{
			if(GameSettings.instance._isSlotsVacation)
			{
				_symbol.text = "X";
			}
			else
				_symbol.text = "+";
		}
		if (_percentBonus != null)
		{
			// for slot vacation, total bonus is + value * multiplier, for non slot vacation
			// the multiplier IS included in the value multiplier so we need to subtract 1
			float percentBonus = 0f;
            if(data.noMultiplier)
            {
                percentBonus = data.percentBonus;
            }
			else if(GameSettings.instance._isSlotsVacation)
			{
                percentBonus = data.percentBonus * (1f + vip.GetCurrentCoinPackageMultiplier());
			}
			else
                percentBonus = data.percentBonus * (1f + vip.GetCurrentCoinPackageMultiplier()) - 1f;
			
			string vipTextHex = VipManagerView.instance.GetTextColorHexForLevel(vip.GetCurrentLevel());
			_percentBonus.text = string.Format("<#{0}>{1}</color>", vipTextHex, (_bonusPercentPreText + percentBonus.ToString("#0%")));
		}
		if (_vipPoints != null)
		{
			_vipPoints.text = data.GetFinalVIPPointsAmount().ToString("N0");
		}
		if (_totalCredits != null)
		{
            _totalCredits.text = data.FinalCoinAmount(Brain.instance._vipManagerModel).ToString("##,#");
		}

		if (data == null || String.IsNullOrEmpty(data.sku))
		{
			_dollarPrice.text = "??";
		}
		else if(IAPManager.instance != null && IAPManager.instance._skuPrices != null && IAPManager.instance._skuPrices.ContainsKey(data.sku))
		{
			_dollarPrice.text = IAPManager.instance._skuPrices[data.sku];
		}
		else
		{
			_dollarPrice.text = string.Format ("{0:C}", data.dollarPrice);
		}
	}

	/// <summary>
	/// Sale
	/// </summary>
	public void SetHighlight(bool highlight)
	{
		if (_hotTag != null)
			_hotTag.gameObject.SetActive(highlight);

		// Each element is a struct copy, but Highlight and UnHighlight write through the Image
		// reference it holds, so the displayed image still changes.
		foreach(HighlightImage image in _highlightImages)
		{
			if (highlight)
				image.Highlight();
			else
				image.UnHighlight();
		}
	}
}

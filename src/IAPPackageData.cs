using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One coin package of the store: what it costs, how many coins and VIP points it gives. The store's
/// own packages come from IAPManager's catalog; promos carry their own (set in the promo prefab, or
/// sent by the server inside PromoInfo, whose signed hash includes ToString()).
/// </summary>
[Serializable]
public class IAPPackageData
{
	public string sku;
	/// <summary>The sku as reported to tracking.</summary>
	public string baseSku;
	public float dollarPrice;
	public double baseCreditAmount;
	/// <summary>
	/// For the store's packages, the multiplier on the base coins before the VIP coin package
	/// multiplier (1.5 shows as "+50%" at VIP 0); for a package with noMultiplier, the plain bonus
	/// added to the base coins (0.5 is +50%).
	/// </summary>
	public float percentBonus;
	public int vipPoints;
	/// <summary>3 is the highlighted package, 7 the high-dollar one shown only to spenders.</summary>
	public int packageType;
	public string percentDiscount;
	/// <summary>Set on promo packages: the VIP multipliers do not apply.</summary>
	public bool noMultiplier;

	public IAPPackageData()
	{
	}

	/// <summary>
	/// A package for a sale promo: the coin amount is final, so no bonus or VIP multiplier applies.
	/// </summary>
	public IAPPackageData(float coins, string sku, int vipPoints)
	{
		this.sku = sku;
		this.baseSku = sku;
		this.baseCreditAmount = coins;
		this.vipPoints = vipPoints;
		this.percentBonus = 0f;
		this.noMultiplier = true;
		this.dollarPrice = IAPManager.instance != null ? IAPManager.instance.GetUsdPriceForSku(sku) : 0f;
	}

	/// <summary>
	/// The coins the package pays: base × (1 + bonus) for a promo package; otherwise
	/// base × bonus multiplier × (1 + the player's VIP coin package multiplier).
	/// </summary>
	public double FinalCoinAmount(VipManagerModel vip)
	{
		if (noMultiplier)
		{
			return Math.Round(baseCreditAmount * (1.0 + percentBonus));
		}
		return Math.Round(baseCreditAmount * percentBonus * (1.0 + vip.GetCurrentCoinPackageMultiplier()));
	}

	/// <summary>
	/// The VIP points the package pays, with the player's VIP point multiplier unless noMultiplier.
	/// </summary>
	public float GetFinalVIPPointsAmount()
	{
		if (noMultiplier)
		{
			return vipPoints;
		}
		return Mathf.Round(vipPoints * Brain.instance._vipManagerModel.GetCurrentVipPointMultiplier());
	}

	/// <summary>
	/// The package's text in a promo's signed hash: sku|coins|bonus|vip points|type|discount, numbers
	/// in invariant culture ("R" for the floating point ones).
	/// </summary>
	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}|{4}|{5}",
			sku,
			baseCreditAmount.ToString("R", CultureInfo.InvariantCulture),
			percentBonus.ToString("R", CultureInfo.InvariantCulture),
			vipPoints,
			packageType,
			percentDiscount);
	}
}

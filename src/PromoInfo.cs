/*
 * Describes one promotion received as a validating message: its date window, VIP targeting,
 * trigger times and sale details. It decides whether the promo is currently valid and builds the
 * comma-separated text used by the base message's hash.
 */
using UnityEngine;
using System;

public class PromoInfo : ValidatingMessage {
	public string _coinStoreName;
	public string _id;
	public string _segmentName;
	public string _url;
	public double _triggerTime;
	public double _retriggerTime;
	public int _showTime;
	public int _priority;
	public string _vipLevel;
	public DateTime _startDateUTC;
	public DateTime _endDateUTC;
	public string _sku;
	public double _coinAmount;
	public int _vipPoints;
	public IAPPackageData[] _iapPackageData;

	public string _Sku {
		get {
			// Concatenating with String.Empty turns a null _sku into "", so this property never
			// returns null.
			return String.Empty + _sku;
		}
	}
	
	public double GetShowtimeMinutes () {
		// The trigger time is capped at the time the promo has left. With a 60-minute trigger and
		// 20 minutes until the end, it returns 20. A promo that has already ended returns the
		// plain trigger time.
		if ( _endDateUTC > DateTime.UtcNow ) {
			if ( ( DateTime.UtcNow.AddMinutes( _triggerTime ) > _endDateUTC ) ) {
				return _endDateUTC.Subtract( DateTime.UtcNow ).TotalMinutes;
			}
		}
		return _triggerTime;
	}
	
	public double GetReshowTimeMinutes () {
		return _retriggerTime;
	}

	public bool IsSalePromo() {
		return _sku.IsNotEmpty();
	}

	public bool IsCoinStorePromo() {
		return _iapPackageData != null && _iapPackageData.Length > 0;
	}

	public string GetUniqueId() {
		return _segmentName + "-" + _id;
	}

	public bool IsCurrentlyValidPromo() {
		// is it in range?
		bool valid = true;
		// A forced promo skips every other check.
		if(PromoManager.instance.IsForcedPromo(this)){
			return true;
		}
		if( _startDateUTC > DateTime.UtcNow ){
			valid = false;
		}
		// An end date within a month of DateTime.MinValue counts as unset, so the promo never
		// expires.
		if( _endDateUTC > DateTime.MinValue.AddMonths(1) && _endDateUTC < DateTime.UtcNow ){
			valid = false;
		}
		// An empty level or "All" matches every player. Any other level must equal the current VIP
		// level name, ignoring case.
		if(!String.IsNullOrEmpty(_vipLevel) 
		   && _vipLevel != "All"
		   && _vipLevel.ToLower() != Brain.instance._vipManagerModel.GetCurrentVipLevelName().ToLower()) {
			valid = false;
		}
		if(_sku.IsNotEmpty() && !IAPManager.instance.IsValidSku(_Sku)) {
			ZENLANIX.Debug.LogError("PROMO WITH INVALID SKU THROWN OUT! " + _id + " Sku: " + _sku);
			valid=false;
		}

		// All checks run even after one fails, so an invalid sku is still logged when the dates
		// are also out of range.
		return valid;
	}
	
	/// <summary>
	/// The field order is fixed, and each value is followed by a comma. Reordering or adding fields
	/// changes the message. The start and end dates are not part of it.
	/// </summary>
	public override string GetHashMessage() {
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		
		sb.Append(_id);
		sb.Append(COMMA);
		sb.Append(_segmentName);
		sb.Append(COMMA);
		sb.Append(_url);
		sb.Append(COMMA);
		sb.Append(_triggerTime);
		sb.Append(COMMA);
		sb.Append(_retriggerTime);
		sb.Append(COMMA);
		sb.Append(_showTime);
		sb.Append(COMMA);
		sb.Append(_priority);
		sb.Append(COMMA);
		sb.Append(_vipLevel);
		sb.Append(COMMA);
		sb.Append(_sku);
		sb.Append(COMMA);
		sb.Append(_coinAmount);
		sb.Append(COMMA);
		sb.Append(_coinStoreName);
		sb.Append(COMMA);
		if(_iapPackageData != null && _iapPackageData.Length > 0) {
			for(int i = 0; i < _iapPackageData.Length; i++) {
				// Each package contributes its ToString text, so the message depends on how
				// IAPPackageData formats itself.
				sb.Append(_iapPackageData[i].ToString());
				sb.Append(COMMA);
			}
		}
		sb.Append(_vipPoints);
		sb.Append(COMMA);
		
		return sb.ToString();
	}
}

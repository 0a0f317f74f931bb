/*
 * Keeps the coin balance in persisted data, adds gains to the lifetime total, raises
 * _onCreditsSubtracted for losses, and can forward the change to a CreditBalance view. Unless
 * built for the simulator it waits for DataPersister to load, and AddCredits needs that load
 * finished because it writes through _pd.
 */
using UnityEngine;
using System;

public class CreditBalanceModel
{
	private PersistedData _pd;

	public double _startCredits;
	public CreditBalance _view;

	public event Action<double, double> _onCreditsSubtracted;

	public CreditBalanceModel (bool fromSimulator = false) 
	{
		if(!fromSimulator) {
			DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
		}
	}

	private void OnDataLoaded(PersistedData pd)
	{
		_pd = pd;
		_startCredits = (double)pd.numCoins;
	}
	
	public enum Giver {
		Normal,
		IAP
	};

	public virtual void AddCredits(double amt, bool addToView = false, Giver giver = Giver.Normal, double betOverride = 0) 	
	{
		_pd.numCoins += amt;

		// A zero amount takes the subtraction branch, so the event fires with 0.
		bool subtractCredits = false;
		if (amt > 0)
		{
			_pd.numCoinsEver += amt;
		}
		else
		{
			OnCreditsSubtracted(amt * -1, _pd.numCoins);
			subtractCredits = true;
		}

		if (addToView && _view != null) {
			_view.AddCredits(amt, subtractCredits, false, giver, "", betOverride);
		}
	}

	public void OnCreditsSubtracted(double subtractedAmount, double newTotal)
	{
		if (_onCreditsSubtracted != null)
		{
			_onCreditsSubtracted(subtractedAmount, newTotal);
		}
	}
}

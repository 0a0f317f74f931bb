/*
 * Gives a treasure prize to the player and names prize types. The static GivePrize changes game
 * data only, picking a Give*Model method by type. The instance GivePrize uses this prize's _type,
 * _quantity and _view. Its SyncType flags pick whether on-screen effects (View), data changes
 * (Model) or both happen. Each instance handler calls the matching static model method for its
 * Model part, so the static and instance paths change the data in the same way. The completion
 * callback is used only by the non-classic coin path (after 1.5 seconds) and the unknown-type path
 * (immediately).
 */
using System;
using UnityEngine;

public class TreasurePrize : FCMonoBehaviour
{
	private Brain _brain
	{
		get
		{
			// Reads Brain.instance on every access and is not cached.
			return Brain.instance;
		}
	}

	public TreasurePrizeType _type;
	public double _quantity;
	public bool _giveCoinPrize;
	[MultilineAttribute] // makes a text box in inspector
	public string _description = string.Empty;
	public string _name;
	public tk2dSprite _sprite;
	
	[HideInInspector]
	public TreasurePrizeAnimator _view;

	public void SetQuantity(double quantity, bool addCoinsToBank)
	{
		_quantity = quantity;
		// Only GiveCoins reads this flag. When it is false, that handler returns before doing
		// anything.
		_giveCoinPrize = addCoinsToBank;
	}

	#region Giving prizes

	public static void GivePrize(Brain brain, TreasurePrizeType type, double quantity)
	{
		Action<Brain, double> giveAction = null;
		switch (type)
		{
			case TreasurePrizeType.CoinVariableAmount:
				giveAction = GiveCoinsModel;
				break;
			case TreasurePrizeType.ExperienceVariableAmount:
				giveAction = GiveExperienceModel;
				break;
			case TreasurePrizeType.VIPPoints:
				giveAction = GiveVIPPointsModel;
				break;
			case TreasurePrizeType.MaxBet:
				giveAction = GiveMaxBetModel;
				break;
			case TreasurePrizeType.Key:
				giveAction = GiveKeyModel;
				break;
			default:
				// Unlisted types, and all types not handled here, go to an empty method, so
				// nothing is given.
				giveAction = GiveUnknownModel;
				break;
		}

		if (giveAction != null)
		{
			giveAction.Invoke(brain, quantity);
		}
	}

	// Model changers
	private static void GiveCoinsModel(Brain brain, double quantity)
	{
		brain._credits.AddCredits(quantity);
	}
	
	private static void GiveExperienceModel(Brain brain, double quantity)
	{
		brain._xp.AddExperienceRaw(quantity);
	}
	
	private static void GiveVIPPointsModel(Brain brain, double quantity)
	{
		// Uses the no-multiplier add, so callers must apply any VIP multiplier first, as
		// GiveVIPPoints does.
		brain._vipManagerModel.AddPointsNoMult((float) quantity, TrackingEventSub2.level_up, ServerTimeManager.instance.GetServerTimeUtcNow(false));
	}

	private static void GiveMaxBetModel(Brain brain, double quantity)
	{
		// Ignores quantity and only asks the slot model to update its bet amounts.
		brain._slotMachineModel.UpdateBetAmounts(true);
	}
	
	private static void GiveKeyModel(Brain brain, double quantity)
	{
		// The cast truncates, so a quantity of 2.9 adds 2 keys.
		brain._keyManager.AddKeys((int) quantity);
	}

	private static void GiveUnknownModel(Brain brain, double quantity)
	{
	}

	#endregion

	#region Meta info about prizes
	public static string GetNameForPrize(TreasurePrizeType prizeType)
	{
		if (IsCoinGift(prizeType))
		{
			return "Coins";
		}
		else if (prizeType == TreasurePrizeType.ExperienceVariableAmount)
		{
			return "Experience";
		}
		else if (prizeType == TreasurePrizeType.Key)
		{
			return "Key";
		}
		else if (prizeType == TreasurePrizeType.VIPPoints)
		{
			return "VIP Points";
		}
		return "Prize";
	}
	
	public static string GetNameForPrize(TreasurePrizeType prizeType, double quantity)
	{
		if (IsCoinGift(prizeType))
		{
			return "Coins";
		}
		else if (prizeType == TreasurePrizeType.ExperienceVariableAmount)
		{
			return "Experience";
		}
		else if (prizeType == TreasurePrizeType.Key)
		{
			// Only this overload makes the name plural, and only for keys. MaxBet and other
			// unnamed types fall through to "Prize".
			return (quantity > 1 ? "Keys" : "Key");
		}
		else if (prizeType == TreasurePrizeType.VIPPoints)
		{
			return "VIP Points";
		}
		return "Prize";
	}

	public static bool IsCoinGift(TreasurePrizeType prizeType)
	{
		return prizeType == TreasurePrizeType.CoinVariableAmount;
	}
	#endregion



	private void GiveBoost(Action onPrizeGiveCb, SyncType syncType)
	{
	}

	public void GivePrize(Action onPrizeGiveCb, SyncType syncType = SyncType.ModelView)
	{
		Action<Action, SyncType> giveAction = null;
		switch (_type)
		{
			case TreasurePrizeType.CoinVariableAmount:
				giveAction = GiveCoins;
				break;
			case TreasurePrizeType.ExperienceVariableAmount:
				giveAction = GiveExperience;
				break;
			case TreasurePrizeType.VIPPoints:
				giveAction = GiveVIPPoints;
				break;
			case TreasurePrizeType.MaxBet:
				giveAction = GiveMaxBet;
				break;
			case TreasurePrizeType.Key:
				giveAction = GiveKey;
				break;
			default:
				giveAction = GiveUnknown;
				break;
		}

		if (giveAction != null)
		{
			giveAction.Invoke(onPrizeGiveCb, syncType);
		}
	}
	
	private void GiveCoins(Action onPrizeGiveCb, SyncType syncType)
	{
		if (!_giveCoinPrize) return;

		// The View part runs before the Model part, so the credit animation starts before the bank
		// balance changes.
		if ((syncType & SyncType.View) != 0)
		{
			Transform fromLocation = (_view != null) ? _view.transform : transform;
			
			// Show prize
			if (_view != null)
			{
				_view.ShowText(_quantity);
			}
			
			if (!GameSettings.instance._isClassic) // NON CLASSIC
			{			
				Vector3 bottom = Vector3.zero;
				
				if (SlotMachine.instance._model._isFreeSpinning)
				{
					// During free spins the coins fly toward this fixed screen point. Otherwise
					// they use Vector3.zero.
					bottom = new Vector3(512f, 300f, fromLocation.position.z);
				}

				CreditBalance creditBalance = _brain._slotMachineModel._isFreeSpinning ? CreditBalance.instanceFreeSpin : CreditBalance.instanceTotalCredits;
				creditBalance.AddCredits(_quantity, false, false, CreditBalanceModel.Giver.Normal);
				
				SpewManager.instance.SpewCoinsLoop(1.5f, fromLocation, Vector3.zero, creditBalance, bottom, 0.0);
				
				// The delay matches the 1.5-second spew, so the callback runs when the coins have
				// landed.
				HelperMethods.CallAfterDelay(onPrizeGiveCb, 1.5f);
			}
			else // CLASSIC
			{
				// Loops the coin sound for the count-up time worked out from the prize size and
				// the default bet. The matching AddCredits call uses the same bet value, so the
				// sound and the count-up stay in step.
				SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(_quantity, GameSettings.instance._defaultBetAmountForCoinCountup));
				CreditBalance.instanceTotalCredits.AddCredits(_quantity, false, false, CreditBalanceModel.Giver.Normal, string.Empty, GameSettings.instance._defaultBetAmountForCoinCountup);
			}
		}

		if ((syncType & SyncType.Model) != 0)
		{
			GiveCoinsModel(_brain, _quantity);
		}
	}

	private void GiveExperience(Action onPrizeGiveCb, SyncType syncType)
	{
		// The VIP XP multiplier is applied once here, so the data change and the shown text match.
		// For example, 100 with a 1.5 multiplier gives 150.
		double xpToAdd = _quantity * Brain.instance._vipManagerModel.GetCurrentXpMultiplier();

		if ((syncType & SyncType.Model) != 0)
		{
			GiveExperienceModel(_brain, xpToAdd);
		}

		if ((syncType & SyncType.View) != 0)
		{
			Transform fromLocation = (_view != null) ? _view.transform : transform;

			// Show prize
			if (_view != null)
			{
				_view.ShowText(xpToAdd);
			}

			// Passes the depth gap between the source and the star target, so the stars start at
			// the source's depth.
			float depthOffset = fromLocation.position.z - ExpManager.instance._starT.position.z;
			ExpManager.instance.AddFakeExperienceWithSpewingStars(xpToAdd, fromLocation, 5f, false, 1.0, false, 70f, 250f, false, -50f, depthOffset);
		}
	}

	private void GiveVIPPoints(Action onPrizeGiveCb, SyncType syncType)
	{
		if ((syncType & SyncType.Model) != 0)
		{
			GiveVIPPointsModel(_brain, _quantity * _brain._vipManagerModel.GetCurrentVipPointMultiplier());
		}

		if ((syncType & SyncType.View) != 0)
		{
			if (_view != null)
			{
				// Shows the multiplied amount, matching what the model receives.
				_view.ShowText(_quantity * _brain._vipManagerModel.GetCurrentVipPointMultiplier());
			}

			VipManagerView.instance.AnimateVipPoints();
		}
	}

	private void GiveMaxBet(Action onPrizeGiveCb, SyncType syncType)
	{
		SlotMachineModel slotModel = _brain._slotMachineModel;

		// Either flag makes the change, so even a View-only call updates the bet amounts.
		if (((syncType & SyncType.Model) != 0) ||
			((syncType & SyncType.View) != 0))
		{
			GiveMaxBetModel(_brain, _quantity);

			SlotMachine.instance.ChangeBetIndex(0, false);

			if (_view != null)
			{
				// Reads the last bet amount after the update, so the shown number is the new
				// highest bet.
				_view.ShowText(slotModel._betAmounts[slotModel._betAmounts.Length - 1]);
			}
		}
	}

	private void GiveKey(Action onPrizeGiveCb, SyncType syncType)
	{
		int keysAdded = (int) _quantity;
	
		if (((syncType & SyncType.View) != 0) && (KeyManagerUI.instance != null))
		{
			Vector3 fromPosition = Vector3.zero;
			// Without a view the keys fly from the world origin.
			if (_view != null)
			{
				_view.ShowText(_quantity);
				fromPosition = _view.transform.position;
				fromPosition.z = 0;
			}
			
			Vector3 toPosition = KeyManagerUI.instance._keyLocator.transform.position;
			toPosition.z = fromPosition.z;
			
			// Worked out before the Model step adds the keys. With 3 keys and a quantity of 2, the
			// label ends at 5, even though the animation finishes later.
			int newValue = Brain.instance._keyManager._keys + keysAdded;
			KeyManagerUI.instance.AnimateKeys(fromPosition, toPosition, keysAdded, onComplete: () => { KeyManagerUI.instance.SetKeys(newValue); });
		}

		if ((syncType & SyncType.Model) != 0)
		{
			GiveKeyModel(_brain, keysAdded);
		}
	}

	

	private void GiveUnknown(Action onPrizeGiveCb, SyncType syncType)
	{
		// Still invokes the callback right away, so a caller waiting on it isn't left hanging.
		FC.Debug.LogError("Prize type not determined.");
		
		GiveUnknownModel(_brain, _quantity);

		if (onPrizeGiveCb != null)
		{
			onPrizeGiveCb.Invoke();
		}
	}
}

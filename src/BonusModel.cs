/*
 * Computes coin bonus amounts: a progression bonus from collection items, Facebook login and
 * tuning values; gift amounts as fixed fractions of that bonus; the timed bonus interval; and
 * per-level timed bonus amounts. The constructor registers GotTuningData with TuningDataManager.
 * That callback rebuilds the level table from the hourlyBonus text, so level lookups depend on
 * tuning data having arrived first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BonusModel
{
	// timed
	private Dictionary<int, float> _bonusAmountForLevel;
	private Brain _brain;
	private const float _DEFAULT_BONUS_AMOUNT = 100f;
	public const float BONUS_COINS_PER_COLLECTION_ITEM = 1000f;
	public const float COIN_GIFT_AMT_MOD = 0.1f;
	public const float COIN_FEEDGIFTBACK_AMT_MOD = 0.075f;

	public BonusModel(Brain brain)
	{
		_brain = brain;
		TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
	}

	private void GotTuningData(TuningData tuningData)
	{
		ParseBonusAmountsForLevels(tuningData.hourlyBonus);
	}

	private float[] GetTuning()
	{
		return null;
	}

	public int GetTotalFriends()
	{
		return 0;
	}

	public bool GetFbLoggedIn()
	{
		return SocialNetworkFacebook._loggedIn;
	}

	public int GetCollectionItems()
	{
		return 0;
	}

	public int GetTotalFriendsCapped()
	{
		return Mathf.Min(GetTotalFriends (), Mathf.RoundToInt(GetTuning()[10]));
	}

	public string GetTotalFriendsCappedStr()
	{
		float[] tuning = GetTuning();
		int numFriends = GetTotalFriends();
		int friendCap = Mathf.RoundToInt(tuning[10]);
		// Below the cap the count is returned as a number; at or above the cap the text is "MAX".
		if (numFriends < friendCap) {
			return numFriends.ToString();
		}
		return "MAX";
	}

	public float GetFriendBonus()
	{
		return 0f;
	}

	public float GetProgressionBonus(int collxLevelMod = 0)
	{
		// collxLevelMod is added to the item count before the formula runs.
		float collectionItems = GetCollectionItems() + collxLevelMod;
		bool fbLoggedIn = GetFbLoggedIn();

		float[] tuning = GetTuning();
		float baseAmount = tuning[5];
		int fbBoost = fbLoggedIn ? Mathf.RoundToInt(tuning[6]) : 0;
		float constX = tuning[7];
		float constY = tuning[8];
		float constZ = tuning[9];

		// The squared term is rounded to a multiple of 100 before the linear and base parts are
		// added. Example with constX 10, constZ 1000, constY 50, base 500, no Facebook boost and
		// 16 items: 1.6 squared times 1000 is 2560, divided by 100 is 25.6, which rounds to 26,
		// times 100 is 2600; adding 800 and 500 gives 3900.
		return Mathf.Round(Mathf.Round(Mathf.Pow(collectionItems / constX, 2) * constZ / _DEFAULT_BONUS_AMOUNT) * _DEFAULT_BONUS_AMOUNT + constY * collectionItems + baseAmount + fbBoost);
	}

	public float GetFreeCoinReqGiftAmount()
	{
		return GetProgressionBonus() * COIN_GIFT_AMT_MOD;
	}

	public float GetFreeCoinFeedGiftAmount()
	{
		return GetProgressionBonus() * COIN_GIFT_AMT_MOD;
	}

	public float GetFreeCoinFeedGiftBackAmount()
	{
		return GetProgressionBonus() * COIN_FEEDGIFTBACK_AMT_MOD;
	}

	// timed
	public static float GetBonusTime(Brain brain)
	{
		// Payers get hourlyCollectTimePayer only when VIP is supported; everyone else gets
		// hourlyCollectTime.
		return (brain._vipManagerModel.IsVipSupported() && brain.IsPayer()) ? TuningDataManager._data.hourlyCollectTimePayer : TuningDataManager._data.hourlyCollectTime;
	}

	public float GetBonusAmountForLevel(int level)
	{
		// Levels missing from the table get 100.
		float amt = _DEFAULT_BONUS_AMOUNT;

		if (_bonusAmountForLevel.ContainsKey(level)) {
			amt = _bonusAmountForLevel[level];
		}

		return amt;
	}

	public void ParseBonusAmountsForLevels(string data)
	{
		_bonusAmountForLevel = new Dictionary<int, float>();

		// Split into lines
		string[] lines = data.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		
		// Each remaining line has the form level:coins or first-last:coins; empty lines were
		// already dropped by the split.
		foreach (string line in lines) {
			// Skip comments
			if (line[0] == '#' || line[0] == '/') {
				continue;
			}

			// Split into values
			string[] values = line.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

			if (values.Length != 2) {
				ZENLANIX.Debug.LogError("Bad bonus amount value input: " + line);
				continue;
			}

			int firstLevel;
			int lastLevel; 
			// A range such as "3-5:250" sets levels 3, 4 and 5 to 250, while a single level sets
			// just itself; Int32.Parse throws on text that is not a number.
			if (values[0].Contains("-")) {
				string[] values2 = values[0].Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
				firstLevel = Int32.Parse(values2[0]);
				lastLevel = Int32.Parse(values2[1]);
			} else {
				firstLevel = Int32.Parse(values[0]);
				lastLevel = firstLevel;
			}

			float coins = float.Parse(values[1]);

			// Lines with zero or negative coins, or with a level of 0, are logged and skipped;
			// later lines overwrite levels set by earlier ones.
			if (coins > 0 && firstLevel != 0 && lastLevel != 0) {
				for (int i = firstLevel; i <= lastLevel; i++) {
					if (_bonusAmountForLevel.ContainsKey(i)) {
						_bonusAmountForLevel[i] = coins;
					} else {
						_bonusAmountForLevel.Add(i, coins);
					}
				}
			} else {
				ZENLANIX.Debug.LogError("Bad input: " + line);
			}
		}

		// The logged count includes comment lines and rejected lines.
		ZENLANIX.Debug.Log("processed bonus amounts " + lines.Length);
	}
}

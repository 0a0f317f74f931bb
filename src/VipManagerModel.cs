/*
 * Tracks a player's VIP standing: an eight-entry level table, seeded with defaults and overwritten
 * by tuning data, turns the point total stored in the brain's persisted data into a level and
 * per-level perks. Points enter through AddPointsAndApplyMult or AddPointsNoMult and leave through
 * monthly decay; each change is tracked, raises _onVipPointsAmountChanged, and any level gain
 * raises _onVipLevelUp, which grants keys and extends a timed all-themes unlock. That unlock is
 * restored at start-up only after both the persisted-data and tuning-data callbacks have fired, in
 * either order. Popup checks read and write counters in the persister's log.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class VipManagerModel
{
	private VipLevelInfo[] _vipLevels;
	private bool _dataLoaded;
	private bool _tuningDataLoaded;
	private DateTime _tuningDataLoadedTime;

	/// <summary>
	/// Read by callers as the live unlock flag; seeded from the persisted log, set by level-ups and
	/// the start-up check, and cleared by ShutDownAllThemesUnlocked.
	/// </summary>
	public bool _allThemesUnlocked;

	public event Action _onVipPointsAmountChanged;
	public event Action<int> _onVipLevelUp;

	private Brain _brain;

	/// <summary>
	/// Backed by the persisted vipPoints value, rounded to the nearest int on read, so a compound
	/// "+=" reads the rounded value and writes back a whole number.
	/// </summary>
	private int _totalVipPoints
	{
		get
		{
			return Mathf.RoundToInt(_brain._pd.vipPoints);
		}
		set
		{
			_brain._pd.vipPoints = value;
		}
	}
	
	/// <summary>
	/// Server time converted to local time; the unlock timer and the month-based checks run on it,
	/// while the popup day limits use the device clock.
	/// </summary>
	public DateTime _now
	{
		get
		{
			return ServerTimeManager.instance.GetServerTimeLocal(false);
		}
	}
	
    /// <summary>
    /// Registers itself on the brain, then subscribes to both loading callbacks; the unlock-state
    /// check waits for both. GrantKeysOnLevelUp is attached here, so every level gain grants keys.
    /// </summary>
    public VipManagerModel (Brain brain) 
	{
		_brain = brain;
		_brain._vipManagerModel = this;

		_dataLoaded = false;
		_tuningDataLoaded = false;
		
		//these default values are the original first iteration of the VIP level data
		//if tuning data comes down then these will all be replaced/updated
		_vipLevels = new VipLevelInfo[]
		{
			new VipLevelInfo("Bronze",		150,	0f,		1f,		1f,		false,	0,	1f),
			new VipLevelInfo("Silver",		500,	0.1f,	2f,		1.1f,	false,	2,	2.0f),
			new VipLevelInfo("Gold",		4350,	0.2f,	3f,		1.2f,	false,	3,	3.0f),
			new VipLevelInfo("Emerald",		30000,	1f,		4f,		1.35f,	false,	5,	4.0f),
			new VipLevelInfo("Ruby",		265000,	1.3f,	5f,		1.5f,	false,	5,	5.0f),
			new VipLevelInfo("Sapphire",	700000,	1.6f,	6f,		1.75f,	true,	5,	6.0f),
			new VipLevelInfo("Platinum",	1500000,2f,		7f,		2f,		true,	5,	7.0f),
			new VipLevelInfo("Diamond",		2000000,2.5f,	10f,	3f,		true,	5,	8.0f),
		};

		DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
		TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);

		if (DataPersister.instance._log != null)
		{
			_allThemesUnlocked = DataPersister.instance._log.allThemesUnlocked;
		}

        _onVipLevelUp += GrantKeysOnLevelUp;
	}

	public bool IsVipSupported()
	{
		return true;
	}
	
	private void OnDataLoaded(PersistedData data)
	{
		_dataLoaded = true;

		if (VipManagerView.instance != null)
		{
			VipManagerView.instance.UpdateVipStatusBadge();
		}

		OnDataPieceLoaded();
	}

	/// <summary>
	/// IsVipSupported always returns true, so every tuning delivery replaces level data and stamps
	/// _tuningDataLoadedTime, the clock used by the start-up unlock check.
	/// </summary>
	private void GotTuningData(TuningData data)
	{
		if (!IsVipSupported())
		{
			return;
		}

		ReplaceVipLevelData(data);

		_tuningDataLoaded = true;
		_tuningDataLoadedTime = _now;

		OnDataPieceLoaded();
	}

	/// <summary>
	/// All size checks run before any write, so one list of the wrong length logs an error and
	/// leaves every level unchanged; tuning data can rewrite levels but never change how many there
	/// are. A null name list returns silently.
	/// </summary>
	private void ReplaceVipLevelData(TuningData data)
	{
		if (data.vipNames == null)
		{
			return;
		}

		int size = _vipLevels.Count();

		if (data.vipNames.Count != size)
		{
			FC.Debug.LogError("data.vipNames is not the correct size! Length: " + data.vipNames.Count + " Required: " + size);
			return;
		}

		if (data.vipPointsToNextLevel.Count != size)
		{
			FC.Debug.LogError("data.vipPointsToNextLevel is not the correct size! Length: " + data.vipPointsToNextLevel.Count + " Required: " + size);
			return;
		}

		if (data.vipCoinPackageMult.Count != size)
		{
			FC.Debug.LogError("data.vipCoinPackageMult is not the correct size! Length: " + data.vipCoinPackageMult.Count + " Required: " + size);
			return;
		}

		if (data.vipPointMultiplier.Count != size)
		{
			FC.Debug.LogError("data.vipNames is not the correct size! Length: " + data.vipPointMultiplier.Count + " Required: " + size);
			return;
		}

		if (data.vipXpMultiplier.Count != size)
		{
			FC.Debug.LogError("data.vipXpMultiplier is not the correct size! Length: " + data.vipXpMultiplier.Count + " Required: " + size);
			return;
		}

		if (data.vipService.Count != size)
		{
			FC.Debug.LogError("data.vipService is not the correct size! Length: " + data.vipService.Count + " Required: " + size);
			return;
		}

		if (data.vipBonusKeysUnlocked.Count != size)
		{
			FC.Debug.LogError("data.vipBonusKeysUnlocked is not the correct size! Length: " + data.vipBonusKeysUnlocked.Count + " Required: " + size);
			return;
		}

		if (data.vipDailyGiftMultiplier.Count != size)
		{
			FC.Debug.LogError("data.vipDailyGiftMultiplier is not the correct size! Length: " + data.vipDailyGiftMultiplier.Count + " Required: " + size);
			return;
		}

		for (int i = 0; i < size; i ++)
		{
			_vipLevels[i]._name = data.vipNames[i];
			_vipLevels[i]._pointsToNextLevel = data.vipPointsToNextLevel[i];
			_vipLevels[i]._coinPackageMultiplier = data.vipCoinPackageMult[i];
			_vipLevels[i]._vipPointMultiplier = data.vipPointMultiplier[i];
			_vipLevels[i]._xpMultiplier = data.vipXpMultiplier[i];
			// Only the value 1 turns the service flag on; any other number turns it off.
			_vipLevels[i]._vipService = (data.vipService[i] == 1 ? true : false);
			_vipLevels[i]._bonusKeys = data.vipBonusKeysUnlocked[i];
			_vipLevels[i]._dailyGiftMultiplier = data.vipDailyGiftMultiplier[i];
		}
	}

	/// <summary>
	/// Whichever callback arrives second triggers the check; each later call with both flags
	/// already set runs it again.
	/// </summary>
	private void OnDataPieceLoaded()
	{
		if (_dataLoaded && _tuningDataLoaded)
		{
			CheckUnlockAllThemesStatusStartUp(_tuningDataLoadedTime);
		}
	}

	/// <summary>
	/// Example: unlock started 10 hours before now with 24 hours granted, so themes unlock, the
	/// lobby refreshes and a coroutine waits out the remaining 14 hours. If 30 hours had passed,
	/// the grant is cleared instead. Nothing happens when no start is set or hours are zero.
	/// </summary>
	private void CheckUnlockAllThemesStatusStartUp(DateTime now)
	{
		if (HelperMethods.IsSet(_brain._pd.vipAllThemesUnlockStart) 
			&& _brain._pd.vipAllThemesUnlockHours > 0)
		{
			if (((now - _brain._pd.vipAllThemesUnlockStart.ToLocalTime()).TotalHours) < _brain._pd.vipAllThemesUnlockHours)
			{
				_allThemesUnlocked = true;
				DataPersister.instance._log.allThemesUnlocked = true;
				
				if (UILobby.instance != null)
				{
					UILobby.instance.ResetLockedStatus();
				}

				_brain.StartCoroutine(CheckAllUnlockThemesCor());
			}
			else
			{
				ShutDownAllThemesUnlocked();

				DataPersister.instance._log.allThemesUnlocked = false;
			}
		}
	}

	/// <summary>
	/// Yielding once per frame re-reads the start and hours each time, so hours added by a level-up
	/// while this runs extend the unlock.
	/// </summary>
	IEnumerator CheckAllUnlockThemesCor()
	{
		TimeSpan timePassed = (_now - _brain._pd.vipAllThemesUnlockStart.ToLocalTime());

		while (timePassed.TotalHours < _brain._pd.vipAllThemesUnlockHours)
		{
			yield return 1;
			timePassed = (_now - _brain._pd.vipAllThemesUnlockStart.ToLocalTime());
		}

		ShutDownAllThemesUnlocked();

		DataPersister.instance._log.allThemesUnlocked = false;
		
		if (UILobby.instance != null)
		{
			UILobby.instance.ResetLockedStatus();
		}
	}

	/// <summary>
	/// Zeroing the hours makes the hours-greater-than-zero test in the start-up check fail until
	/// the next level gain sets a new grant.
	/// </summary>
	public void ShutDownAllThemesUnlocked()
	{
		_brain._pd.vipAllThemesUnlockStart = DateTime.MinValue;
		_brain._pd.vipAllThemesUnlockHours = 0;
		_allThemesUnlocked = false;
	}

	/// <summary>
	/// Levels cost cumulative points. Example: if the first two levels need 100 and 400, a total of
	/// 300 passes 100 but not 500, giving level 1. Reaching the sum of every entry returns the max
	/// level.
	/// </summary>
	public int GetCurrentLevel()
	{
		int pointCounter = 0;

		//go through all vip levels and add up those points as if they are starting at zero
		for (int vipLevel = 0; vipLevel < _vipLevels.Length; vipLevel ++)
		{
			pointCounter += _vipLevels[vipLevel]._pointsToNextLevel;

			if (_totalVipPoints < pointCounter)
			{
				return vipLevel;
			}
		}

		return GetMaxLevel();
	}

	public int GetTotalPoints()
	{
		return _totalVipPoints;
	}

	/// <summary>
	/// Points earned inside the current level. In the same example, 300 minus the 100 below level 1
	/// gives 200.
	/// </summary>
	public int GetCurrentPointsForLevel()
	{
		int currentLevel = GetCurrentLevel();
		int currentPointsForLevel = _totalVipPoints;

		for (int i = 0; i < currentLevel; i ++)
		{
			currentPointsForLevel -= _vipLevels[i]._pointsToNextLevel;
		}

		return currentPointsForLevel;
	}

	/// <summary>
	/// The multiplier comes from the level before these points are added. Example: 100 points at a
	/// 1.1 multiplier become 110.
	/// </summary>
	public void AddPointsAndApplyMult(float points, TrackingEventSub2 source, DateTime actionTime, bool setPurchaseDate)
	{
		points *= GetCurrentVipPointMultiplier();
		AddPointsNoMult(points, source, actionTime, setPurchaseDate);
	}

	/// <summary>
	/// Levels are read before and after the change to detect a gain. The float is truncated, so
	/// 110.9 adds 110. The purchase date is recorded only when both the flag is set and the time is
	/// set.
	/// </summary>
	public void AddPointsNoMult(float points, TrackingEventSub2 source, DateTime actionTime, bool setPurchaseDate = false)
	{
		int previousLevel = GetCurrentLevel();

		_totalVipPoints += (int)points;

		int currentLevel = GetCurrentLevel();

		if (HelperMethods.IsSet(actionTime) && setPurchaseDate)
		{
			_brain._pd.lastPurchaseDate = actionTime;
		}

		VipPointTracking((int)points, source);

		OnPointsAmountChanged();

		CheckForLevelUp(previousLevel, currentLevel, actionTime);
	}

	/// <summary>
	/// Used for decay. The total is clamped at zero after the new level is read, and the tracking
	/// event logs the positive amount under the decay source. A drop in level fires no event, since
	/// CheckForLevelUp reacts only to gains.
	/// </summary>
	void RemovePoints(float points, DateTime actionTime)
	{
		int previousLevel = GetCurrentLevel();
		
		_totalVipPoints -= (int)points;

		int currentLevel = GetCurrentLevel();

		if (_totalVipPoints < 0)
		{
			_totalVipPoints = 0;
		}

		VipPointTracking((int)points, TrackingEventSub2.decay);

		CheckForLevelUp(previousLevel, currentLevel, actionTime);
		
		OnPointsAmountChanged();
	}

	void OnPointsAmountChanged()
	{
		if(_onVipPointsAmountChanged != null)
		{
			_onVipPointsAmountChanged();
		}
	}

	/// <summary>
	/// Each level gained adds 24 hours to the unlock grant. A jump from level 1 to 3 adds 48 hours.
	/// The start time is set only when unset, so hours stack onto one running window.
	/// </summary>
	void CheckForLevelUp(int previousLevel, int currentLevel, DateTime actionTime)
	{
		if (currentLevel > previousLevel)
		{
			int diff = currentLevel - previousLevel;

			_allThemesUnlocked = true;

			//if never started, then set the starting point
			if (!HelperMethods.IsSet(_brain._pd.vipAllThemesUnlockStart))
			{
				_brain._pd.vipAllThemesUnlockStart = actionTime;
			}

			//all themes stay unlocked for one day per level gained
			int ticketsPerLevel = 24;

			//this is important for when someone levels up multiple levels at once
			_brain._pd.vipAllThemesUnlockHours += ticketsPerLevel * diff;

			if (_onVipLevelUp != null)
			{
				_onVipLevelUp(diff);
			}
		}
	}

	/// <summary>
	/// Runs after the point total has been updated, so GetCurrentLevel already reports the new
	/// level that the key count and tracking event use.
	/// </summary>
	private void GrantKeysOnLevelUp(int diff)
	{
		int keysToGrant = GetTotalKeysForLevelUp(diff);

		if (diff > 0)
		{
			_brain._keyManager.AddKeys(keysToGrant, false);
		}

		//Track the level up
		TrackingEvent trackLevelUp = new TrackingEvent(TrackingEventCategory.vip, TrackingEventType.vip_level_up);
		//The ammount of keys gained on level up
		trackLevelUp.key_source = (ulong)keysToGrant;
		//The total ammount of keys after leveling up.
		trackLevelUp.keys = (ulong)_brain._keyManager._keys;
		//Vip level reached after level up.
		trackLevelUp.vip_lvl = (ulong)GetCurrentLevel();
		//The number of levels up
		trackLevelUp.cnt = diff;

		TrackingEngine.UploadEvent(trackLevelUp, true);
	}

	/// <summary>
	/// Sums bonus keys for the levels just reached, counting down from the current level. Example:
	/// current level 3 with a diff of 2 sums levels 3 and 2. A diff of zero runs no loop and
	/// returns 0.
	/// </summary>
	public int GetTotalKeysForLevelUp(int levelDiff)
	{
		if (levelDiff < 0)
		{
			return 0;
		}

		int currentLevel = GetCurrentLevel();

		int keysToGrant = 0;

		for (int i = currentLevel; i > (currentLevel - levelDiff); i --)
		{
			keysToGrant += GetBonusKeysForVipLevel(i);
		}

		return keysToGrant;
	}

	public int GetMaxLevel()
	{
		return _vipLevels.Length - 1;
	}

	/// <summary>
	/// Each per-level getter below shares this rule: an out-of-range level logs an error and falls
	/// back to the level 0 entry, never throwing.
	/// </summary>
	public string GetNameForVipLevel(int level)
	{
		if (level < 0 || level >= _vipLevels.Length)
		{
			FC.Debug.LogError(level + " is not a valid VIP level!");
			return _vipLevels[0]._name;
		}
		
		return _vipLevels[level]._name;
	}

	public string GetCurrentVipLevelName()
	{
		return GetNameForVipLevel(GetCurrentLevel());
	}

	public int GetPointsForNextLevel()
	{
		// At the max level this returns that level's own cost, which decay also uses.
		return _vipLevels[GetCurrentLevel()]._pointsToNextLevel;
	}

	public float GetCoinPackageMultiplierForVipLevel(int level)
	{
		if (level < 0 || level >= _vipLevels.Length)
		{
			FC.Debug.LogError(level + " is not a valid VIP level!");
			return _vipLevels[0]._coinPackageMultiplier;
		}

		return _vipLevels[level]._coinPackageMultiplier;
	}

	public float GetCurrentCoinPackageMultiplier()
	{
		return GetCoinPackageMultiplierForVipLevel(GetCurrentLevel());
	}

	public float GetVipPointMultiplierForVipLevel(int level)
	{
		if (level < 0 || level >= _vipLevels.Length)
		{
			FC.Debug.LogError(level + " is not a valid VIP level!");
			return _vipLevels[0]._vipPointMultiplier;
		}
		
		return _vipLevels[level]._vipPointMultiplier;
	}

	public float GetCurrentVipPointMultiplier()
	{
		return GetVipPointMultiplierForVipLevel(GetCurrentLevel());
	}

	public float GetXpMultiplierForVipLevel(int level)
	{
		if (level < 0 || level >= _vipLevels.Length)
		{
			FC.Debug.LogError(level + " is not a valid VIP level!");
			return _vipLevels[0]._xpMultiplier;
		}
		
		return _vipLevels[level]._xpMultiplier;
	}

	public float GetCurrentXpMultiplier()
	{
		return GetXpMultiplierForVipLevel(GetCurrentLevel());
	}

	public bool GetVipServiceForVipLevel(int level)
	{
		if (level < 0 || level >= _vipLevels.Length)
		{
			FC.Debug.LogError(level + " is not a valid VIP level!");
			return _vipLevels[0]._vipService;
		}
		
		return _vipLevels[level]._vipService;
	}

	public bool GetCurrentVipService()
	{
		return GetVipServiceForVipLevel(GetCurrentLevel());
	}

	public int GetBonusKeysForVipLevel(int level)
	{
		if (level < 0 || level >= _vipLevels.Length)
		{
			FC.Debug.LogError(level + " is not a valid VIP level!");
			return _vipLevels[0]._bonusKeys;
		}
		
		return _vipLevels[level]._bonusKeys;
	}

	public int GetCurrentBonusKeys()
	{
		return GetBonusKeysForVipLevel(GetCurrentLevel());
	}

	public float GetDailyGiftMultiplierForVipLevel(int level)
	{
		if (level < 0 || level >= _vipLevels.Length)
		{
			FC.Debug.LogError(level + " is not a valid VIP level!");
			return _vipLevels[0]._dailyGiftMultiplier;
		}
		
		return _vipLevels[level]._dailyGiftMultiplier;
	}

	public float GetCurrentDailyGiftMultiplier()
	{
		return GetDailyGiftMultiplierForVipLevel(GetCurrentLevel());
	}

	/// <summary>
	/// Writes zero straight to the stored total, skipping tracking, the change event and level
	/// checks, then refreshes the badge.
	/// </summary>
	public void ResetData()
	{
		_totalVipPoints = 0;
		VipManagerView.instance.UpdateVipStatusBadge();
	}

	//only allow facebook sync popup to show once a day up to 3 times total
	public bool ConditionallyShowVipSyncPopUp()
	{
		//don't show the popup if they have not gotten any VIP points OR if they are already connected to FB
		if (_totalVipPoints == 0 || 
				SocialNetworkFacebook._loggedIn)
		{
			return false;
		}

		PersistedDataLog data = DataPersister.instance._log;

		// Compares calendar dates, not 24-hour spans: a popup shown at 23:00 may show again just
		// after midnight. An unset last-shown time also passes.
		if (data.lastVipSyncShown.ToLocalTime().Date.AddDays(1) <= System.DateTime.Now.Date ||
			!HelperMethods.IsSet(data.lastVipSyncShown))
		{
			// Caps the popup at three showings in total, counted in the persisted log.
			if (data.numVipSyncShown < 3)
			{
				VipManagerView.instance.ShowFacebookSyncPopUp();
				data.lastVipSyncShown = System.DateTime.Now;
				data.numVipSyncShown ++;

				return true;
			}
		}

		return false;
	}

	//only allow the vip decay popup to show once a day
	public bool ConditionallyShowDecayWarning()
	{
		DateTime now = _now;
		DateTime lastPurchase = _brain._pd.lastPurchaseDate.ToLocalTime();

		//don't show the warning if they have not gained any vip levels or if they just purchased this month
		if (GetCurrentLevel() == 0 || 
			(lastPurchase.Month == now.Month && lastPurchase.Year == now.Year))
		{
			return false;
		}

		//they are not at VIP level zero and have not purchased this month show the popup if they haven't saw it in the last day
		PersistedDataLog data = DataPersister.instance._log;

		//the popup only shows during the last week of the month
		if (GetTimeLeftInCurrentMonth().Days <= 7)
		{
			if (data.lastVipDecayShown.ToLocalTime().Date.AddDays(1) <= System.DateTime.Now.Date ||
				!HelperMethods.IsSet(data.lastVipDecayShown))
			{
				VipManagerView.instance.ShowDecayWarningPopup();
				data.lastVipDecayShown = System.DateTime.Now;

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// December rolls over to January of the next year. Example: on 15 December the target is 1
	/// January, about 17 days ahead. The result is measured from the current server time, not from
	/// midnight.
	/// </summary>
	public TimeSpan GetTimeLeftInCurrentMonth()
	{
		DateTime now = _now;
		int nextMonth = (now.Month + 1 > 12) ? 1 : (now.Month + 1);
		int nextYear = (nextMonth == 1) ? now.Year + 1 : now.Year;
		
		DateTime firstDayOfNextMonth = new DateTime(nextYear, nextMonth, 1);
		
		return (firstDayOfNextMonth - now);
	}

	//only apply decay if they didn't buy during the current month, reset the points then
	public bool CheckForAndApplyDecay(DateTime now)
	{
		if (GetCurrentLevel() == 0)
		{
			return false;
		}

		DateTime lastDecay = _brain._pd.lastVipDecayAppliedDate.ToLocalTime();

		if (HelperMethods.IsSet(_brain._pd.lastVipDecayAppliedDate) && 
			lastDecay.Month == now.Month && lastDecay.Year == now.Year)
		{
			return false;
		}

		DateTime lastPurchase = _brain._pd.lastPurchaseDate.ToLocalTime();

		//don't punish them unless they miss a full month (e.g. May purchase -> July punishment)
		//this should work for Jan - Dec and Dec - Jan as well
		if (lastPurchase.Month == now.Date.AddMonths(-1).Month || 
			lastPurchase.Month == now.Date.Month)
		{
			return false;
		}

		int amountToDecayBy = GetPointsForNextLevel();

		//this is the percentage of your level that you will lose each time the decay triggers
		amountToDecayBy = (int)((float)(amountToDecayBy) * 0.10f);

		// Stamping the decay date after removal marks this month as done, so later calls this
		// month return false.
		RemovePoints(amountToDecayBy, now);

		_brain._pd.lastVipDecayAppliedDate = now;

		TrackingEvent track = new TrackingEvent(TrackingEventCategory.vip, TrackingEventType.vip_decay);

		//points
		track.vip_exp_sink = (ulong)amountToDecayBy;
		//vip level
		track.vip_lvl = (ulong)GetCurrentLevel();

		TrackingEngine.UploadEvent(track, true);

		return true;
	}

	/// <summary>
	/// val carries the change and val2 the running total after it; for decay this total is read
	/// after the clamp at zero.
	/// </summary>
	void VipPointTracking(int points, TrackingEventSub2 source)
	{
		TrackingEvent track = new TrackingEvent(TrackingEventCategory.vip);
		track.sub1 = TrackingEventSub1.vip_points;
		track.sub2 = source;
		track.val = points;
		track.val2 = _totalVipPoints;

		TrackingEngine.UploadEvent(track, true);
	}
}

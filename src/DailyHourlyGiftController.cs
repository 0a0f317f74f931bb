using UnityEngine;

/// <summary>
/// Drives the daily and hourly gifts: it refreshes the hourly bonus and daily gift buttons (their
/// BUpdate, each of which does its work once a second) and opens the daily bonus window with the
/// amounts the gift will pay.
/// </summary>
public class DailyHourlyGiftController : MonoBehaviour
{
	public static DailyHourlyGiftController _instance;

	void Awake()
	{
		_instance = this;
	}

	void Update()
	{
		// The buttons set their instances when they start, which can be after this one.
		if (Bonus.instance != null)
		{
			Bonus.instance.BUpdate();
		}

		if (DailyGiftController.instance != null)
		{
			DailyGiftController.instance.BUpdate();
		}
	}

	/// <summary>
	/// Opens the daily bonus window with the parts of today's gift, worked out as
	/// DailyGiftController.GetGift will pay it: the base, the extra for having played yesterday, and
	/// the VIP extra on both. Collecting in the window pays it.
	/// </summary>
	public void OpenDailyBonus()
	{
		float baseAmt = TuningDataManager._data.dailyBase;

		float returningAmt = 0;
		System.DateTime today = ServerTimeManager.instance.GetServerTimeLocal(false).Date;
		if (DataPersister.instance._data.lastDayPlayed.Date == today.AddDays(-1).Date)
		{
			returningAmt = baseAmt * (TuningDataManager._data.dailyReturningMultiplier - 1);
		}

		float vipBonusAmt = 0;
		if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
		{
			vipBonusAmt = ((baseAmt + returningAmt) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier()) - baseAmt - returningAmt;
		}

		UiManager.instance.AsyncInstantiate<DailyHourlyWindow>(GameSettings.instance._footprint.dailyBonus, (DailyHourlyWindow window) =>
		{
			window.SetValues(baseAmt, vipBonusAmt, returningAmt, false);
		});
	}
}

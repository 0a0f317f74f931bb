using UnityEngine;
using System;


/// <summary>
/// Each limit pair marked [min, max) includes min and excludes max.
/// </summary>
public class DynamicTuning
{
    int idx;

    int[] limitLevel;
    double[] limitCredits; // [min, max)
    double[] limitTotalCoinsBet; // [min, max)
    float[] limitTimeInSession;
    int[] limitSpinsInSession;
    double[] limitTotalCoinsBetInSession;
    double[] limitTodayYesterdayMaxCoins; // [min, max)
    double[] limitCurrentCoinsOverYesterdayTodayMaxCoins; // [min, max)
    double[] limitCurrentCoinsOverTodayMaxCoins; // [min, max)
    double[] limitCurrentCoinsOverSessionStart; // [min, max)
    string[] limitSlotMachineTheme; // [ "themeA,themeB,..." ] to match my current machine's theme
    string limitSlotMachineThemeString; // temp variable to cache the csv string for faster parsing later
    int[] limitSpinsSinceLastWin; // [min, max)
    int[] limitSpinsSinceLastBigWin; // [min, max)
    int[] limitSpinsSinceLastBonus; // [min, max)
    int[] limitSpinsSinceLastScatter; // [min, max)
    int[] limitTimeSinceLastWin; // [min, max) seconds
    int[] limitTimeSinceLastBigWin; // [min, max) seconds
    int[] limitTimeSinceLastBonus; // [min, max) seconds
    int[] limitTimeSinceLastScatter; // [min, max) seconds
    int[] limitUSDSpend;
    int[] limitNumPlayersInTournament; // [min, max)
    float[] limitTournamentRankPercentage; // [min, max)
    int limitInTournament; // 0 or 1

    int[] limitUSDSpendToday;
    int[] limitSpinsSinceSpend;

    bool playingThemeWithTournament; // do we even play a theme with a tournament?

    bool instantPopPromo;
    bool promoBlock;
    int numberOfSpinsToApplyTuning;
    int numberOfRespins;
    float percentChanceRespin;
    bool improveSpin; // only used for DTM
    int timeBetweenTriggers;
    int maxTriggersPerDay;

    int promoToDisplay;
    string resultPayout;
    string resultReel;
    ForcedWinType resultForcedWin;
    ForcedWinType resultForcedDeny;

    string experimentName;
    string experimentVariant;

    int _numberOfSpinsToApplyTuningCounter;

    Brain _brain;
    DynamicTuningManager _dtm;
    TournamentDataManager _tdm;

    public DynamicTuning (Brain brain,int idx, string[] cols)
    {
        ZENLANIX.Debug.Log("New Dynamic Tuning: " + ToString());
    }

}

public class DynamicTuningInfo
{
    public string _segmentName;
    public int _levelStart;
    public int _levelEnd;
    public float _percentChanceToTrigger;
    public bool _positiveInfluence;
    public int _numRespins;

    public DynamicTuningInfo()
    {
    }

    /// <summary>
    /// Valid only when the player's level is within the inclusive range from _levelStart to
    /// _levelEnd, and then only with a random roll.
    /// </summary>
    public bool IsValid()
    {
        int level = DataPersister.instance._data.xpLevel;
        if (level < _levelStart || level > _levelEnd)
        {
            return false;
        }

        // Note: this is not stable with lower-precision random values, such as as per-spin seeds
        float rand = Brain.instance._secureRnd.Range(0, 100) / 100.0f;
        if (rand > _percentChanceToTrigger)
        {
            return false;
        }

        return true;
    }

    public void Activate()
    {
        var model = Brain.instance._slotMachineModel._symbolCollectionManagerModel;
        model.ForceOdds(_positiveInfluence, _numRespins);
    }

    public string ToString()
    {
        return string.Format(
            "Segment name: {0} Level start: {1} Level end: {2} Percent chance: {3} Positive? {4} Num respins: {5}",
            _segmentName, _levelStart, _levelEnd, _percentChanceToTrigger, _positiveInfluence, _numRespins);
    }

    public string GetHashString()
	{
		// N0 rounds the chance to a whole number, so chances below 0.5 hash as "0" and different
		// fractional chances can give the same hash.
		return string.Format("{0}-{1}-{2}-{3:N0}-{4}-{5}", _segmentName, _levelStart, _levelEnd, _percentChanceToTrigger, _positiveInfluence, _numRespins);
	}
}

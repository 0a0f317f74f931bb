/*
 * Loads bet-amount tables from tuning text and answers level lookups from them, plus helpers that
 * work on the slot machine's current bet list. Awake registers LoadTuningData as a callback, and
 * that callback passes the text to ParseConfigs. ParseConfigs turns each line of the form
 * "min-max:a,b,c" or "level:a,b" into one BetAmount and replaces a static array shared by every
 * instance. GetBetAmountsForLevel reads that array. GetSuggestedBetIndex and GetBetDescription
 * read SlotMachine.instance._model._betAmounts instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BetAmountManager : MonoBehaviour
{
	/// <summary>
	/// Null until the first tuning data is parsed, so lookups before then return null.
	/// </summary>
	private static BetAmount[] _betAmounts;

	public void Awake()
	{
        TuningDataManager.instance.AddOnGotTuningDataCallback(LoadTuningData);
	}

	/// <summary>
	/// Given a level number, returns a list of valid bet amounts for the corresponding level range.
	/// </summary>
	public static double[] GetBetAmountsForLevel(int level)
	{
		if (_betAmounts == null)
		{
			return null;
		}

		if (_betAmounts.Length == 0)
		{
			return null;
		}

		// The first range containing the level wins, so if ranges overlap, the earlier line takes
		// precedence.
		for (int i = 0; i < _betAmounts.Length; i++)
		{
			BetAmount betAmount = _betAmounts[i];
			if (level >= betAmount._minLevel && level <= betAmount._maxLevel)
			{
                // This is the stored array itself, so a caller that writes into it changes the
                // table.
                double[] result = betAmount._betAmounts;
                return result;
			}
		}
		// A level outside every range falls back to the last parsed row. With rows 1-10 and 11-20,
		// both level 25 and level 0 get the 11-20 amounts.
		return _betAmounts[_betAmounts.Length - 1]._betAmounts;
	}

	private void LoadTuningData(TuningData data)
	{
        ParseConfigs(data.betAmounts);
	}

    private void ParseConfigs(string betData)
    {
        List<BetAmount> list = new List<BetAmount>();
        // Empty entries are dropped, which skips blank lines and keeps line[0] valid below.
        string[] lines = betData.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var line in lines)
	    {
		    if (line[0] == '#' || line[0] == '/')
		    {
			    continue;
		    }
		    // "5-9:100,200" gives ["5-9", "100,200"]; a line with no colon or an extra colon is
		    // logged and skipped.
		    string[] words = line.Split(new string [] {":"}, StringSplitOptions.RemoveEmptyEntries);
		    if (words.Length != 2)
		    {
			    ZENLANIX.Debug.LogError("Bad bet amounts input: " + line);
			    continue;
		    }
		    string[] amountStrings = words[1].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

		    int minLevel = 0;
		    int maxLevel = 0;
		    if (words[0].Contains("-"))
		    {
			    string[] levels = words[0].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
			    minLevel = int.Parse(levels[0]);
			    maxLevel = int.Parse(levels[1]);
		    }
		    else
		    {
			    minLevel = int.Parse(words[0]);
			    maxLevel = minLevel;
		    }
		    double[] betAmountArray=new double[amountStrings.Length];
		    for (int i = 0; i < amountStrings.Length; i++)
		    {
			    string str = amountStrings[i];
                double d = double.Parse(str);
			    betAmountArray[i]= d;
		    }
		    // Rows whose upper level is 0, or that have no amounts, are rejected.
		    if (maxLevel != 0 && betAmountArray.Length > 0)
		    {
			    BetAmount betAmount = new BetAmount(minLevel, maxLevel, betAmountArray);
			    list.Add(betAmount);
		    }
		    else
		    {
			    ZENLANIX.Debug.LogError("Bad input: " + line);
		    }
	    }
	    // The whole table is swapped in at once, after every line is read.
	    _betAmounts = list.ToArray();
    }

	public static int GetSuggestedBetIndex()
	{
        double[] amounts = SlotMachine.instance._model._betAmounts;
		double targetAmount = (CreditBalance.instanceTotalCredits._actualCredits) * 0.10;
		bool lowBalanceSuggestion = false;

        // The target is 5% of the actual credits, with a floor of 450. For example, 20000 credits
        // gives 1000, while 6000 gives 300, which is raised to 450 and sets low-balance mode.
        targetAmount = (CreditBalance.instanceTotalCredits._actualCredits) * 0.05;
        if (targetAmount <= 450)
        {
            targetAmount = 450;
            lowBalanceSuggestion = true;
        }


        if (amounts == null || amounts.Length == 0)
        {
            return 0;
        }
		// Scans from the highest bet down and returns the highest index whose amount fits within
		// the target.
		for (int i = amounts.Length - 1; i >= 0; i--)
		{
			double amount = amounts[i];
			if (targetAmount >= amount)
			{
				return i;
			}
			else if (lowBalanceSuggestion && i > 0 && targetAmount > amounts[i-1])
			{
				return i;
			}
        }

        // A target below every amount selects the lowest bet.
        return 0;
	}

	/// <summary>
	/// Gets the string description of the given bet amount
	/// </summary>
	/// <returns>string</returns>
	public static string GetBetDescription(double betAmt)
	{
        
        if (SlotMachine.instance == null || SlotMachine.instance._model == null || SlotMachine.instance._model._betAmounts == null)
        {
            ZENLANIX.Debug.LogError("BetAmounts.GetBetDescription: something is null!");
            return null;
        }
        double[] amounts = SlotMachine.instance._model._betAmounts;


        int numBetAmts = amounts.Length;
		if (numBetAmts == 0)
		{
			ZENLANIX.Debug.LogError("BetAmounts.GetBetDescription: 0 bet amounts. This should not happen!");
			return null;
		}

		// on the lowest bet amount, we should show "min"
		if (betAmt == amounts[0])
		{
			return "min";
		}

		// on the highest bet any, we should show "max"
		if (betAmt == amounts[numBetAmts - 1])
		{
			return "max";
		}

		// Bets between the lowest and highest get no label; null covers that case as well as the
		// error cases.
		return null;
    }
}

/// <summary>
/// One parsed tuning row: an inclusive level range and the bets offered within it.
/// </summary>
public class BetAmount
{
	public int _minLevel;
	public int _maxLevel;
	public double[] _betAmounts;

    public bool _dependsOnPaylinesCount;

	public BetAmount()
	{
	}

	public BetAmount(int minLevel, int maxLevel, double[] betAmounts) 
	{
		_minLevel = minLevel;
		_maxLevel = maxLevel;
		_betAmounts = betAmounts;
        _dependsOnPaylinesCount = false;
	}
}

/*
 * Tracks the player's experience points and level, reading and writing both through the
 * PersistedData given at restore. LoadTuningData parses per-level XP thresholds and a level cap;
 * it must run before RestoreFromDataPersister, which reads _expLevels to set the current
 * threshold. XP enters through AddExperienceRaw or AddExperienceFromBetAmount, and each calls
 * CheckForLevelUp, which can ask the view to start the level-up sequence. IncrementLevel then
 * moves up a level, carries over surplus XP and notifies listeners and the view.
 */
using System.Collections.Generic;
using System;

public class ExpManagerModel
{
    public const double EXP_PERCENT_FROM_BET = 0.8;
    public const double EXP_MODIFIER_FOR_STAR = 0.2;
    //This is for the Pink Diamond Tournament theme, 
    // so basically this exp amount will not get reached
    private const double MAX_EXP_NEXT_LEVEL = 6.6732e+11;
    public List<double> _expLevels;

    private int _levelCap;
    /// <summary>
    /// Threshold of the current level, copied from _expLevels[_expLevel]. It is not persisted, so
    /// RestoreFromDataPersister recomputes it.
    /// </summary>
    private double __nextExpAmount;

    private SlotMachineModel _slotMachine;
    private PersistedData _pd;
    private TournamentDataManager _tdm;
    private Brain _brain;

    public event System.Action<int> _onLevelIncreased; 

    public double _expAmount {
        get
        {
            return _pd.xpAmount;
        }
        set
        {
            _pd.xpAmount = value;
        }
    }
    public int _expLevel {
        get
        {
            return _pd.xpLevel;
        }
        set
        {
            _pd.xpLevel = value;
        }
    }
    public double _nextExpAmount {
        get
        {
            return __nextExpAmount;
        }
        set
        {
            __nextExpAmount = value;
        }
    }

    public ExpManager _view;

    public ExpManagerModel(ExpManager view)
    {
        _view = view;
        _brain = Brain.instance;
        _brain.OnCreatedSlotMachineModel += OnCreatedSlotMachineModel;
        _tdm = Brain.instance._tdm;
    }

    void OnCreatedSlotMachineModel(SlotMachineModel slotMachineModel)
    {
        _slotMachine = slotMachineModel;
    }

    internal void LoadTuningData(TuningData tuning)
    {
        LoadTextData(tuning.xpLevels);
        // A cap of 0 means the cap is derived from the number of themes not tagged ComingSoon. For
        // example, with level unlocking on, 12 such themes, a non-classic game and multiplier 3,
        // the cap is max(20, (12 - 1) × 3) = 33.
        if (tuning.levelCap == 0)
        {
            var totalThemes = 0;
            var SMLConfigList = GameSettings.instance._themes;
            for (int i = 0; i < SMLConfigList.Length; ++i)
            {
                if (SMLConfigList[i]._TagType != ThemeSelectorTags.TagType.ComingSoon)
                    totalThemes++;
            }
            var newSkuThemeNumMinusInitialSkuTheme = totalThemes - GameConsts.instance.INITIAL_THEMES.Count;
            var themesLeftForClassic = GameSettings.instance._isClassic ? 6 : 1;
            if (GameSettings.instance._unlockThemesByLevel)
                _levelCap = Math.Max(20, (totalThemes - themesLeftForClassic) * tuning.multiplierForLevelCap);
            else
            _levelCap = Math.Max(50, tuning.baseSkuValueForLevelCap + (int)(newSkuThemeNumMinusInitialSkuTheme * tuning.multiplierForLevelCap));
        }
        else
            _levelCap = tuning.levelCap;
    }

    /// <summary>
    /// Each kept line adds its second comma field as the next threshold, so a threshold's list
    /// index is the line's order among kept lines. Lines starting with a space, '#' or '/' are
    /// skipped, and lines with fewer than two fields are only logged.
    /// </summary>
    private void LoadTextData(string xpLevels)
    {
        FC.Debug.Log("ExpManagerModel: LoadTextData");
        _expLevels = new List<double>();
        string[] vipTxt = xpLevels.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string xpLine in vipTxt)
        {
            if ((xpLine[0] == ' ') || (xpLine[0] == '#') || (xpLine[0] == '/'))
                continue;

            var lineArray = xpLine.Split(new string[] { ",", ", " }, StringSplitOptions.RemoveEmptyEntries);
            if (lineArray.Length < 2) {
                FC.Debug.LogError("Error parsing EXP file!");
            } else {
                _expLevels.Add(double.Parse(lineArray[1]));
            }
        }
        FC.Debug.Log("ExpManagerModel: processed " + _expLevels.Count + " xp levels");
	}

    public bool PersistedDataLoaded()
    {
        return _pd != null;
    }

    internal void RestoreFromDataPersister(PersistedData data)
    {
        _pd = data;
        //In order to currect the data if level and xp do not match.
        _expLevel = data.xpLevel;
        _expAmount = data.xpAmount;

        if (_expLevel == 0)
        {
            //Previous save data had the xp amount and level get incorrected, so for level 0, just set level to 1 and the xp to 0
            _expLevel = 1;
            _expAmount = 0.0;
        }

        // Levels past the end of the table get a threshold too large to reach; otherwise
        // _expLevels[n] is the XP needed to leave level n.
        if (_expLevel >= _expLevels.Count)
            _nextExpAmount = MAX_EXP_NEXT_LEVEL;
        else
            _nextExpAmount = _expLevels[_expLevel];

        _brain._keyManager.UnlockThemesOnLevelUp();
    }

    /// <summary>
    /// Always false until tuning data exists. With totallyMaxedOut, it also requires the XP to have
    /// reached the current threshold.
    /// </summary>
    public bool AtMaxLevel(bool totallyMaxedOut = false)
    {
        if (TuningDataManager._data != null &&
            _expLevel >= _levelCap)
        {
            if (totallyMaxedOut)
            {
                //if we're maxed out at level, but we still have a lot of xp...
                return _expAmount >= _nextExpAmount;
            }
            return true;
        }
        return false;
    }

    public void IncrementLevel()
    {
        //CLAMP THE CURRENT EXP
        ++_expLevel;
        // Surplus XP carries over; for example, level 3 with 1200 XP and a threshold of 1000
        // becomes level 4 with 200 XP and threshold _expLevels[4].
        _expAmount = _expAmount - _nextExpAmount;
        if (_expAmount < 0.0)
            _expAmount = 0.0;

        // WillLevelUp requires _expLevels.Count > level + 1, which keeps this index in range when
        // the level-up came through it.
        _nextExpAmount = _expLevels[_expLevel];
        _brain._keyManager.UnlockThemesOnLevelUp();

        if (_onLevelIncreased != null)
            _onLevelIncreased(_expLevel);

        _view.IncrementLevel();
    }

    public bool WillLevelUp()
    {
        return _expAmount >= _nextExpAmount && _expLevels.Count > _expLevel + 1 && !AtMaxLevel();
    }

    public bool CheckForLevelUp()
    {
        // Returns true while a level-up is already in progress, without starting another.
        if (_view.IsLevelingUp())
            return true;

        if (_tdm == null || 
            _slotMachine == null)
        {
            return false;
        }

        //This will stop the player from having a level up during a bonus level, we need to keep things simple
        if (_slotMachine._isFreeSpinning)
            return false;

        // Only starts the view's sequence through ActivateJackpot; the level itself is not changed
        // here.
        if (UiManager.instance._parentState == UiState.SlotMachine &&
            WillLevelUp() && 
            _slotMachine._readyForLevelUp)
        {
            _view.ActivateJackpot();
            return true;
        }

        return false;
    }

    public void AddExperienceRaw(double xp, bool addToView = false)
    {
        _expAmount += xp;
        CheckForLevelUp();

        if (addToView)
        {
            _view.AddExperienceToView(xp);
        }
    }

    public double AddExperienceFromBetAmount(double betAmount, double xpMod = 1.0)
    {
        var maxBetAmount = _slotMachine._maxBetAmount;
        // Scales the bet's log ratio to the max bet by a power and rounds up. For example, max bet
        // 1000, bet 100 and power 2 give ceil(1000 × (2/3)²) = 445; a bet equal to the max bet
        // gives the max bet, and a bet of 1 gives 0.
        var result = Math.Ceiling(maxBetAmount * Math.Pow(Math.Log10(betAmount) / Math.Log10(maxBetAmount), TuningDataManager._data.xpPowerMod));

        //Multiply XP by the modifier and Vip modifiers
        result *= xpMod * _brain._vipManagerModel.GetCurrentXpMultiplier();

        // The multipliers apply after rounding up, so the amount added may be fractional.
        AddExperienceRaw(result);
        return result;
    }

    public double GetBonusExperienceModiferForTheme(string theme)
    {
        // Returns 1.0 for every theme, leaving XP unchanged when used as a multiplier.
        return 1.0;
    }
}

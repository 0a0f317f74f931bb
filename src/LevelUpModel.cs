/*
 * Builds the prizes for a level-up reward from per-level definitions in tuning data and reports
 * them to tracking. ProcessTuningData turns each line of the jackpotPrizesPick2 text into two
 * fixed prizes and optionally three filler prizes for one level, stored by level index.
 * GeneratePrizes takes the player's current XP level and asks GetPrizes for that level's fixed
 * prizes in shuffled order plus any filler draws. It stores the result in _prizesToGive and
 * uploads a tracking event built from the prizes.
 */
using System.Collections.Generic;

public class TreasurePrizeWeight
{
    public TreasurePrizeType _type;
    public int _weight; // relative weight for prize value
    public int _quantity; //how many of the prize type / how much does it cost
    public bool _wasPicked;
}

public class LevelUpModel
{
    /// <summary>
    /// With both counts at 2, GetPrizes draws no filler prizes; raising _numOfPrizesRequired above
    /// _numOfPrizesToPick adds that many filler draws.
    /// </summary>
    public int _numOfPrizesRequired = 2;
    public int _numOfPrizesToPick = 2;
    public List<List<TreasurePrizeWeight>> _jackpotPrizeDef;
    public List<TreasurePrizeWeight> _jackpotPrizeDefaultsDef;

    public List<List<TreasurePrizeWeight>> _jackpotPrizesDefPick2;
    public List<List<TreasurePrizeWeight>> _jackpotPrizesDefPick2FillData;

    public List<TreasurePrizeWeight> _prizesToGive { get; private set; }

    private Brain _brain;

    public LevelUpModel(Brain brain)
    {
        _brain = brain;
        // Registers itself on the brain and defers parsing until tuning data arrives.
        _brain._levelUpModel = this;
        TuningDataManager.instance.AddOnGotTuningDataCallback(LoadTuningData);
    }

    public void GeneratePrizes()
    {
        // The current XP level indexes the per-level prize lists directly.
        var jackpotLevel = _brain._xp._expLevel;

        _prizesToGive = GetPrizes(jackpotLevel, _numOfPrizesRequired, _numOfPrizesToPick);

        var jackpotEvent = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.level_up){level=jackpotLevel};

        var rewardIndex = 0;

        // Log Current Data
        for (int i = 0, len = _prizesToGive.Count; i < len; ++i) {
            TreasurePrizeWeight tpw = _prizesToGive[i];

            // Coin, XP, VIP point and key quantities are summed into their own fields. Any other
            // type fills reward_1 and val for the first such prize and reward_2 and val2 for later
            // ones, so a third would overwrite the second.
            switch (tpw._type) {
                case TreasurePrizeType.CoinVariableAmount:
                    jackpotEvent.coin_source += (ulong)tpw._quantity;
                    break;
                case TreasurePrizeType.ExperienceVariableAmount:
                    jackpotEvent.exp_source += (ulong)tpw._quantity;
                    break;
                case TreasurePrizeType.VIPPoints:
                    jackpotEvent.vip_exp_source += (ulong)tpw._quantity;
                    break;
                case TreasurePrizeType.Key:
                    jackpotEvent.key_source += (ulong)tpw._quantity;
                    break;
                default:
                    if (rewardIndex == 0)
                    {
                        jackpotEvent.reward_1 = tpw._type.ToString();
                        jackpotEvent.val = tpw._quantity;
                    }
                    else
                    {
                        jackpotEvent.reward_2 = tpw._type.ToString();
                        jackpotEvent.val2 = tpw._quantity;
                    }
                    rewardIndex++;
                    break;
            }
        }

        TrackingEngine.UploadEvent(jackpotEvent, true);
    }

    List<TreasurePrizeWeight> GetPrizes(int jackpotLevel, int numOfPrizesRequired, int numOfPrizesToPick)
    {

        var prizes = new List<TreasurePrizeWeight>();
        // Fixed prizes come from the front of the level's list in file order, so when a level has
        // several lines, only the first _numOfPrizesToPick entries are used.
        var currentJackpotPrizePick2 = _jackpotPrizesDefPick2[jackpotLevel];
        if (numOfPrizesToPick > currentJackpotPrizePick2.Count)
            FC.Debug.LogError("Not enought prizes in data array");

        for (int i = 0; i < numOfPrizesToPick; ++i)
        {
            prizes.Add(currentJackpotPrizePick2[i]);
        }

        // Shuffle before adding in the the random filler
        prizes.Shuffle(_brain._secureRnd);

        // Filler prizes all have weight 1 and draw from Brain.instance._rnd, a different generator
        // from the secure one used for the shuffle.
        var fillBag = new URandom.ShuffleBagCollection<TreasurePrizeWeight>(Brain.instance._rnd._rand);
        foreach (TreasurePrizeWeight treasurePrizeWeight in _jackpotPrizesDefPick2FillData[jackpotLevel])
        {
            fillBag.Add(treasurePrizeWeight, 1);
        }

        // Runs numOfPrizesRequired - numOfPrizesToPick times; for example, 3 required and 2 picked
        // give one filler draw appended after the shuffled prizes.
        for (int i = 0; i < numOfPrizesRequired - numOfPrizesToPick; ++i)
        {
            var rewardFillData = fillBag.Next();
            prizes.Add(rewardFillData);
        }

        if (prizes.Count != numOfPrizesRequired)
            FC.Debug.LogError("Error filling prizes list.");

        return prizes;
    }

    void LoadTuningData(TuningData tuning)
    {
        ProcessTuningData(tuning);
    }

    void ProcessTuningData(TuningData tuning)
    {
        var data = tuning.jackpotPrizesPick2;

        _jackpotPrizesDefPick2 = new List<List<TreasurePrizeWeight>>();
        _jackpotPrizesDefPick2FillData = new List<List<TreasurePrizeWeight>>();
        // Index 0 is pre-filled so that list index equals level number; a level-1 line then
        // creates index 1.
        _jackpotPrizesDefPick2.Add(new List<TreasurePrizeWeight>()); // Add one for the loading weights
        _jackpotPrizesDefPick2FillData.Add(new List<TreasurePrizeWeight>());
        int i = 0;
        // Each line is level,reward1,reward2 or level,reward1,reward2,fill1,fill2,fill3. Lines
        // starting with '#' or '/' are skipped, and any other field count is logged and skipped.
        string[] vipTxt = data.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (string line in vipTxt)
        {
            if ((line[0] == '#') || (line[0] == '/'))
                continue;
            var lineArray = line.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
            if (lineArray.Length != 3 && lineArray.Length != 6)
            {
                FC.Debug.LogError("Bad rewards input: " + line);
                continue;
            }

            int jackpotLevel = int.Parse(lineArray[0]);
            string rewardString1 = lineArray[1];
            string rewardString2 = lineArray[2];

            string fillRewardString1 = string.Empty;
            string fillRewardString2 = string.Empty;
            string fillRewardString3 = string.Empty;
            if (lineArray.Length > 3)
            {
                fillRewardString1 = lineArray[3];
                fillRewardString2 = lineArray[4];
                fillRewardString3 = lineArray[5];
            }

            // A new level list is created only when the level equals the current count, so levels
            // must appear in ascending order without gaps. Repeated lines for an existing level
            // append to it, and level -1 is parsed but never stored.
            if (_jackpotPrizesDefPick2.Count <= jackpotLevel && jackpotLevel != -1)
            {
                if (jackpotLevel == _jackpotPrizesDefPick2.Count)
                {
                    _jackpotPrizesDefPick2.Add(new List<TreasurePrizeWeight>());
                }
                else
                {
                    FC.Debug.LogError("ERROR!!! tried to add a jackpot level, " + jackpotLevel + ", but we already have that one. jackpot prize level = " + _jackpotPrizesDefPick2.Count);
                }
            }

            // The fill list grows in step with the prize list, so a level with no filler fields
            // still gets an empty fill list.
            if (_jackpotPrizesDefPick2FillData.Count <= jackpotLevel && jackpotLevel != -1)
            {
                if (jackpotLevel == _jackpotPrizesDefPick2FillData.Count)
                {
                    _jackpotPrizesDefPick2FillData.Add(new List<TreasurePrizeWeight>());
                }
            }

            var weight1 = new TreasurePrizeWeight();
            weight1._type = TreasurePrizeTypeFromString(rewardString1);
            weight1._quantity = TryGetPrizeQuantityFromString(rewardString1);

            var weight2 = new TreasurePrizeWeight();
            weight2._type = TreasurePrizeTypeFromString(rewardString2);
            weight2._quantity = TryGetPrizeQuantityFromString(rewardString2);

            TreasurePrizeWeight fillWeight1 = null;
            TreasurePrizeWeight fillWeight2 = null;
            TreasurePrizeWeight fillWeight3 = null;
            if (lineArray.Length > 3)
            {
                fillWeight1 = new TreasurePrizeWeight();
                fillWeight1._type = TreasurePrizeTypeFromString(fillRewardString1);
                fillWeight1._quantity = TryGetPrizeQuantityFromString(fillRewardString1);

                fillWeight2 = new TreasurePrizeWeight();
                fillWeight2._type = TreasurePrizeTypeFromString(fillRewardString2);
                fillWeight2._quantity = TryGetPrizeQuantityFromString(fillRewardString2);

                fillWeight3 = new TreasurePrizeWeight();
                fillWeight3._type = TreasurePrizeTypeFromString(fillRewardString3);
                fillWeight3._quantity = TryGetPrizeQuantityFromString(fillRewardString3);
            }

            if (jackpotLevel >= 0)
            {
                _jackpotPrizesDefPick2[jackpotLevel].Add(weight1);
                _jackpotPrizesDefPick2[jackpotLevel].Add(weight2);

                if (lineArray.Length > 3)
                {
                    _jackpotPrizesDefPick2FillData[jackpotLevel].Add(fillWeight1);
                    _jackpotPrizesDefPick2FillData[jackpotLevel].Add(fillWeight2);
                    _jackpotPrizesDefPick2FillData[jackpotLevel].Add(fillWeight3);
                }
            }
            ++i;
        }
    }

    /// <summary>
    /// Matched by suffix in this order. An unknown suffix is logged and treated as a coin prize.
    /// </summary>
    TreasurePrizeType TreasurePrizeTypeFromString(string s)
    {
        if (s.EndsWith("Coin"))
            return TreasurePrizeType.CoinVariableAmount;
        if (s.EndsWith("Max Bet"))
            return TreasurePrizeType.MaxBet;
        if (s.EndsWith("VIP Point") || s.EndsWith("Vip Point"))
            return TreasurePrizeType.VIPPoints;
        if (s.EndsWith("XP"))
            return TreasurePrizeType.ExperienceVariableAmount;
        if (s.EndsWith("Key"))
            return TreasurePrizeType.Key;

        FC.Debug.LogError("Unknown treasure type: " + s);
        return TreasurePrizeType.CoinVariableAmount;
    }

    /// <summary>
    /// The field must split into at least two parts, and the first part is the quantity: for
    /// example, parts "500" and "Coin" give 500. Too few parts or a non-numeric first part yield 1.
    /// </summary>
    int TryGetPrizeQuantityFromString(string s)
    {
        string[] sarray = s.Split(HelperMethods.SPLIT_COLON, System.StringSplitOptions.RemoveEmptyEntries);
        if (sarray.Length < 2)
        {
            FC.Debug.Log("Bad prize amount: " + s);
            return 1;
        }

        try
        {
            return int.Parse(sarray[0]);
        }
        catch (System.FormatException)
        {
            FC.Debug.LogError("Bad prize input " + s);
        }

        return 1;
    }
}

/*
 * Holds the symbol definitions for one slot machine and decides which symbols land on each reel.
 * LoadSymbols builds the lookup tables and per-reel buffers. Each spin then clears its per-spin
 * state with NewSpin and fills _finalBoard, either from per-reel shuffle bags or, under slot
 * designer tuning, from ordered reel strips whose chosen stops are kept in
 * _lastFinalBoardPositions. _boardSymbols keeps a running count of each symbol on the board, which
 * draws and replacements keep in step. Forced wins are read from tuning data after persisted data
 * loads, tracked through slot machine model events, and carried out by regenerating boards until
 * one matches, then queuing its symbols or replaying its stops on the next spin. The constructor
 * does not assign _slotMachineModel, so it must be set before LoadSymbols or the tuning callback
 * runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using URandom;

public class SymbolCollectionManagerModel
{
    public const int NUM_XP_TO_JACKPOT_SYMBOLS = 5;

    private SymbolCollectionManager _symbolCollectionManager;
    public SlotMachine _slotMachine;
    public SlotMachineModel _slotMachineModel;
    private PersistedData _data;
    public Brain _brain;
    private TournamentDataManager _tdm;

    /// <summary>
    /// Symbol definitions from the last LoadSymbols call. The star and tournament symbols are not
    /// in this array; they are added to the lookup tables separately.
    /// </summary>
    public Symbol[] _symbols;
    /// <summary>
    /// Render data per loaded symbol value, built once in LoadSymbols. GetSpriteIdForSymbolId hands
    /// out these shared instances, and the slot designer getters write tall-symbol and
    /// strip-position fields straight onto them.
    /// </summary>
    private Dictionary<SymbolValue, SymbolSpriteData> _spriteIds = new Dictionary<SymbolValue, SymbolSpriteData>();
    /// <summary>
    /// Symbol definition per value. Its keys are the set NewSpin resets in _boardSymbols and the
    /// only values LoadNewSymbolCollectionFromReelsData lets into a bag.
    /// </summary>
    private Dictionary<SymbolValue, Symbol> _symbolDict = new Dictionary<SymbolValue, Symbol>();

    // Final board
    List<URandom.ShuffleBagCollection<SymbolValue>> _shuffleBags;
    // Spinning
    List<URandom.ShuffleBagCollection<SymbolValue>> _shuffleBagsSpinning;

    /// <summary>
    /// Ordered reel strips used for normal spins under slot designer tuning. They are created on
    /// the first call to LoadSymbolCollectionFromSlotDesignerReelData.
    /// </summary>
    OrderedReels _ordered;
    /// <summary>
    /// Free-spin strips. This is null when no free-spin data was given, and GetReelsConfig then
    /// falls back to _ordered.
    /// </summary>
    OrderedReels _orderedFreeSpins;
    public int[,] _extraTopSymbolTallPositions;
    public int[,] _extraBottomSymbolTallPositions;
    /// <summary>
    /// One strip stop per reel for the board last generated. It is written by
    /// GenerateFinalBoardSymbols when not replaying, by SaveReelPositions and by ForceOdds. It is
    /// read back when replaying and checked when a reel stops. An entry of -1 makes
    /// GenerateFinalBoardSymbols keep its fresh random stop even while replaying.
    /// </summary>
    public List<int> _lastFinalBoardPositions = new List<int>();

    /// <summary>
    /// Set by ForceOdds and ForceWin so that the next NewSpin turns it into _replaying for exactly
    /// one spin.
    /// </summary>
    public bool _replayTrigger;
    bool _replaying;
    bool _useWeightsInOrderedReels;
    
    /// <summary>
    /// Symbols drawn so far on each reel this spin. For the shuffle bag path, its Count is also the
    /// row that the next GetRandomSymbolIdForFinalBoard call writes.
    /// </summary>
    public List<List<SymbolValue>> _reelSymbols;
    /// <summary>
    /// How many of each symbol are on the final board. LoadSymbols adds every key, so incrementing
    /// a value that was never loaded throws KeyNotFoundException.
    /// </summary>
    public Dictionary<SymbolValue, int> _boardSymbols = new Dictionary<SymbolValue, int>();
    /// <summary>
    /// Indexed [reel, row]. The row count comes from reel 0's visible symbol count.
    /// </summary>
    public SymbolSpriteData[,] _finalBoard;
    /// <summary>
    /// One symbol per reel just above the visible rows, taken from the ordered strip in
    /// GenerateFinalBoardSymbols.
    /// </summary>
    public SymbolSpriteData[,] _extraTopSymbols;
    /// <summary>
    /// One symbol per reel just below the visible rows.
    /// </summary>
    public SymbolSpriteData[,] _extraBottomSymbols;
    /// <summary>
    /// A per-reel symbol that GetNextSymbolSpriteId returns instead of drawing from the bag. None
    /// means no override, and NewSpin resets each entry to None.
    /// </summary>
    public SymbolValue[] _reelOverrideSymbol;

    /// <summary>
    /// Final-board symbols from a successful ForceWin on the shuffle bag path, queued reel by reel
    /// with rows in ascending order.
    /// </summary>
    public Queue<SymbolValue> _overrideSymbols;
    /// <summary>
    /// Set by AddForcedWins when any forced-win type still has entries left. SetupForcedWins
    /// subscribes GotSpin only when it is set.
    /// </summary>
    bool _usingForcedWins = false;
    /// <summary>
    /// True while a forced outcome is pending. While set, ForceOdds does nothing and ForceWin does
    /// nothing unless forceOverride is passed.
    /// </summary>
    public bool _forcedWin;
    /// <summary>
    /// Forced-win schedule per type, in tuning-file order. Only the First entry of each list is
    /// acted on, and a type is removed as soon as its list empties.
    /// </summary>
    public Dictionary<ForcedWinType, LinkedList<ForcedWin>> _forcedWins = new Dictionary<ForcedWinType, LinkedList<ForcedWin>>();
    public int _spinsSinceStart = 0;

    /// <summary>
    /// Stores the collaborators and listens for reel stops. Forced-win setup starts later, from
    /// Start.
    /// </summary>
    public SymbolCollectionManagerModel(SymbolCollectionManager symbolCollectionManager, Brain brain, SlotMachine slotMachine)
    {
        this._symbolCollectionManager = symbolCollectionManager;
        this._brain = brain;
        this._slotMachine = slotMachine;
        this._tdm = brain._tdm;

        _slotMachine.OnReelStop += OnSlotMachineReelStop;
    }

    /// <summary>
    /// Under slot designer tuning, checks that a stopped reel sits on the stop recorded for the
    /// final board. A mismatch is only logged. This relies on _lastFinalBoardPositions having an
    /// entry for every reel, which LoadSymbols provides.
    /// </summary>
    private void OnSlotMachineReelStop(int reelId)
    {
        if (_slotMachine._themeConfig._useSlotDesignerTuning)
        {
            OrderedReels rc = GetReelsConfig(); 
            if (_lastFinalBoardPositions[reelId] != rc._spinningPositions[reelId])
            {
                FC.Debug.LogError(string.Format("FinalBoard({0}) and Current Reel({1}) positions DO NOT match on reel {2} note: not a huge deal because it snaps into place automatically", _lastFinalBoardPositions[reelId], rc._spinningPositions[reelId], reelId));
            }
        }
    }

    /// <summary>
    /// Starts the chain: persisted data loads, then PersistedDataLoaded waits for tuning data, then
    /// SetupForcedWins builds the schedule.
    /// </summary>
    public void Start()
    {
        DataPersister.instance.AddOnDataLoadedCallback(PersistedDataLoaded);
    }
    
    /// <summary>
    /// Reads _symbols, so it throws a NullReferenceException before LoadSymbols has run.
    /// </summary>
    public int _numSymbols
    {
		get { return _symbols.Length + 1; }
	}

    #region Forced Win Setup
    /// <summary>
    /// Each event handler below passes the event's running count for its objective into
    /// GotForcedWinObjective under the matching type.
    /// </summary>
    private void GotBigWin(int cnt)
    {
        GotForcedWinObjective(ForcedWinType.BigWin, cnt);
    }

    private void GotRegularWin(int cnt)
    {
        GotForcedWinObjective(ForcedWinType.Win, cnt);
    }

    private void GotScatterMatch(int cnt)
    {
        GotForcedWinObjective(ForcedWinType.Scatter, cnt);
    }

    private void GotBonusGame(int cnt)
    {
        GotForcedWinObjective(ForcedWinType.Bonus, cnt);
    }

    /// <summary>
    /// Called when a tracked objective happens, with cnt as the new running total. When the head
    /// entry is no longer active for that count, it is dropped. When a type's list empties, the
    /// type is removed and its event handler unsubscribed, so it is not called again. While the
    /// head entry is still active, only its spins-since-win counter is reset, so the countdown in
    /// GotSpin starts over after a natural win.
    /// </summary>
    private void GotForcedWinObjective(ForcedWinType forcedWinType, int cnt)
    {
        FC.Debug.Log(string.Format("GotForcedWinObjective: {0} x {1}", forcedWinType, cnt));
        if (_forcedWins.ContainsKey(forcedWinType))
        {
            // First is never null here, because AddForcedWins and this method remove a type as
            // soon as its list is empty.
            if (!_forcedWins[forcedWinType].First.Value.IsActiveForObjectiveCount(cnt))
            {
                _forcedWins[forcedWinType].RemoveFirst();
                int left = _forcedWins[forcedWinType].Count;
                if (left == 0)
                {
                    FC.Debug.Log("GotForcedWinObjective: done with this forced win");
                    _forcedWins.Remove(forcedWinType);
                    switch (forcedWinType)
                    {
                        case ForcedWinType.BigWin:
                            _slotMachineModel._onSlotMachineWinBig -= GotBigWin;
                            break;
                        case ForcedWinType.Win:
                            _slotMachineModel._onSlotMachineWinRegular -= GotRegularWin;
                            break;
                        case ForcedWinType.Bonus:
                            _slotMachineModel._onBonusGamePlayed -= GotBonusGame;
                            break;
                        case ForcedWinType.Scatter:
                            _slotMachineModel._onSlotMachineWinScatter -= GotScatterMatch;
                            break;
                    }
                }
                else
                {
                    FC.Debug.Log("GotForcedWinObjective: still need more forced wins: " + left);
                }
            }
            else
            {
                FC.Debug.LogFormat("GotForcedWinObjective: got {0} / {1} wins, so resetting spins since win to 0", _forcedWins[forcedWinType].First.Value._objectiveCount, cnt);
                _forcedWins[forcedWinType].First.Value._spinsSinceWin = 0;
            }
        }
        else
        {
            FC.Debug.LogError("GotForcedWinObjective: not looking for this forced win type: " + forcedWinType);
        }
    }

    /// <summary>
    /// Runs on every spin. Each active type's head entry counts the spin through AddSpin. The first
    /// one that reports its spin budget spent gets a ForceWin with forceOverride set. The break
    /// means at most one win is forced per spin, and later types wait for a following spin. Once no
    /// types remain, the handler unsubscribes itself.
    /// </summary>
    private void GotSpin(int cnt)
    {
        bool somethingToForce = false;
        _spinsSinceStart++;
        foreach (var pair in _forcedWins)
        {
            somethingToForce = true;
            ForcedWinType type = pair.Key;
            ForcedWin win = pair.Value.First.Value;
            if (win.AddSpin())
            {
                ForceWin(type, false, true);
                break;
            }
        }
        if (!somethingToForce)
        {
            _slotMachineModel._onSlotMachineSpin -= GotSpin;
        }
    }

    /// <summary>
    /// _data must be stored before the tuning callback is registered, because SetupForcedWins reads
    /// its counts.
    /// </summary>
    private void PersistedDataLoaded(PersistedData data)
    {
        _data = data;
        TuningDataManager.instance.AddOnGotTuningDataCallback(SetupForcedWins);
    }

    /// <summary>
    /// Rebuilds the forced-win schedule whenever tuning data arrives. Removing all five handlers
    /// first keeps repeated tuning updates from subscribing twice; removing a handler that is not
    /// subscribed has no effect.
    /// </summary>
    private void SetupForcedWins(TuningData tuning)
    {
        FC.Debug.Log("SymbolCollectionManager: got new tuning data");

        _slotMachineModel._onSlotMachineSpin -= GotSpin;
        _slotMachineModel._onSlotMachineWinRegular -= GotRegularWin;
        _slotMachineModel._onBonusGamePlayed -= GotBonusGame;
        _slotMachineModel._onSlotMachineWinScatter -= GotScatterMatch;
        _slotMachineModel._onSlotMachineWinBig -= GotBigWin;
        _forcedWins.Clear();
        // Each non-empty line of forceResults is one forced-win entry. RemoveEmptyEntries
        // guarantees line[0] exists.
        string[] lines = tuning.forceResults.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);
        int wins = 0;
        foreach (var line in lines)
        {
            // Lines that start with a space, '#' or '/' are skipped.
            if (line[0] == ' ' || line[0] == '#' || line[0] =='/')
            {
                continue;
            }

            // The first three comma- or space-separated fields must parse as integers. A bad field
            // throws FormatException, and fewer than three fields throws IndexOutOfRangeException.
            string[] split = line.Split(HelperMethods.SPLIT_COMMA_SPACE, System.StringSplitOptions.RemoveEmptyEntries);
            ForcedWin win = new ForcedWin(int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[2]), 0);
            if (!_forcedWins.ContainsKey(win._type))
            {
                _forcedWins.Add(win._type, new LinkedList<ForcedWin>());
            }
            // Entries are appended in file order. AddForcedWins only trims from the front, so it
            // works best when each type's lines are listed in ascending objective count.
            _forcedWins[win._type].AddLast(win);
            wins++;
        }
        FC.Debug.Log("processed " + wins + " forced wins.");

        // Each type is trimmed against the player's persisted totals. Its event handler is
        // attached only if an entry is still ahead of that total.
        if (AddForcedWins(_data.bonusGamesPlayed, ForcedWinType.Bonus))
        {
            _slotMachineModel._onBonusGamePlayed += GotBonusGame;
        }

        if (AddForcedWins(_data.scatterMatches, ForcedWinType.Scatter))
        {
            _slotMachineModel._onSlotMachineWinScatter += GotScatterMatch;
        }

        if (AddForcedWins(_data.bigWins, ForcedWinType.BigWin))
        {
            _slotMachineModel._onSlotMachineWinBig += GotBigWin;
        }

        if (AddForcedWins(_data.wins, ForcedWinType.Win))
        {
            _slotMachineModel._onSlotMachineWinRegular += GotRegularWin;
        }

        // GotSpin drives the spin countdown, so it is attached only when at least one type kept an
        // entry.
        if (_usingForcedWins)
        {
            _slotMachineModel._onSlotMachineSpin += GotSpin;
        }
    }

    /// <summary>
    /// Drops the leading entries the player has already reached. For example, entries with
    /// objective counts 1, 3 and 5 and a current count of 3 leave only 5 active, and the method
    /// returns true. If nothing is left, the type is removed and false is returned.
    /// </summary>
    private bool AddForcedWins(int currentObjectiveCount, ForcedWinType forcedWinType)
    {
        // A type with no line in the tuning data has nothing to force.
        if (!_forcedWins.ContainsKey(forcedWinType))
        {
            return false;
        }
        var forcesWinsForType = _forcedWins[forcedWinType];
        while (forcesWinsForType.Count > 0 && forcesWinsForType.First.Value._objectiveCount <= currentObjectiveCount)
        {
            forcesWinsForType.RemoveFirst();
        }
        if (forcesWinsForType.Count > 0)
        {
            _usingForcedWins = true;
            FC.Debug.Log("forced win active: " + forcedWinType.ToString() + ", num spins: " + forcesWinsForType.First.Value._maxSpins);
            return true;
        }
        else
        {
            _forcedWins.Remove(forcedWinType);
        }
        return false;
    }
    #endregion

    public void SetForceSymbols()
    {
    }

    /// <summary>
    /// Shapes the next spin by simulating numSpins boards and keeping the stops of the best or
    /// worst one. Each board is scored as total payout plus one bet per free spin plus ten bets per
    /// minigame play. With a bet of 2, a payout of 5, 3 free spins and 1 minigame, the score is 5 +
    /// 6 + 20 = 31. numSpins must be at least 1, because with 0 the final copy indexes an empty
    /// list.
    /// </summary>
    public void ForceOdds(bool increaseOdds, int numSpins)
    {
        if (_forcedWin)
        {
            return;
        }
        FC.Debug.Log("SymbolCollectionManager: Changing odds of spin. IncreaseOdds: " + increaseOdds.ToString() + " numSpins: " + numSpins);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dynamic_tuning)
        {
            sub1 = TrackingEventSub1.force_odds,
            sub3 = increaseOdds.ToString(),
            val = numSpins,
            cnt = 1
        }, true);
        _forcedWin = true;
        _overrideSymbols = new Queue<SymbolValue>();
        SlotMachineSpinResolverModel smsr = _slotMachineModel._spinResolver;
        SymbolCollectionManagerModel scmm = _slotMachineModel._symbolCollectionManagerModel;
        SymbolValue[,] symbols = new SymbolValue[_slotMachineModel._numReels, _slotMachineModel._reels[0]._numSymbolsVisible];
        List<int> bestBoardPositions = new List<int>();
        double bestPayout = -1;
        for (int i = 0; i < numSpins; i++)
        {
            _slotMachineModel.GenerateFinalBoard();
            List<PaylineResult> pays = _slotMachineModel.GetSpinResults(scmm._finalBoard);
            SpinResultSummary summary = _slotMachineModel.GetSpinResultSummary(pays);
            double betAmount = _slotMachineModel.GetBetAmount(false);
            summary._totalPayout += betAmount * summary._freeSpins + betAmount * summary._minigamePlays * 10;
            // bestPayout starts at -1 as a marker, so the first simulated board is always accepted
            // in either mode.
            if ((increaseOdds && summary._totalPayout > bestPayout) || (!increaseOdds && (bestPayout == -1 || summary._totalPayout < bestPayout)))
            {
                bestPayout = summary._totalPayout;
                // The stops are copied because the next GenerateFinalBoard call overwrites
                // _lastFinalBoardPositions.
                var boardPositions = _lastFinalBoardPositions;
                bestBoardPositions = new List<int>();
                for (int j = 0; j < boardPositions.Count; j++)
                {
                    bestBoardPositions.Add(boardPositions[j]);
                }
            }
            // When lowering odds, a zero-score board cannot be beaten, so the search stops early.
            if (!increaseOdds && bestPayout == 0)
            {
                break;
            }
        }
        // Writes the chosen stops back and flags a replay, so the next spin's
        // GenerateFinalBoardSymbols reuses exactly these positions.
        _replayTrigger = true;
        for (int i = 0; i < _slotMachineModel._numReels; i++)
        {
            _lastFinalBoardPositions[i] = bestBoardPositions[i];
        }
    }

    /// <summary>
    /// Shorthand that asks for the same type as both source and target of the override.
    /// </summary>
    public void ForceWin(ForcedWinType forcedWinType, bool denyThisWinType = false, bool forceOverride = false)
    {
        ForceWin(new ForcedWinOverride() { _fromWin = forcedWinType, _toWin = forcedWinType }, denyThisWinType, forceOverride, false);
    }

    /// <summary>
    /// The force override allows the slot to use whatever is in the set override symbols without checking
    /// if it gets a forced win based on what is in there, most useful for when a designer pre-plans out a board.
    /// </summary>
    public void ForceWin(ForcedWinOverride forcedWin, bool denyThisWinType = false, bool forceOverride = false, bool isDebug = false)
    {
        // A pending forced outcome blocks new requests unless forceOverride is set, which GotSpin
        // always passes.
        if (_forcedWin && !forceOverride)
        {
            return;
        }

        // The theme may remap the requested outcome. A remap to None ends the call below.
        if (!denyThisWinType && forcedWin._toWin != ForcedWinType.None)
        {
            forcedWin = _slotMachineModel.GetForcedWinForTheme(forcedWin);
        }

        // This check runs after the theme remap, so forcing is skipped during free spins unless
        // isDebug is set.
        if (!isDebug && _brain._slotMachineModel._isFreeSpinning)
        {
            return;
        }

        if (forcedWin._toWin == ForcedWinType.None)
        {
            FC.Debug.Log("FORCE WIN: failed! " + forcedWin);
            return;
        }

        FC.Debug.Log(string.Format("FORCE WIN: {0}, deny={2}, debug={1}", forcedWin, isDebug, denyThisWinType));

        _overrideSymbols = new Queue<SymbolValue>();
        SlotMachineSpinResolverModel smsr = _slotMachineModel._spinResolver;

        // The loop runs while passed equals denyThisWinType. In normal mode passed starts false
        // and flips to true on a matching board. In deny mode it starts true and flips to false on
        // a board without that win type.
        bool passed = denyThisWinType;
        int count = 0;
        while (passed == denyThisWinType)
        {
            count++;
            _slotMachineModel.GenerateFinalBoard();
            List<PaylineResult> pays = _slotMachineModel.GetSpinResults(_finalBoard);
            SpinResultSummary summary = _slotMachineModel.GetSpinResultSummary(pays);
            // The payout goes through the tournament manager's conversion before it is compared
            // with bigWinAmount and bet multiples.
            double totalPayout = TournamentDataManager.instance.CheckPointsToCoinsGuam(summary._totalPayout);

            // Deny mode accepts the first board that lacks the named outcome. For Win, that means
            // a board with no minigame, no free spins and zero payout.
            if (denyThisWinType)
            {
                switch (forcedWin._toWin)
                {
                    case ForcedWinType.Bonus:
                        if (summary._minigamePlays <= 0)
                        {
                            passed = false;
                        }
                        break;
                    case ForcedWinType.Scatter:
                        if (summary._freeSpins <= 0)
                        {
                            passed = false;
                        }
                        break;
                    case ForcedWinType.BigWin:
                        if (totalPayout < _slotMachineModel.bigWinAmount)
                        {
                            passed = false;
                        }
                        break;
                    case ForcedWinType.Win:
                        if (summary._minigamePlays <= 0 && summary._freeSpins <= 0 && totalPayout <= 0)
                        {
                            passed = false;
                        }
                        break;
                    default:
                        FC.Debug.LogError("Not supported");
                        break;
                }
            }
            else
            {
                switch (forcedWin._toWin)
                {
                    case ForcedWinType.Bonus:
                        if (summary._minigamePlays > 0)
                        {
                            passed = true;
                        }
                        // A nonzero argument sets the pick game's full-game flag on every attempt,
                        // whether or not this board passed.
                        if (forcedWin._argInt != 0)
                        {
                            ProgressivePickGameModel._fullGameTrigger = true;
                        }
                        break;
                    case ForcedWinType.Scatter:
                        if (summary._freeSpins > 0)
                        {
                            passed = true;
                        }
                        break;
                    // BigWin and Win exclude boards that also trigger a bonus or free spins, and
                    // Win must stay below bigWinAmount.
                    case ForcedWinType.BigWin:
                        if (summary._minigamePlays <= 0 && summary._freeSpins <= 0 && totalPayout >= _slotMachineModel.bigWinAmount)
                        {
                            passed = true;
                        }
                        break;
                    case ForcedWinType.Win:
                        if (summary._minigamePlays <= 0 && summary._freeSpins <= 0 && totalPayout > 0 && totalPayout < _slotMachineModel.bigWinAmount)
                        {
                            passed = true;
                        }
                        break;
                    // The bet-multiple bands do not overlap. With _lastBetAmount 2, Over10 is [20,
                    // 40), Over25 is [50, 100) and Over50 is 100 or more.
                    case ForcedWinType.BigWinOver10:
                        if (totalPayout >= _slotMachineModel._lastBetAmount * 10 && totalPayout < _slotMachineModel._lastBetAmount * 25)
                        {
                            passed = true;
                        }
                        break;
                    case ForcedWinType.BigWinOver25:
                        if (totalPayout >= _slotMachineModel._lastBetAmount * 25 && totalPayout < _slotMachineModel._lastBetAmount * 50)
                        {
                            passed = true;
                        }
                        break;
                    case ForcedWinType.BigWinOver50:
                        if (totalPayout >= _slotMachineModel._lastBetAmount * 50)
                        {
                            passed = true;
                        }
                        break;
                    case ForcedWinType.WinWithSymbol:
                        // Passes when any winning payline pays on the requested symbol. A missing
                        // symbol argument logs an error and accepts the current board as it is.
                        if (forcedWin._argSymbolValue != SymbolValue.None)
                        {
                            foreach (var paylineResult in pays)
                            {
                                if (paylineResult._symbol == forcedWin._argSymbolValue)
                                {
                                    passed = true;
                                }
                            }
                        }
                        else
                        {
                            FC.Debug.LogError("Bad argument value.");
                            passed = true;
                        }
                        break;
                    case ForcedWinType.WinWithWildsCount:
                        // Needs a payline whose wild count equals the argument exactly. An
                        // argument of 0 or less logs an error and accepts the current board.
                        if (forcedWin._argInt > 0)
                        {
                            foreach (var paylineResult in pays)
                            {
                                if (paylineResult._wildsCount == forcedWin._argInt)
                                {
                                    passed = true;
                                }
                            }
                        }
                        else
                        {
                            FC.Debug.LogError("Bad argument value.");
                            passed = true;
                        }
                        break;
                    case ForcedWinType.WinOverX:
                        // The multiplier is at least 1, and the upper bound is fixed at 10 bets.
                        // With an argument of 3 and a bet of 2, the payout must fall in [6, 20).
                        int badWinCnt = Mathf.Max(forcedWin._argInt, 1);
                        if (totalPayout >= _slotMachineModel._lastBetAmount * badWinCnt && totalPayout < _slotMachineModel._lastBetAmount * 10)
                        {
                            passed = true;
                        }
                        break;
                    case ForcedWinType.AllSymbolsOnReelAre:
                        // An argument of -1 checks every reel; any other value names one reel.
                        int idx = forcedWin._argInt;
                        SymbolValue sv = forcedWin._argSymbolValue;
                        if (idx != -1)
                        {
                            if (_slotMachineModel._symbolCollectionManagerModel.FinalBoardReelIsCoveredWithSymbol(idx, sv))
                            {
                                passed = true;
                            }
                        }
                        else
                        {
                            for (int ii = 0; ii < _slotMachineModel._numReels; ii++)
                            {
                                if (_slotMachineModel._symbolCollectionManagerModel.FinalBoardReelIsCoveredWithSymbol(ii, sv))
                                {
                                    passed = true;
                                }
                            }
                        }
                        break;
                    case ForcedWinType.ScattersCount:
                        // Compares the board's Hi_Scatter count with the argument exactly. A board
                        // where that key holds no count never passes.
                        if (_boardSymbols.ContainsKey(SymbolValue.Hi_Scatter) && _boardSymbols[SymbolValue.Hi_Scatter] == forcedWin._argInt)
                        {
                            passed = true;
                        }
                        break;
                    case ForcedWinType.ScatterWinWithSymbol:
                        if (forcedWin._argSymbolValue != SymbolValue.None)
                        {
                            foreach (PaylineResult result in pays)
                            {
                                // The symbol must match and the payline must be a scatter match.
                                if (result._symbol == forcedWin._argSymbolValue && result._match == PaylineResultMatchType.Scatter)
                                {
                                    passed = true;
                                }
                            }
                        }
                        else
                        {
                            FC.Debug.LogError("Bad argument value.");
                            passed = true;
                        }
                        break;
                    case ForcedWinType.NoWin:
                        // Passes on any board whose converted payout is zero or less.
                        if (totalPayout <= 0)
                        {
                            passed = true;
                        }
                        break;
                    default:
                        FC.Debug.LogError("Not supported");
                        // Unsupported types jump the counter to the try limit, so the loop ends
                        // after this single attempt.
                        count = 20000;
                        break;
                }
            }

            // After 20000 boards the search gives up with passed still equal to denyThisWinType.
            // No replay is flagged and nothing is queued.
            const int tryLimit = 20000;
            if (count >= tryLimit)
            {
                FC.Debug.LogError("tried to force win but failed: " + forcedWin._toWin.ToString() + ", " + denyThisWinType);
                break;
            }
        }

        // On success, designer-tuned machines replay the stored stops of the winning board. Other
        // machines queue the board's visible symbols instead.
        if (passed != denyThisWinType)
        {
            if(_slotMachineModel._themeConfig._useSlotDesignerTuning)
            {
                _replayTrigger = true;
            }
            else
            {
                for (int i = 0; i < _slotMachineModel._numReels; i++)
                {
                    for (int j = 0; j < _slotMachineModel._reels[i]._numSymbolsVisible; j++)
                    {
                        _overrideSymbols.Enqueue(_finalBoard[i, j]._symbolValue);
                    }
                }
            }
        }

        // In deny mode a successful search leaves passed false, so _forcedWin is cleared. A failed
        // deny search leaves it true.
        _forcedWin = passed;
        FC.Debug.Log(string.Format("!!!!!!!!!!!!!!!! force win({0}) deny({1}) cnt({2}) gotWin({3})", forcedWin._toWin, denyThisWinType, count, passed));
    }

    /// <summary>
    /// Resets all per-machine symbol state for a new symbol set. Everything is sized from
    /// _slotMachineModel's reels, so that model must already be assigned. Bags are cleared at the
    /// end, so reel data has to be loaded after this call.
    /// </summary>
    public void LoadSymbols(Symbol[] symbols)
    {
        int numReels = _slotMachineModel._numReels;
        _shuffleBags = new List<URandom.ShuffleBagCollection<SymbolValue>>(numReels);
        _shuffleBagsSpinning = new List<URandom.ShuffleBagCollection<SymbolValue>>(numReels);
        _reelSymbols = new List<List<SymbolValue>>(numReels);
        // All reels share one row count taken from reel 0. Each cell starts as an empty None
        // entry.
        _finalBoard = new SymbolSpriteData[numReels, _slotMachineModel._reels[0]._numSymbolsVisible];
        _extraTopSymbols = new SymbolSpriteData[numReels, 1];
        _extraBottomSymbols = new SymbolSpriteData[numReels, 1];

        for (int i = 0; i < numReels; i++)
        {
            for (int j = 0; j < _slotMachineModel._reels[i]._numSymbolsVisible; j++)
            {
                _finalBoard[i, j] = new SymbolSpriteData(SymbolValue.None);
            }
        }

        // Every reel starts at stop 0, which also gives OnSlotMachineReelStop and
        // SaveReelPositions an entry to use.
        _lastFinalBoardPositions = new List<int>(numReels);
        for (int i = 0; i < numReels; i++)
        {
            _lastFinalBoardPositions.Add(0);
        }

        this._symbols = symbols;

        _spriteIds.Clear();
        _symbolDict.Clear();
        _boardSymbols.Clear();

        _reelOverrideSymbol = new SymbolValue[numReels];
        _overrideSymbols = new Queue<SymbolValue>();

        for (int i = 0; i < _symbols.Length; i++)
        {
            Symbol symbol = _symbols[i];
            SymbolSpriteData data = new SymbolSpriteData(symbol);


            // Tall sprites are split into two parallel arrays of collections and sprite ids, one
            // pair per tall segment.
            if (symbol._tallSymbolSprites != null && symbol._tallSymbolSprites.Length > 0)
            {
                data._tallSymbolCollections = new tk2dSpriteCollectionData[symbol._tallSymbolSprites.Length];
                data._tallSymbolSpriteIds = new int[symbol._tallSymbolSprites.Length];

                for (int j = 0; j < symbol._tallSymbolSprites.Length; j++)
                {
                    data._tallSymbolCollections[j] = symbol._tallSymbolSprites[j].Collection;
                    data._tallSymbolSpriteIds[j] = symbol._tallSymbolSprites[j].spriteId;
                }
            }

            if (symbol._useCustomAnimationForSprite)
            {
                data._symbolAnimationPrefab = symbol._symbolAnimation;
                data._symbolStaticPrefab = symbol._symbolStatic;
                data._useCustomAnimationForSprite = true;

                // Custom animation is still enabled when both prefabs are null; the case is only
                // logged.
                if (symbol._symbolAnimation == null && symbol._symbolStatic == null)
                {
                    FC.Debug.LogError("No symbol animation attached to symbol:  " + symbol._value);
                }
            }

            if (symbol._dynamicHeightStaticSymbols != null && symbol._dynamicHeightStaticSymbols.Length > 0)
            {
                data._dynamicHeightTallSymbols = new SymbolAnimation[symbol._dynamicHeightStaticSymbols.Length];
                for (int i2 = 0; i2 < symbol._dynamicHeightStaticSymbols.Length; i2++)
                {
                    data._dynamicHeightTallSymbols[i2] = symbol._dynamicHeightStaticSymbols[i2];
                }
            }

            data._stackableShortSymbol = symbol._stackableShortSymbol;

            if (symbol._expandingSymbolAnimation != null)
            {
                data._expandingSymbolAnimation = symbol._expandingSymbolAnimation;
            }

            data._zOffset = symbol._zOffset;
            data._offscreenCameraDepthOffset = symbol._offscreenCameraDepthOffset;
            data._overlaySymbol = SymbolValue.None;

            // The two dictionaries overwrite on a duplicate value, but _boardSymbols.Add throws
            // ArgumentException, so each symbol value may appear only once.
            _spriteIds[symbol._value] = data;
            _symbolDict[symbol._value] = symbol;
            _boardSymbols.Add(symbol._value, 0);
        }

        // The star symbol is always registered. Add throws if its value is already in the array.
        _spriteIds[_symbolCollectionManager._starSymbol._value] = new SymbolSpriteData(_symbolCollectionManager._starSymbol);
        _symbolDict[_symbolCollectionManager._starSymbol._value] = _symbolCollectionManager._starSymbol;
        _boardSymbols.Add(_symbolCollectionManager._starSymbol._value, 0);

        // The tournament symbol is registered only when the manager has one.
        if (_symbolCollectionManager._tourneySymbol != null)
        {
            _spriteIds[_symbolCollectionManager._tourneySymbol._value] = new SymbolSpriteData(_symbolCollectionManager._tourneySymbol);
            _symbolDict[_symbolCollectionManager._tourneySymbol._value] = _symbolCollectionManager._tourneySymbol;
            _boardSymbols.Add(_symbolCollectionManager._tourneySymbol._value, 0);
        }

        _reelSymbols.Clear();
        for (int i = 0; i < numReels; i++)
        {
            _reelSymbols.Add(new List<SymbolValue>());
            _reelOverrideSymbol[i] = SymbolValue.None;
        }

        _shuffleBags.Clear();
        _shuffleBagsSpinning.Clear();
    }
    
    /// <summary>
    /// Clears per-spin state before a new board is drawn. Bags are emptied, so they must be
    /// refilled for each spin, and the refill must go in reel order because
    /// LoadNewSymbolCollectionFromReelsData appends. The replay flag set by ForceOdds or ForceWin
    /// becomes _replaying for this spin only.
    /// </summary>
    public void NewSpin()
    {
        _shuffleBags.Clear();
        _shuffleBagsSpinning.Clear();

        for (int i = 0; i < _reelSymbols.Count; i++)
        {
            _reelSymbols[i].Clear();
            _reelOverrideSymbol[i] = SymbolValue.None;
        }

        foreach (SymbolValue key in _symbolDict.Keys)
        {
            _boardSymbols[key] = 0;
        }
        
        _replaying = false;
        if (_replayTrigger)
        {
            _replaying = true;
            _replayTrigger = false;
        }
    }

    /// <summary>
    /// Empties one reel's drawn-symbol list, so the next GetRandomSymbolIdForFinalBoard call for
    /// that reel writes row 0 again.
    /// </summary>
    public void NewSpin(int reelId)
    {
        _reelSymbols[reelId].Clear();
        for (int i = 0; i < _reelSymbols[reelId].Count; i++)
        {
            _reelOverrideSymbol[i] = SymbolValue.None;
            ReplaceExistingSymbolValueInFinalBoard(reelId, i, SymbolValue.None);
        }
    }
    
    /// <summary>
    /// Throws KeyNotFoundException for a value that was not loaded. GetNameForSymbolIdSafe returns
    /// the given default instead.
    /// </summary>
    public string GetNameForSymbolId(SymbolValue symbolId)
    {
        return _symbolDict[symbolId]._name;
    }

    public string GetNameForSymbolIdSafe(SymbolValue symbolId, string defaultValue)
    {
        if (_symbolDict.ContainsKey(symbolId))
        {
            return _symbolDict[symbolId]._name;
        }
        return defaultValue;
    }

    public Symbol GetSymbolForSymbolId(SymbolValue symbolId)
    {
        return _symbolDict[symbolId];
    }

    /// <summary>
    /// Builds a fresh SymbolSpriteData that takes the loaded symbol's render data and the
    /// argument's per-position data (tall position, tall height, strip position). The shared
    /// _spriteIds entry is therefore left untouched. Tall sprite arrays are shared by reference,
    /// while the dynamic-height array is copied into a new one. A value with no loaded entry
    /// throws, either KeyNotFoundException or, for None, a NullReferenceException on the null
    /// lookup.
    /// </summary>
    public SymbolSpriteData PutSpriteInfoIntoSymbolData(SymbolSpriteData data)
    {
        SymbolSpriteData fromDict = GetSpriteIdForSymbolId(data._symbolValue);
        SymbolSpriteData newData = new SymbolSpriteData(data._symbolValue);
        newData._spriteId = fromDict._spriteId;
        newData._collection = fromDict._collection;
        newData._sprite = fromDict._sprite;
        newData._tallSymbolSpriteIds = fromDict._tallSymbolSpriteIds;
        newData._tallSymbolCollections = fromDict._tallSymbolCollections;
        newData._tallSymbolPosition = data._tallSymbolPosition;
        newData._tallSymbolHeight = data._tallSymbolHeight;
        newData._stackableShortSymbol = fromDict._stackableShortSymbol;
        newData._reelStripPosition = data._reelStripPosition;
        newData._symbolAnimationPrefab = fromDict._symbolAnimationPrefab;
        newData._symbolStaticPrefab = fromDict._symbolStaticPrefab;
        newData._useCustomAnimationForSprite = fromDict._useCustomAnimationForSprite;
        newData._zOffset = fromDict._zOffset;
        newData._offscreenCameraDepthOffset = fromDict._offscreenCameraDepthOffset;
        if (fromDict._dynamicHeightTallSymbols != null && fromDict._dynamicHeightTallSymbols.Length > 0)
        {
            newData._dynamicHeightTallSymbols = new SymbolAnimation[fromDict._dynamicHeightTallSymbols.Length];
            for (int i = 0; i < fromDict._dynamicHeightTallSymbols.Length; i++)
            {
                newData._dynamicHeightTallSymbols[i] = fromDict._dynamicHeightTallSymbols[i];
            }
        }
        return newData;
    }

    /// <summary>
    /// None maps to null unless a None entry was loaded. Any other unknown value throws
    /// KeyNotFoundException.
    /// </summary>
    public SymbolSpriteData GetSpriteIdForSymbolId(SymbolValue symbolId)
    {
        if (symbolId == SymbolValue.None)
        {
            return _spriteIds.ContainsKey(SymbolValue.None) ? _spriteIds[symbolId] : null;
        }
        return _spriteIds[symbolId];
    }

    public void SetupSymbolCollectionForLanding(int reelId, SymbolValue symbolIdToLandOn, int symbolsToPass)
    {
    }

    public SymbolValue GetCurrentSymbolId(int reelId)
    {
        return SymbolValue.Hi_Bonus;
    }

    public SymbolValue GetNextSymbolId(int reelId)
    {
        return SymbolValue.Hi_Bonus;
    }

    /// <summary>
    /// A reel override wins on every call until NewSpin resets it. Otherwise the next symbol is
    /// drawn from that reel's final-board bag.
    /// </summary>
    public SymbolSpriteData GetNextSymbolSpriteId(int reelId)
    {
        if (_reelOverrideSymbol[reelId] != SymbolValue.None)
        {
            return GetSpriteIdForSymbolId(_reelOverrideSymbol[reelId]);
        }
        return GetSpriteIdForSymbolId(_shuffleBags[reelId].Next());
    }

    /// <summary>
    /// Draws from the bag that feeds the symbols shown while the reel spins, separate from the
    /// final-board bag.
    /// </summary>
    public SymbolSpriteData GetNextSpinningSymbolSpriteId(int reelId)
    {
        return GetSpriteIdForSymbolId(_shuffleBagsSpinning[reelId].Next());
    }
 
    public void AddSymbolOverride(int reelId, SymbolValue sv)
    {
        _reelOverrideSymbol[reelId] = sv;
    }

    /// <summary>
    /// Draws from the reel's bag until a value falls in the requested band, judged by SymbolValue
    /// order. Low is up to Low7, Mid is above Low7 up to Hi_Bonus, and Hi is above Hi_Bonus. It
    /// does not return until such a value is drawn, and other SymbolType values match no band.
    /// </summary>
    public SymbolValue GetRandomSymbolIdOfType(int reelId, SymbolType symbolTypeOverride)
    {
        SymbolValue symb = SymbolValue.None;
        bool found = false;
        while (!found)
        {
            symb = _shuffleBags[reelId].Next();
            switch (symbolTypeOverride)
            {
                case SymbolType.Low:
                    if (symb <= SymbolValue.Low7)
                    {
                        found = true;
                    }
                    break;
                case SymbolType.Mid:
                    if (symb > SymbolValue.Low7 && symb <= SymbolValue.Hi_Bonus)
                    {
                        found = true;
                    }
                    break;
                case SymbolType.Hi:
                    if (symb > SymbolValue.Hi_Bonus)
                    {
                        found = true;
                    }
                    break;
            }
        }
        return symb;
    }

    /// <summary>
    /// Swaps one cell and keeps _boardSymbols in step, taking one from the old value and adding one
    /// to the new value. A count that would drop below zero is clamped to 0 and logged. The row
    /// must already exist in the reel's _reelSymbols list.
    /// </summary>
    public void ReplaceExistingSymbolValueInFinalBoard(int reelId, int row, SymbolValue sv)
    {
        SymbolValue before = _finalBoard[reelId, row]._symbolValue;
        _finalBoard[reelId, row]._symbolValue = sv;
        _reelSymbols[reelId][row] = sv;

        if (before != SymbolValue.None)
        {
            _boardSymbols[before]--;
            if (_boardSymbols[before] < 0)
            {
                _boardSymbols[before] = 0;
                FC.Debug.LogError("SymbolCollectionManager error!  Board symbol has been reduced below zero: " + before);
            }
        }
        if (sv != SymbolValue.None)
        {
            _boardSymbols[sv]++;
        }
    }

    /// <summary>
    /// Writes the value at the next free row of the reel and records it. For example, with two
    /// symbols already drawn on the reel, it writes row 2. A row past the board's height throws
    /// IndexOutOfRangeException.
    /// </summary>
    public SymbolValue GetRandomSymbolIdForFinalBoard(int reelId, SymbolValue symbolValueOverride)
    {
        _finalBoard[reelId, _reelSymbols[reelId].Count]._symbolValue = symbolValueOverride;
        _reelSymbols[reelId].Add(symbolValueOverride);
        _boardSymbols[symbolValueOverride]++;
        return symbolValueOverride;
    }

    /// <summary>
    /// Draws for the shuffle bag path with limits on Hi_Bonus and Hi_Scatter. Each is redrawn if
    /// the board already holds three of it or this reel already has one. For example, with two
    /// bonuses elsewhere and none on this reel, a drawn bonus is kept as the third. notFinal
    /// returns the draw without writing it to the board.
    /// </summary>
    public SymbolValue GetRandomSymbolIdForFinalBoard(int reelId, bool notFinal = false)
    {
        bool notOk = true;
        SymbolValue result = SymbolValue.None;
        while (notOk)
        {
            result = _shuffleBags[reelId].Next();
            if (result == SymbolValue.Hi_Bonus || result == SymbolValue.Hi_Scatter)
            {
                if (_boardSymbols[result] >= 3)
                {
                    continue;
                }
                bool alreadyOnReel = false;
                foreach (SymbolValue sv in _reelSymbols[reelId])
                {
                    if (sv == result)
                    {
                        alreadyOnReel = true;
                        break;
                    }
                }
                if (alreadyOnReel)
                {
                    continue;
                }
            }
            break;
        }
        if (notFinal)
        {
            return result;
        }
        return GetRandomSymbolIdForFinalBoard(reelId, result);
    }

    /// <summary>
    /// Builds one reel's bag from a table that maps each symbol to per-reel counts, using the count
    /// at reelId as that symbol's weight. Symbols that are not loaded and counts of 0 or less are
    /// left out. The bag is appended, so a bag's list index matches its reel only when reels are
    /// loaded in order after a clear.
    /// </summary>
    public void LoadNewSymbolCollectionFromReelsData(UnityRandom rnd, Dictionary<SymbolValue, int[]> data, int reelId, bool finalSymbols = true)
    {
        ShuffleBagCollection<SymbolValue> output = new ShuffleBagCollection<SymbolValue>(rnd._rand);

        foreach (KeyValuePair<SymbolValue, int[]> pair in data)
        {
            SymbolValue type = pair.Key;
            if (_symbolDict.ContainsKey(type))
            {
                int cnt = pair.Value[reelId];
                if (cnt > 0)
                {
                    output.Add(type, cnt);
                }
            }
        }

        if (finalSymbols)
        {
            _shuffleBags.Add(output);
        }
        else
        {
            _shuffleBagsSpinning.Add(output);
        }
    }

    /// <summary>
    /// Finds a start stop on the ordered strip so that symbolOnStart can appear in view. It returns
    /// 0 at once for None, and 0 with an error when the symbol is not found. For each index i it
    /// tests the symbol at (i - visible - 1) wrapped into the strip. With 20 stops and 3 visible
    /// rows, i = 0 tests index 16.
    /// </summary>
    private int GetStartReelPosition(UnityRandom rand, int reelId, SymbolValue symbolOnStart, int symbolOnStartPosition)
    {
        List<SymbolValue> symbolList = _ordered._symbols[reelId];
        int count = symbolList.Count;
        int offset = 0;
        if (symbolOnStart == SymbolValue.None)
        {
            return offset;
        }
        bool found = false;
        int visibleSymbolCnt = _slotMachineModel._reels[reelId]._numSymbolsVisible;
        int wantedStop = 0;
        for (int i = offset, max = offset + count; i < max; i++)
        {
            wantedStop = i - visibleSymbolCnt - 1;
            wantedStop %= count;
            if (wantedStop < 0)
            {
                wantedStop += count;
            }

            bool good = true;
            bool symbolOnStartRight = symbolList[wantedStop] == symbolOnStart;
            bool shouldTestTall = true;
            // A match that is part of a tall symbol is accepted only on its last segment, and then
            // no random offset is applied.
            if (symbolOnStartRight)
            {
                int tallPosStop = _ordered._tallPositions[reelId][wantedStop];
                if (tallPosStop != -1)
                {
                    shouldTestTall = false;
                    good = tallPosStop == (_slotMachineModel._themeConfig._tallSymbolHeight - 1);
                }
            }

            if (symbolOnStartRight && good)
            {
                found = true;
                wantedStop = i;
                if (shouldTestTall)
                {
                    // An explicit symbolOnStartPosition replaces the random offset. The offset is
                    // then subtracted from i and wrapped. For example, i = 5 with offset 1 gives a
                    // stop of 4.
                    int testOffset = (int)rand.Range(0, visibleSymbolCnt - 1);
                    if (symbolOnStartPosition != -1)
                    {
                        testOffset = symbolOnStartPosition;
                    }
                    // check if first symbol was a tall symbol, if so, force the prev symbol to move instead of going past slot machine view, which will cause artifacting...
                    int stopPos = _ordered._tallPositions[reelId][wantedStop];
                    if (stopPos == -1 && reelId == _slotMachineModel._reels.Length - 1 &&
                        testOffset == visibleSymbolCnt - 1)
                    {
                        testOffset--;
                    }
                    wantedStop -= testOffset;
                    wantedStop %= count;
                    if (wantedStop < 0)
                    {
                        wantedStop += count;
                    }
                }
                break;
            }
        }
        if (found)
        {
            return wantedStop;
        }
        else
        {
            FC.Debug.LogErrorFormat("GetStartReelPosition: can't find symbol {0} in reel id {1}", symbolOnStart, reelId);
            return 0;
        }
    }

    /// <summary>
    /// Loads one reel's designer strip and its optional free-spin strip. The normal strip starts at
    /// 0, or where GetStartReelPosition places symbolOnStart. The free-spin strip starts at a
    /// random stop. Passing no free-spin data for any reel sets _orderedFreeSpins to null, which
    /// drops free-spin strips already loaded for other reels.
    /// </summary>
    public void LoadSymbolCollectionFromSlotDesignerReelData(UnityRandom rnd, List<SymbolValue> data, List<int> dataWeights, List<SymbolValue> dataFS, List<int> dataFSWeights, int reelId, int tallSymbolHeight, SymbolValue symbolOnStart = SymbolValue.None, int symbolOnStartPosition = -1)
    {
        if (data == null || dataFS == null)
        {
            FC.Debug.LogError("Bad data input.");
        }
        if (rnd == null)
        {
            FC.Debug.LogError("Random not initialized.");
        }

        if (_ordered == null)
        {
            _ordered = new OrderedReels(_slotMachineModel);
        }

        _ordered.SetSymbols(reelId, data, tallSymbolHeight, dataWeights);
        int pos = 0;
        if (symbolOnStart != SymbolValue.None)
        {
            pos = GetStartReelPosition(rnd, reelId, symbolOnStart, symbolOnStartPosition);
        }
        _ordered.SetPosition(reelId, pos);

        if (dataFS != null && dataFS.Count > 0)
        {
            if (_orderedFreeSpins == null)
            {
                _orderedFreeSpins = new OrderedReels(_slotMachineModel);
            }
            _orderedFreeSpins.SetSymbols(reelId, dataFS, tallSymbolHeight, dataFSWeights);
            int posFS = (int)rnd.Range(0, dataFS.Count - 1);
            _orderedFreeSpins.SetPosition(reelId, posFS);
        }
        else
        {
            _orderedFreeSpins = null;
        }
    }
    /// <summary>
    /// Records each reel's current strip position as its final-board stop, copying only as many
    /// entries as both lists hold. The free-spin strips are picked without the free-spin count
    /// check that GetReelsConfig applies.
    /// </summary>
    public void SaveReelPositions()
    {
        List<int> saved = _slotMachineModel._isFreeSpinning && _orderedFreeSpins != null ? _orderedFreeSpins._spinningPositions : _ordered._spinningPositions;
        int i = 0;
        for (int count = saved.Count, count2 = _lastFinalBoardPositions.Count; i < count && i < count2; i++)
        {
            _lastFinalBoardPositions[i] = saved[i];
        }
    }

    /// <summary>
    /// Moves the reel's active strip by diff positions.
    /// </summary>
    public void AdvanceConfigSymbolDifference(int reelId, int diff)
    {
        OrderedReels cc = GetReelsConfig();
        cc.AdvanceNumeric(reelId, diff);
    }

    /// <summary>
    /// Steps the reel's active strip once and returns that symbol's render data after
    /// special-symbol resolution. The tall and strip fields are written onto the shared _spriteIds
    /// entry, so a caller that holds the returned object sees them change on the next call for the
    /// same symbol.
    /// </summary>
    public SymbolSpriteData GetNextSymbolSpriteIdSlotDesigner(int reelId, bool backwards = false)
    {
        OrderedReels cc = GetReelsConfig();
        OrderedReels.SymbolData sd = cc.Advance(reelId, _slotMachineModel, backwards);
        sd._value = CheckForSpecialSymbol(sd._value);
        SymbolSpriteData ssd = GetSpriteIdForSymbolId(sd._value);
        if (ssd != null)
        {
            ssd._tallSymbolPosition = sd._tallPosition;
            ssd._tallSymbolHeight = sd._tallHeight;
            ssd._reelStripPosition = sd._reelStripPosition;
        }
        else
        {
            FC.Debug.LogError("Something bad");
        }
        return ssd;
    }

    /// <summary>
    /// Reads the next strip symbol and then steps back the other way, so the strip ends where it
    /// began. Special symbols are not resolved here, unlike in GetNextSymbolSpriteIdSlotDesigner.
    /// The shared _spriteIds entry is still updated.
    /// </summary>
    public SymbolSpriteData PeekNextSymbolSpriteIdSlotDesigner(int reelId, bool backwards = false)
    {
        OrderedReels cc = GetReelsConfig();
        OrderedReels.SymbolData sd = cc.Advance(reelId, _slotMachineModel, backwards);
        SymbolSpriteData ssd = GetSpriteIdForSymbolId(sd._value);
        if (ssd != null)
        {
            ssd._tallSymbolPosition = sd._tallPosition;
            ssd._tallSymbolHeight = sd._tallHeight;
            ssd._reelStripPosition = sd._reelStripPosition;
        }
        else
        {
            FC.Debug.LogError("Something bad");
        }
        cc.Advance(reelId, _slotMachineModel, !backwards);
        return ssd;
    }
    
    /// <summary>
    /// Fills one reel of the final board from the active ordered strip. A random stop is always
    /// drawn. While replaying or in edit reel mode, a stored stop other than -1 replaces it;
    /// otherwise the drawn stop is recorded for later replay.
    /// </summary>
    public List<SymbolSpriteData> GenerateFinalBoardSymbols(int reelId, int symbolsToPass = -1)
    {
        OrderedReels rc = GetReelsConfig();
        int rp = GetRandomPosition(rc, reelId);
        if (_replaying || _slotMachine._editReelMode)
        {
            if (_lastFinalBoardPositions[reelId] != -1)
            {
                rp = _lastFinalBoardPositions[reelId];
            }
        }
        else
        {
            _lastFinalBoardPositions[reelId] = rp;
        }

        if (_slotMachineModel._themeConfig._variableHeightTallSymbols)
        {
            rc.UpdateTallPositions(reelId, 3, (rp + 1) % rc.SymbolsCount(reelId), 3);
        }

        SymbolSpriteData extraBot = new SymbolSpriteData(SymbolValue.None);
        // Reads one symbol more than the visible rows, plus the symbol below into extraBot.
        List<SymbolSpriteData> answer = rc.GetSymbolsAtPosition(rp, reelId, _slotMachineModel._reels[reelId]._numSymbolsVisible + 1, ref extraBot);

        for (int i = 0; i < answer.Count; i++)
        {
            answer[i]._symbolValue = CheckForSpecialSymbol(answer[i]._symbolValue);
            // Each entry is replaced by a fresh copy with render data, so the board never shares
            // _spriteIds instances.
            answer[i] = PutSpriteInfoIntoSymbolData(answer[i]);
        }

        extraBot._symbolValue = CheckForSpecialSymbol(extraBot._symbolValue);
        extraBot = PutSpriteInfoIntoSymbolData(extraBot);

        int reelsVisible = _slotMachineModel._reels[reelId]._numSymbolsVisible;

        // The strip is read bottom-up, so entries land reversed. With 3 visible rows, answer[0],
        // answer[1] and answer[2] go to rows 2, 1 and 0, and answer[3] becomes the top extra
        // symbol.
        for (int i = 0, max = reelsVisible; i < max; i++)
        {
            _finalBoard[reelId, reelsVisible - i - 1] = answer[i];
            _reelSymbols[reelId].Add(answer[i]._symbolValue);
            _boardSymbols[answer[i]._symbolValue]++;
        }

        int itr = 0;
        for (int i = 0; i < 1; i++)
        {
            _extraTopSymbols[reelId, i] = answer[answer.Count - 1 + itr];
            itr++;
        }
        _extraBottomSymbols[reelId, 0] = extraBot;

        return answer;
    }

    /// <summary>
    /// Lets the slot machine model replace Hi_Special1 and Hi_Special2. If the result is still
    /// special or None, Low7 is used, so no unresolved special reaches the board.
    /// </summary>
    private SymbolValue CheckForSpecialSymbol(SymbolValue value)
    {
        if (value == SymbolValue.Hi_Special1 || value == SymbolValue.Hi_Special2)
        {
            _slotMachineModel.HandleSpecialSymbol(ref value);
            if (value == SymbolValue.Hi_Special1 || value == SymbolValue.Hi_Special2 || value == SymbolValue.None)
            {
                return SymbolValue.Low7;
            }
        }
        return value;
    }

    /// <summary>
    /// Free-spin strips are used only while free spinning with a nonzero free-spin count and when
    /// they were loaded.
    /// </summary>
    public OrderedReels GetReelsConfig()
    {
        if (_slotMachineModel._isFreeSpinning && _slotMachineModel._freeSpinCnt != 0 && _orderedFreeSpins != null)
        {
            return _orderedFreeSpins;
        }
        return _ordered;
    }

    private int GetRandomPosition(OrderedReels config, int reelId)
    {
        if (config._useWeights)
        {
            // With weights on, the stop comes from the reel's weighted shuffle bag.
            return config._weightsShuffleBags[reelId].Next();
        }
        // Without weights every stop of the strip is drawn, evenly, through the brain's
        // secure random source.
        return (int)_brain._secureRnd.Range(0, config.SymbolsCount(reelId) - 1);
    }

    /// <summary>
    /// Moves the reel's active strip to the stored final stop plus spinTime, wrapped into the
    /// strip. With 30 stops, a stored stop of 25 and spinTime 12, 37 wraps to 7, and a spinTime of
    /// -40 gives -15, which wraps to 15. An empty strip is logged and left where it is.
    /// </summary>
    public void SetOrderedReelPos(int reelId, int spinTime)
    {
        OrderedReels rc = GetReelsConfig();
        int totalCnt = rc.SymbolsCount(reelId);
        int setTo = _lastFinalBoardPositions[reelId] + spinTime;
        if (totalCnt > 0)
        {
            while (setTo >= totalCnt)
            {
                setTo -= totalCnt;
            }
            while (setTo < 0)
            {
                setTo += totalCnt;
            }
            rc.SetPosition(reelId, setTo);
        }
        else
        {
            FC.Debug.LogError("Not setting ordered reel pos because symbols count is messed up! reelid: " + reelId + " count: " + totalCnt);
        }
    }

    /// <summary>
    /// True only when every row of that reel holds the symbol. A reel index outside the board
    /// returns false. The row count is the board's second dimension for every reel.
    /// </summary>
    public bool FinalBoardReelIsCoveredWithSymbol(int reelId, SymbolValue symbol)
    {
        for (int i = 0; i < _finalBoard.GetLength(0); i++)
        {
            if (i != reelId)
            {
                continue;
            }

            for (int j = 0; j < _finalBoard.GetLength(1); j++)
            {
                SymbolValue before = _finalBoard[i, j]._symbolValue;
                if (before != symbol)
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when any row of that reel holds the symbol, and false for a reel index outside the
    /// board.
    /// </summary>
    public bool FinalBoardReelContainsSymbol(int reelId, SymbolValue symbol)
    {
        for (int i = 0; i < _finalBoard.GetLength(0); i++)
        {
            if (i != reelId)
            {
                continue;
            }

            for (int j = 0; j < _finalBoard.GetLength(1); j++)
            {
                SymbolValue before = _finalBoard[i, j]._symbolValue;
                if (before == symbol)
                {
                    return true;
                }
            }
            return false;
        }
        return false;
    }
}

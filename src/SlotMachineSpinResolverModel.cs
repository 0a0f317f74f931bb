/*
 * Turns a settled reel board into a ranked list of wins and loads the tuning text that drives that
 * scoring. LoadDataNew must run first: it registers the fixed scatter symbols, then parses groups,
 * paylines, payouts, extra scatter symbols and reel strips into the public fields.
 * ProcessSpinResult scores a board along every configured payline. ProcessSpinResultWaysToPay
 * instead scores runs of the Low and Mid symbols across adjacent reels. Both hand their raw
 * candidates to the slot machine model, then sort the wins so the highest payout comes first and a
 * single Hi_Scatter win is moved to the front.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using FC;

public class SlotMachineSpinResolverModel {

    public const int NUM_UNIQUE_SYMBOLS = 20;

    // Spin Resolver Model Fields
    public int _numReels; // number of reels at slot display screen
    public int _numVisibleSymbolsPerReel; // total visible symbols
    public int _highestSymbol = 9;
    public float _numPayLines;

    /// <summary>
    /// One entry per payline, holding one zero-based row index per reel; index i of the array is
    /// the row read on reel i. It is left empty when the ways-to-pay mode is configured.
    /// </summary>
    public List<int[]> _payLines = new List<int[]>();
    /// <summary>
    /// Filled by ParseNewTuningConfig with a single dictionary that maps each symbol to its summed
    /// weight on every reel (array index = reel). Symbols whose total weight is zero are absent.
    /// </summary>
    public List<Dictionary<SymbolValue, int[]>> _reels = new List<Dictionary<SymbolValue, int[]>>();
    public List<Dictionary<SymbolValue, int[]>> _spinningReels = new List<Dictionary<SymbolValue, int[]>>();
    public PayoutTable _payoutTable = new PayoutTable();

    /// <summary>
    /// Parallel to _reelsOrderWeights: the strip order of symbols for each reel as written in the
    /// tuning text, with the matching weight at the same index. LoadDataNew rotates the weight
    /// lists through ShiftWeights after parsing.
    /// </summary>
    public List<List<SymbolValue>> _reelsOrder = new List<List<SymbolValue>>();
    public List<List<int>> _reelsOrderWeights = new List<List<int>>();

    /// <summary>
    /// Same layout as the normal reel strips but read from free_reel entries. When the text has
    /// none, it holds one empty list per normal reel.
    /// </summary>
    public List<List<SymbolValue>> _reelsOrderFreeSpins = new List<List<SymbolValue>>();
    public List<List<int>> _reelsOrderFreeSpinsWeights = new List<List<int>>();

    /// <summary>
    /// Named groups read from symbol_group entries; payout lines whose symbol name equals a group
    /// name become group payouts.
    /// </summary>
    public List<SymbolsGroup> _symbolsGroups = new List<SymbolsGroup>();
    
    /// <summary>
    /// Backing field for _scatterMatchData. It exists as a plain field so LoadDataNew can pass it
    /// by ref to the parser, which a property cannot be.
    /// </summary>
    ScatterMatchData __scatterMatchData;
    protected HashSet<SymbolValue> _themeSpecificScatterMatchSymbols = new HashSet<SymbolValue>();
    
    public ScatterMatchData _scatterMatchData {
        private set {
            __scatterMatchData = value;
        }
        get {
            return __scatterMatchData;
        }
    }

    /// <summary>
    /// The fewest consecutive reels, counted from reel 0, that a ways-to-pay symbol run must span
    /// before it is scored.
    /// </summary>
    private const int MIN_WTP_MATCH_COUNT = 2;

    /// <summary>
    /// Threshold data for one scatter-style symbol. _numRequired applies in normal play and
    /// _numRequiredFS while the model reports free spinning; both start at 3 until SetNumRequired
    /// changes them.
    /// </summary>
    public class ScatterMatchInfo {
        public SymbolValue _symbol;
        public bool _isThemeSpecific = false;
        public int _numRequired { get; private set; }
        public int _numRequiredFS { get; private set; }

        public ScatterMatchInfo() {
            _numRequired = 3;
            _numRequiredFS = 3;
        }

        public void SetNumRequired(int num, int numFS) {
            _numRequired = num;
            _numRequiredFS = numFS;
        }
    }

    /// <summary>
    /// Registry of scatter-style symbols searched linearly by symbol value; GetScatterResults only
    /// counts symbols that appear here.
    /// </summary>
    public class ScatterMatchData {
        List<ScatterMatchInfo> _symbols = new List<ScatterMatchInfo>();

        public ScatterMatchData() {
        }

        public bool Contains(SymbolValue sv) {
            return GetInfo(sv) != null;
        }

        public ScatterMatchInfo GetInfo(SymbolValue sv) {
            return _symbols.Find((ScatterMatchInfo info) => {
                return info._symbol == sv;
            });
        }

        /// <summary>
        /// A symbol can be registered once: a second Add for the same symbol logs an error and
        /// keeps the first entry with its thresholds.
        /// </summary>
        public void Add(ScatterMatchInfo info) {
            if (GetInfo(info._symbol) != null) {
                FC.Debug.LogError("Scatter match already added: " + info._symbol);
                return;
            }
            _symbols.Add(info);
        }
    }

    /// <summary>
    /// A named set of symbols that may mix on one payline and still count as one match; see
    /// HandleGroups.
    /// </summary>
    public class SymbolsGroup {
        public string _name;
        public List<SymbolValue> _symbols = new List<SymbolValue>();

        public SymbolsGroup() {
        }

        public bool Contains(SymbolValue sym) {
            return _symbols.Contains(sym);
        }
    }

    /// <summary>
    /// Candidate results before the best one per payline is chosen: the board-wide scatter wins
    /// and, per payline id, every candidate found on that line.
    /// </summary>
    public class RawSpinResults {
        public List<PaylineResult> _scatter = new List<PaylineResult>(); // Set of Scatters
        public Dictionary<int, List<PaylineResult>> _paylines = new Dictionary<int, List<PaylineResult>>(); 
    }

    protected TournamentDataManager _tdm;
    protected Brain _brain;
    protected SlotMachineModel _slotMachineModel;
    protected SlotMachine _slotMachine;

    /// <summary>
    /// Symbols that can form a left-to-right match or a ways-to-pay run. Hi_Wild is not in the set,
    /// which HandleWilds and HandleGroups rely on when they look for the symbol a wild should stand
    /// in for.
    /// </summary>
    protected HashSet<SymbolValue> _symbolsForMatchInARow = new HashSet<SymbolValue>(){
        SymbolValue.Low1,
        SymbolValue.Low2,
        SymbolValue.Low3,
        SymbolValue.Low4,
        SymbolValue.Low5,
        SymbolValue.Low6,
        SymbolValue.Low7,
        SymbolValue.Mid1,
        SymbolValue.Mid2,
        SymbolValue.Mid3,
        SymbolValue.Mid4,
        SymbolValue.Mid5,
        SymbolValue.Mid6,
        SymbolValue.Mid7,
    };

    /// <summary>
    /// True while one of the two Process methods is running; each sets it at entry and clears it
    /// right before returning.
    /// </summary>
    public bool _isProcessingResults = false;

    /// <summary>
    /// Copies references from the brain, so the brain's tournament data, slot machine model and
    /// slot machine must already be assigned when this is constructed.
    /// </summary>
    public SlotMachineSpinResolverModel(Brain brain) {
        _tdm = brain._tdm;
        _brain = brain;
        _slotMachineModel = brain._slotMachineModel;
        _slotMachine = brain._slotMachine;
    }

    /// <summary>
    /// Scores a payline game. For each payline the code reads one cell per reel, gathers every
    /// candidate (wild-only runs, wilds standing in for the best-paying symbol, the plain or
    /// wild-substituted line, group matches and anywhere-on-line payouts), and later keeps only the
    /// highest-paying one. Scatter wins are computed once for the whole board and are added on top
    /// of the line wins.
    /// </summary>
    public List<PaylineResult> ProcessSpinResult(SymbolSpriteData[,] board) {

        _isProcessingResults = true;

        var winnings = new List<PaylineResult>();

        RawSpinResults rawResults = new RawSpinResults();

        var scatters = GetScatterResults(board, _scatterMatchData, _slotMachineModel);
        rawResults._scatter = scatters;

        Dictionary<int, List<PaylineResult>> allPaylinesResults = new Dictionary<int, List<PaylineResult>>();
        for (int paylineIndex = 0; paylineIndex < _payLines.Count; paylineIndex++) {
            if (!allPaylinesResults.ContainsKey(paylineIndex)) {
                allPaylinesResults[paylineIndex] = new List<PaylineResult>();
            }
            int[] positions = _payLines[paylineIndex];
            SymbolValue[] symbols = new SymbolValue[positions.Length];
            int numWilds = 0;

            for (int i = 0; i < positions.Length; i++) {
                // The board is indexed [reel, row]; a payline with more entries than the board has
                // reels would read past the first dimension.
                symbols[i] = board[i, positions[i]]._symbolValue;
                if (symbols[i] == SymbolValue.Hi_Wild) {
                    numWilds++;
                }
            }

            // Candidates are appended in a fixed order (wild-only, higher-payout substitutions,
            // default line, groups, scatter on line). On equal payouts the selection below keeps
            // the earliest, so this order decides ties.
            var wildsPayouts = GetWildsOnlyPayouts(symbols, positions);
            allPaylinesResults[paylineIndex].AddRange(wildsPayouts);

            // Let's evaluate all the possible cases - wilds can replace anything.
            var higherPayoutPayoutSubstitutions = SubstituteWildsWithHigherPayout(symbols, positions);
            allPaylinesResults[paylineIndex].AddRange(higherPayoutPayoutSubstitutions);

            // let's check if there is some wilds on payline or not
            var defaultPayoutResult = numWilds > 0 ? HandleWilds(symbols, positions, numWilds) : GetPayoutForPayline(symbols, positions);

            allPaylinesResults[paylineIndex].Add(defaultPayoutResult);

            // Let's evaluate all the possible cases - special symbols can replace anything
            var groupPayouts = HandleGroups(symbols, positions);
            allPaylinesResults[paylineIndex].AddRange(groupPayouts);

            // Check for scatter on payline
            var scatterOnPayline = HandleScatterOnPaylines(symbols, positions);
            allPaylinesResults[paylineIndex].AddRange(scatterOnPayline);
        }

        rawResults._paylines = allPaylinesResults;
        // The model sees all raw candidates before selection; the scatter list is read back from
        // rawResults after this call.
        _slotMachineModel.InvokeDetermineBestResultOnPayline(rawResults);

        // Remove all but the best payline
        winnings.AddRange(rawResults._scatter);
        // Picks one result per payline: results with match type None are ignored, and a later
        // candidate replaces the current one only with a strictly larger payout. Example: payouts
        // 5, 5, 8 on one line give the 8; payouts 5, 5 give the first 5.
        foreach (KeyValuePair<int, List<PaylineResult>> paylinesResultPair in allPaylinesResults) {
            var payline = paylinesResultPair.Key;
            var paylineResultList = paylinesResultPair.Value;

            PaylineResult bestPayoutResultOnPayline = null;
            for (int j = 0; j < paylineResultList.Count; j++) {
                PaylineResult result = paylineResultList[j];
                if (result._match == PaylineResultMatchType.None) {
                    continue;
                }

                if (bestPayoutResultOnPayline == null) {
                    bestPayoutResultOnPayline = result;
                } 
                else if (result._payOut > bestPayoutResultOnPayline._payOut) {
                    bestPayoutResultOnPayline = result;
                }
            }

            if (bestPayoutResultOnPayline != null) {
                winnings.Add(bestPayoutResultOnPayline);
                // The winning result is tagged with the payline's index in _payLines so callers
                // know which line it came from.
                bestPayoutResultOnPayline._paylineId = payline;
                if (bestPayoutResultOnPayline._symbolPositions == null) {
                    FC.Debug.LogError("symbols positions are missed somewhere");
                }
            }
        }

        // Scatter results were added before the line wins, but sorting by payout reorders them
        // all.
        SortWinnings(ref winnings);

        _isProcessingResults = false;

        return winnings;
    }


    /// <summary>
    /// Scores a ways-to-pay game. For each Low or Mid symbol it walks reels from reel 0, stopping
    /// at the first reel with neither that symbol nor a wild. Each reel reached multiplies the
    /// number of ways by its count of the symbol plus wilds, and the run length is the number of
    /// reels reached. Scatters are scored board-wide as in ProcessSpinResult.
    /// </summary>
    public List<PaylineResult> ProcessSpinResultWaysToPay(SymbolSpriteData[,] board) {

        _isProcessingResults = true;

        var winnings = new List<PaylineResult>();

        RawSpinResults rawResults = new RawSpinResults();

        // FIRST GET SCATTERS
        var scatters = GetScatterResults(board, _scatterMatchData, _slotMachineModel);
        rawResults._scatter = scatters;
        winnings.AddRange(scatters);

        // NOW LET'S HANDLE THE NORMAL SYMBOLS

        Dictionary<int, List<PaylineResult>> allPaylinesResults = new Dictionary<int, List<PaylineResult>>();
        
        // Wild counts per reel are computed once and reused for every symbol, since a wild can
        // extend any symbol's run.
        var numWildsPerReel = GetSymbolCountPerReel(SymbolValue.Hi_Wild, board);

        int plId = 0;
        // ONE ITERATION PER SYMBOL
        foreach (var symbol in _symbolsForMatchInARow) {
            // found records whether the symbol itself, not only wilds, appeared on a reel of the
            // run; a run built only of wilds is not scored here.
            bool found = false;
            var symbolCount = 0;
            var symbolsCountPerReel = new List<int>();
            var nonZeroCount = 0;
            List<List<SymbolPosition>> positions = new List<List<SymbolPosition>>();
            // initializate for all reels
            for (int i = 0; i < board.GetLength(0); i++) {
                positions.Add(new List<SymbolPosition>());
                symbolsCountPerReel.Add(0);
            }

            // ITERATION PER REEL
            for (int i = 0; i < board.GetLength(0); i++) {
                var posPerReel = GetSymbolPositionsOnReel(symbol, board, i);
                // A reel with neither the symbol nor a wild ends the run; later reels are ignored
                // even if they hold the symbol.
                if (posPerReel.Count == 0 && numWildsPerReel[i] == 0) {
                    break; // IF NO OR WILD FOR REEL, THEN THE RESULT WILL BE ZERO FOR THIS SYMBOL SO...BREAK
                }

                // nonZeroCount ends up as the number of consecutive reels from reel 0 that take
                // part in the run.
                nonZeroCount += 1;
                // GET WILD POSITIONS FOR REEL i
                positions[i].AddRange(GetSymbolPositionsOnReel(SymbolValue.Hi_Wild, board, i));
                positions[i].AddRange(posPerReel);

                // Each reel's way count is its wilds plus its copies of the symbol; for example 1
                // wild and 2 symbols give 3.
                symbolsCountPerReel[i] = numWildsPerReel[i] + posPerReel.Count;
                // symbolCount only adds wild counts, so it totals the wilds inside the run and
                // becomes the result's _wildsCount.
                symbolCount += numWildsPerReel[i];
                if (posPerReel.Count > 0) {
                    found = true;
                }
                // FOR EACH REEL I NEED ONE POSITION AVAILABLE
            }

            // no any symbol were found on any reel - so all will be zero anyway
            if (!found || nonZeroCount < MIN_WTP_MATCH_COUNT) {
                // Example: a symbol present on reels 0 and 1 but with no symbol or wild on reel 2
                // gives nonZeroCount 2, which meets MIN_WTP_MATCH_COUNT and is scored; a run that
                // stops after reel 0 is skipped.
                continue;
            }

            // Number of ways is the product of the per-reel counts over the run. Example: counts
            // 2, 1 and 3 on reels 0 to 2 give 2 × 1 × 3 = 6 ways.
            int totalPayLength = 1;
            for (int i = 0; i < nonZeroCount; i++) {
                var count = symbolsCountPerReel[i];
                if (count == 0)
                {
                    FC.Debug.LogError("why zero is here!!!");
                    continue;
                }
                totalPayLength *= count;
            }
            // The run length becomes the match count and the number of ways is passed as the last
            // constructor argument; the payout itself is computed inside PaylineResult.
            var result = new PaylineResult(_slotMachineModel, PaylineResultMatchType.InARow, symbol, nonZeroCount, false, string.Empty, 0, totalPayLength);
            result.SetPositionsFromList(positions);
            result._wildsCount = symbolCount;
            result._positionsByReel = positions;
            // Results that pay nothing for their length are dropped before they reach winnings or
            // the raw results.
            if (result._payOut <= 0)
            {
                continue;
            }

            winnings.Add(result);
            // Each scored symbol gets its own sequential pseudo payline id so the model's hook
            // receives results in the same shape as in payline mode.
            allPaylinesResults[plId] = new List<PaylineResult>(){result};
            plId += 1;
        }

        rawResults._paylines = allPaylinesResults;
        // Unlike payline mode, the winnings list was built before this hook runs, so the hook sees
        // the results but the list of wins is not rebuilt from rawResults afterwards.
        _slotMachineModel.InvokeDetermineBestResultOnPayline(rawResults);
        SortWinnings(ref winnings);

        _isProcessingResults = false;
        return winnings;
    }

    /// <summary>
    /// Scans the whole board and returns every cell holding the symbol, reel by reel and top row
    /// first within each reel.
    /// </summary>
    public static List<SymbolPosition> GetSymbolPositions(SymbolValue sym, SymbolSpriteData[,] board) {
        var positions = new List<SymbolPosition>();
        for (int x = 0; x < board.GetLength(0); x++) {
            for (int y = 0; y < board.GetLength(1); y++) {
                var t = board[x, y]._symbolValue;
                if (t == sym) {
                    positions.Add(new SymbolPosition(x, y));
                }
            }
        }
        return positions;
    }

    /// <summary>
    /// Returns the cells of one reel holding the symbol, in row order; cells on other reels are
    /// passed over.
    /// </summary>
    public static List<SymbolPosition> GetSymbolPositionsOnReel(SymbolValue sym, SymbolSpriteData[,] board, int reelId) {
        var positions = new List<SymbolPosition>();
        for (int x = 0; x < board.GetLength(0); x++) {
            for (int y = 0; y < board.GetLength(1); y++) {
                var t = board[x, y]._symbolValue;
                if (x != reelId) {
                    continue;
                }
                if (t == sym) {
                    positions.Add(new SymbolPosition(x, y));
                }
            }
        }
        return positions;
    }

    /// <summary>
    /// For "Ways To Pay" one special symbol can be on the reel multiple times
    /// </summary>
    /// <returns>Count of symbol per every reel on the board [may be zero for some reel]</returns>
    public static List<int> GetSymbolCountPerReel(SymbolValue sym, SymbolSpriteData[,] board) {
        // The returned list always has one entry per reel, so it can be indexed by reel even where
        // the count is zero.
        var numSymbols = new List<int>();
        for (int x = 0; x < board.GetLength(0); x++) {
            numSymbols.Add(0);
            for (int y = 0; y < board.GetLength(1); y++) {
                var t = board[x, y]._symbolValue;
                if (t == sym) {
                    numSymbols[x]++;
                }
            }
        }
        return numSymbols;
    }

    /// <summary>
    /// Counts how many of the given cells hold the symbol; each cell's _reel and _position index
    /// the board directly.
    /// </summary>
    public static int GetSymbolCountOnPositions(SymbolValue sym, SymbolSpriteData[,] board, List<SymbolPosition> pos) {
        var cnt = 0;
        for (int i = 0; i < pos.Count; i++) {
            var p = pos[i];
            var t = board[p._reel, p._position]._symbolValue;
            if (sym == t) {
                cnt++;
            }
        }
        return cnt;
    }

    /// <summary>
    /// Length of the leading run of the symbol. Example: [W, W, Low1, W] with W gives 2; an empty
    /// array or a different first symbol gives 0.
    /// </summary>
    public static int GetSymbolCountInARow(SymbolValue sym, SymbolValue[] symbols) {
        var cnt = 0;
        for (int i = 0; i < symbols.Length; i++) {
            var s = symbols[i];
            if (s == sym) {
                cnt++;
            } else {
                break;
            }
        }
        return cnt;
    }

    /// <summary>
    /// Scores scatter-style symbols anywhere on the board, ignoring paylines. Each registered
    /// symbol present is counted over all cells and pays once if the count reaches its threshold,
    /// using the free-spin threshold while the model is free spinning.
    /// </summary>
    public static List<PaylineResult> GetScatterResults(SymbolSpriteData[,] board, ScatterMatchData data, SlotMachineModel slotMachineModel) {
        var winnings = new List<PaylineResult>();
        var symbolPositions = new Dictionary<SymbolValue, List<SymbolPosition>>();
        // Gather all SYMBOLS from visible screen
        for (int x = 0; x < board.GetLength(0); x++) {
            for (int y = 0; y < board.GetLength(1); y++) {
                var t = board[x, y]._symbolValue;
                // Cells holding symbols not registered in the scatter data are skipped, so only
                // registered symbols are collected.
                if (data.Contains(t) == false) {
                    continue;
                }

                if (symbolPositions.ContainsKey(t) == false) {
                    symbolPositions.Add(t, new List<SymbolPosition>());
                }

                var positions = symbolPositions[t];
                positions.Add(new SymbolPosition(x, y));
            }
        }

        // One result per symbol; the order follows the dictionary's enumeration, and SortWinnings
        // reorders afterwards.
        foreach (var kvp in symbolPositions) {
            var symbol = kvp.Key;
            var count = kvp.Value.Count;
            var info = data.GetInfo(symbol);
            // Example: with _numRequired 3 and _numRequiredFS 2, two scatters pay only during free
            // spins.
            var minReq = slotMachineModel._isFreeSpinning ? info._numRequiredFS : info._numRequired;
            var minRequirementSatisfied = count >= minReq;
            if (minRequirementSatisfied == false) {
                continue;
            }

            // The symbol count is the match size and a single way is passed; all matched cells are
            // recorded as the result's positions.
            var result = new PaylineResult(slotMachineModel, PaylineResultMatchType.Scatter, symbol, count, false, string.Empty, 0, 1);
            result.SetPositionsFromList(kvp.Value);
            winnings.Add(result);
        }

        return winnings;
    }

    /// <summary>
    /// Sorts wins by payout, highest first, then moves a lone Hi_Scatter win to index 0. If two or
    /// more Hi_Scatter wins exist, an error is logged and the sorted order is kept.
    /// </summary>
    void SortWinnings(ref List<PaylineResult> winnings) {

        // List.Sort is not stable, so the order among wins with equal payouts is not guaranteed.
        winnings.Sort( new System.Comparison<PaylineResult>(SortResults));

        // Scatter card should always be at the beginning of list
        var idsToRemove = new List<int>();
        for (int i = 0; i < winnings.Count; i++) {
            var p = winnings[i];
            if (p._symbol == SymbolValue.Hi_Scatter) {
                idsToRemove.Add(i);
            }
        }
        if (idsToRemove.Count == 1) {
            var p = winnings[idsToRemove[0]];
            winnings.RemoveAt(idsToRemove[0]);
            winnings.Insert(0, p);
        } else if (idsToRemove.Count > 1) {
            FC.Debug.LogError("More than one 'Scatter' symbol winning.");
        }
    }

    /// <summary>
    /// Comparison for a descending sort: the larger _payOut returns -1 so it is placed first.
    /// </summary>
    int SortResults(PaylineResult a, PaylineResult b) {
        if (a._payOut > b._payOut) {
            return -1;
        } else if (a._payOut < b._payOut) {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Scores a payline containing wilds by choosing one symbol for every wild to stand in for,
    /// then scoring the line left to right. A leading wild counts as itself when the payout table
    /// has an OnLeft wild entry, unless a matchable Low or Mid symbol follows before any other
    /// non-wild symbol.
    /// </summary>
    protected virtual PaylineResult HandleWilds(SymbolValue[] symbolsOriginal, int[] positions, int wildsCount) {
        // Substitution is done on a copy so the caller's array keeps the real symbols for the
        // other candidate methods.
        var symbols = (SymbolValue[])symbolsOriginal.Clone(); // 1. SHALLLOW COPY
        var mainSymbol = SymbolValue.None;
        // A leading wild with its own OnLeft payout makes Hi_Wild the first choice of main symbol.
        if (wildsCount > 0 && symbols[0] == SymbolValue.Hi_Wild) {
            var winOnLeftEntry = _payoutTable.GetPayoutWithDetectionMode(SymbolValue.Hi_Wild, PayoutTable.DetectionMode.OnLeft);
            if (winOnLeftEntry != null) {
                mainSymbol = SymbolValue.Hi_Wild;
            }
        }
        // A line made only of wilds always scores as wilds, whatever the payout table holds.
        if (symbols.Length == wildsCount) {
            mainSymbol = SymbolValue.Hi_Wild;
        } else {
            for (int i = 0; i < symbols.Length; i++) {
                // Example with an OnLeft wild entry: [W, B, Low1, ...] meets the non-matchable
                // Hi_Bonus first, stops, and keeps Hi_Wild as the main symbol. [W, Low2, W, Low2,
                // Low5] instead picks Low2.
                if (mainSymbol == SymbolValue.Hi_Wild && symbols[i] != SymbolValue.Hi_Wild && _symbolsForMatchInARow.Contains(symbols[i]) == false) { // NEW SPECIAL CASE - GOT A WILD FIRST BUT MATCH ON OTHER VALUE LATER
                    break;
                }
                if (_symbolsForMatchInARow.Contains(symbols[i])) {
                    mainSymbol = symbols[i];
                    break;
                }
            }
        }
        // Counts wilds in the leading stretch that is made of wilds and the main symbol. Example:
        // [W, Low2, W, Low2, Low5] with main Low2 gives 2, stopping at Low5.
        var wildsCountLeading = 0;
        for (int i = 0; i < symbolsOriginal.Length; i++) {
            if (symbolsOriginal[i] != SymbolValue.Hi_Wild && symbolsOriginal[i] != mainSymbol) {
                break;
            } else if (symbolsOriginal[i] == SymbolValue.Hi_Wild) {
                wildsCountLeading++;
            }
        }

        // Swap wilds with symbol
        for (int i = 0; i < symbols.Length; i++) {
            if (symbols[i] == SymbolValue.Hi_Wild) {
                symbols[i] = mainSymbol;
            }
        }

        // After substitution the line above becomes [Low2, Low2, Low2, Low2, Low5], which
        // GetPayoutForPayline scores as four Low2s.
        var result = GetPayoutForPayline(symbols, positions);
        result._wildsCount = wildsCountLeading;
        return result;
    }

    /// <summary>
    /// Offers wild-only wins for a line that starts with wilds: one InARow result per run length
    /// from 1 up to the leading wild count whose OnLeft wild payout is above zero. Example: three
    /// leading wilds where only lengths 2 and 3 pay give two results.
    /// </summary>
    protected virtual List<PaylineResult> GetWildsOnlyPayouts(SymbolValue[] symbolsOriginal, int[] positions) {
        var res = new List<PaylineResult>();
        var symbols = (SymbolValue[])symbolsOriginal.Clone(); // 1. SHALLLOW COPY

        int count = GetSymbolCountInARow(SymbolValue.Hi_Wild, symbols);
        if (count > 0) {
            var entry = _payoutTable.GetPayoutWithDetectionMode(SymbolValue.Hi_Wild, PayoutTable.DetectionMode.OnLeft);
            if (entry != null) {
                // Every shorter length is offered as well, so selection in ProcessSpinResult can
                // weigh each against the other candidates.
                for (int payoutCount = 1; payoutCount <= count; payoutCount++) {
                    if (entry.GetPayout(payoutCount) > 0) {
                        var result = new PaylineResult(_slotMachineModel, PaylineResultMatchType.InARow, SymbolValue.Hi_Wild, payoutCount, false, string.Empty, 0, 1) {
                            _symbolPositions = positions
                        };
                        res.Add(result);
                    }
                }
            }
        }

        return res;
    }

    /// <summary>
    /// For each run length up to the number of leading wilds, asks the payout table for the highest
    /// OnLeft entry at that length and, if it is not the wild's own entry and pays above zero,
    /// offers the leading wilds as a run of that symbol.
    /// </summary>
    protected virtual List<PaylineResult> SubstituteWildsWithHigherPayout(SymbolValue[] symbols, int[] positions) {
        var res = new List<PaylineResult>();

        int count = GetSymbolCountInARow(SymbolValue.Hi_Wild, symbols);
        if (count > 0) {
            for (int payoutCount = 1; payoutCount <= count; payoutCount++) {
                var entry = _payoutTable.GetHighestPayoutWithDetectionMode(payoutCount, PayoutTable.DetectionMode.OnLeft);
                // Wild's own entry is excluded because GetWildsOnlyPayouts already offers it.
                if (entry != null && entry._source._symbol != SymbolValue.Hi_Wild && entry.GetPayout(payoutCount) > 0) {
                    var result = new PaylineResult(_slotMachineModel, PaylineResultMatchType.InARow, entry._source._symbol, payoutCount, false, string.Empty, 0, 1) {
                        _symbolPositions = positions
                    };
                    res.Add(result);
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Scores the line as a left-to-right run of whatever symbol is on reel 0; the array must not
    /// be empty.
    /// </summary>
    protected virtual PaylineResult GetPayoutForPayline(SymbolValue[] symbols, int[] positions) {
        SymbolValue mainSymbol = symbols[0];
        var count = GetSymbolCountInARow(mainSymbol, symbols);

        // A symbol with no OnLeft payout entry still scores when it is a Low or Mid symbol; any
        // other symbol without one returns a default result.
        var entry = _payoutTable.GetPayoutWithDetectionMode(mainSymbol, PayoutTable.DetectionMode.OnLeft);

        if (entry == null && !_symbolsForMatchInARow.Contains(mainSymbol)) {
            return new PaylineResult(_slotMachineModel);
        }

        if (count == 0) {
            return new PaylineResult(_slotMachineModel);
        }

        var result = new PaylineResult(_slotMachineModel, PaylineResultMatchType.InARow, mainSymbol, count, false, string.Empty, 0, 1) {
            _symbolPositions = positions
        };

        return result;
    }

    /// <summary>
    /// Scores group matches: a group applies only when every cell of the line is a member of that
    /// group or a wild. Wilds then stand in for the first group member, in the group's listed
    /// order, found on the line. Each group that applies yields one result named after the group.
    /// </summary>
    List<PaylineResult> HandleGroups(SymbolValue[] symbolsOriginal, int[] positions) {

        var results = new List<PaylineResult>();

        // The copy is made per group because wild substitution differs between groups.
        for (int g = 0; g < _symbolsGroups.Count; g++) {
            var symbols = (SymbolValue[])symbolsOriginal.Clone(); // 1. SHALLLOW COPY

            var group = _symbolsGroups[g];
            SymbolValue mainSymbol = SymbolValue.None;

            // First validate if winning line contains valid symbols
            bool hasInvalidSymbols = false;
            // Any cell that is neither a member nor a wild rules this group out for the whole
            // line, not only past the leading run.
            for (int i = 0; i < symbols.Length; i++) {
                if (group.Contains(symbols[i]) == false && symbols[i] != SymbolValue.Hi_Wild) {
                    hasInvalidSymbols = true;
                    break;
                }
            }

            if (hasInvalidSymbols) {
                continue;
            } else { // determine main symbol
                // Main symbol follows the group's order, not the line's. Example: group [Mid1,
                // Low1] and line [Low1, W, Mid1] choose Mid1.
                for (int i = 0; i < group._symbols.Count; i++) {
                    SymbolValue candidate = group._symbols[i];
                    for (int j = 0; j < symbols.Length; j++) {
                        if (symbols[j] == candidate) {
                            mainSymbol = candidate;
                            break;
                        }
                    }
                    if (mainSymbol != SymbolValue.None) {
                        break;
                    }
                }

                if (mainSymbol == SymbolValue.None) {
                    continue;
                }
            }

            // Count wilds at the beginning
            var wildsCountLeading = 0;
            // Because every cell already passed the membership check, this loop reaches the end of
            // the line and counts all its wilds.
            for (int i = 0; i < symbolsOriginal.Length; i++) {
                if (symbolsOriginal[i] != SymbolValue.Hi_Wild && !group._symbols.Contains(symbolsOriginal[i])) {
                    break;
                }

                if (symbolsOriginal[i] == SymbolValue.Hi_Wild) {
                    wildsCountLeading++;
                }
            }

            // Replace wilds with appropriate symbol
            for (int i = 0; i < symbols.Length; i++) {
                // Wilds become the main symbol, which is a group member, so the count below spans
                // the full line length.
                if (symbols[i] == SymbolValue.Hi_Wild) {
                    symbols[i] = mainSymbol;
                }
            }

            // Count symbols
            var count = 0;
            SymbolValue symbol = mainSymbol;
            // A main symbol outside the Low and Mid set yields no group result.
            if (_symbolsForMatchInARow.Contains(symbol) == false) {
                continue;
            }
            for (int i = 0; i < symbols.Length; i++) {
                if (group.Contains(symbols[i])) {
                    count++;
                } else {
                    break;
                }
            }

            // Create result
            var res = new PaylineResult(_slotMachineModel, PaylineResultMatchType.InARow, symbol, count, true, group._name, 0, 1) {
                _wildsCount = wildsCountLeading,
                _symbolPositions = positions
            };
            results.Add(res);
        }
        return results;
    }

    // Check for scatter on payline
    private List<PaylineResult> HandleScatterOnPaylines(SymbolValue[] symbols, int[] positions) {
        // Evaluates payout entries marked to detect anywhere: for each, it counts cells on this
        // line holding the entry's symbol and cells holding wilds, regardless of position. Payout
        // arrays are indexed by count minus one.
        var results = new List<PaylineResult>();
        for (int payoutIndex = 0; payoutIndex < _payoutTable._payOuts.Count; payoutIndex++) {
            var payout = _payoutTable._payOuts[payoutIndex];
            // OnLeft entries are scored by the other methods; only OnAny entries are considered
            // here.
            if (payout._detectionMode != PayoutTable.DetectionMode.OnAny) {
                continue; // DetectionMode.OnAny means "anywhere" - So will handle only these cases in this iteration
            }
            // 1. Valid only for "Symbol"
            if (payout._source._type != PayoutTable.SourceType.SourceSymbol) {
                FC.Debug.LogError("Source type not supported.");
                continue;
            }

            int symbolsCount = 0;
            int wildCount = 0;
            List<int> pos = new List<int>();
            List<int> reelIndices = new List<int>();
            List<int> reelPositions = new List<int>();
            List<int> reelIndicesWild = new List<int>();

            // Two position sets are kept: symbol-only cells, and symbol-plus-wild cells, so
            // whichever count pays can report its own cells.
            for (int i = 0; i < symbols.Length; i++) {
                if (symbols[i] == payout._source._symbol) {
                    symbolsCount++;
                    pos.Add(positions[i]);
                    reelIndices.Add(i);
                    reelIndicesWild.Add(i);
                    reelPositions.Add(positions[i]);
                } else if (symbols[i] == SymbolValue.Hi_Wild) {
                    wildCount++;
                    reelIndicesWild.Add(i);
                    reelPositions.Add(positions[i]);
                }
            }

            // 2. This payout is not valid on this payline - and of course there is no special symbol or wild on this payline - so continue searching
            if (symbolsCount == 0 && wildCount == 0) {
                continue;
            }

            float payOut = 0f;
            int count = 0;
            int[] posA = null;
            int[] reelIndicesA = null;
            int wildCountA = 0;
            // The count with wilds is tried first. Example: two symbols and one wild read
            // _payouts[2], the 3-match value; if that pays nothing, the plain count reads
            // _payouts[1].
            if (wildCount > 0) {
                var wildCardCount = symbolsCount + wildCount;
                // Counts above the payout array length are not looked up, leaving payOut at zero
                // for that option.
                if (wildCardCount - 1 >= 0 && wildCardCount - 1 < payout._payouts.Length) {
                    payOut = payout._payouts[wildCardCount - 1];
                    if (payOut > 0) {
                        count = wildCardCount;
                        wildCountA = wildCount;
                        posA = reelPositions.ToArray();
                        reelIndicesA = reelIndicesWild.ToArray();
                    }

                }
            }

            if (payOut <= 0f && ((symbolsCount - 1 >= 0 && symbolsCount - 1 < payout._payouts.Length))) {
                payOut = payout._payouts[symbolsCount - 1];
                if (payOut > 0) {
                    count = symbolsCount;
                    wildCountA = 0;
                    posA = pos.ToArray();
                    reelIndicesA = reelIndices.ToArray();
                }
            }

            if (payOut > 0) {
                var result = new PaylineResult(_slotMachineModel, PaylineResultMatchType.Scatter, payout._source._symbol, count, false, string.Empty, 0, 1);
                results.Add(result);
                result._wildsCount = wildCountA;

                result._showPayline = true;
                // The raw table value replaces whatever payout the constructor computed, after
                // passing through NormalizePayout.
                result._payOut = result.NormalizePayout(payOut);

                if (posA == null || reelIndicesA == null) {
                    FC.Debug.LogError("Bad array data.");
                }
                // The result is built as Scatter but switched to InARow so it is shown like a line
                // win, and it is not ignored by the None check during selection.
                result._match = PaylineResultMatchType.InARow; // This way the symbols will be shown
                // Reel positions list every reel index 0..numReels-1, while _realSymbolPositions
                // lists only the cells that made the count.
                var reelPosition = new int[_slotMachineModel._numReels];
                for (int i = 0; i < reelPosition.Length; i++) {
                    reelPosition[i] = i;
                }
                result._symbolPositions = positions;
                result._reelPositions = reelPosition;
                for (int i = 0; i < posA.Length; i++) {
                    result._realSymbolPositions.Add(new SymbolPosition { _position = posA[i], _reel = reelIndicesA[i] });
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Loads one theme: registers the built-in scatter symbols, parses the tuning text, rotates the
    /// strip weights and sets the payline count. Because Add rejects duplicates, a theme's
    /// scatter_symbols entry for one of these four symbols is ignored with a logged error and the
    /// thresholds set here stay.
    /// </summary>
    public void LoadDataNew(SlotMachineThemeConfig config) {


        string tuningData = config._tuningConfig.text;

        // Rebuilding the scatter data discards registrations from any earlier load.
        _scatterMatchData = new ScatterMatchData();

        var bonusInfo = new ScatterMatchInfo();
        bonusInfo._symbol = SymbolValue.Hi_Bonus;
        bonusInfo.SetNumRequired(3, 3);
        _scatterMatchData.Add(bonusInfo);

        var scatterInfo = new ScatterMatchInfo();
        scatterInfo._symbol = SymbolValue.Hi_Scatter;
        scatterInfo.SetNumRequired(config._scatterWinCount, config._scatterWinCountFreeSpins);
        _scatterMatchData.Add(scatterInfo);

        // The star symbol pays from a single occurrence in GetScatterResults.
        var starInfo = new ScatterMatchInfo();
        starInfo._symbol = SymbolValue.Xp_Star;
        starInfo.SetNumRequired(1, 1); // 1 is a magic value which doesn't play a role - star match is entirely client side logic
        _scatterMatchData.Add(starInfo);

        var jackpotInfo = new ScatterMatchInfo();
        jackpotInfo._symbol = SymbolValue.Jackpot_Symbol;
        jackpotInfo.SetNumRequired(3, 3);
        _scatterMatchData.Add(jackpotInfo);

        // A failed parse is logged but loading continues with whatever the fields hold.
        if (!ParseNewTuningConfig(tuningData, GetDefaultPaylinesStr(), ref _payLines, ref _payoutTable, ref _reels, ref _reelsOrder, ref _reelsOrderWeights, ref _reelsOrderFreeSpins, ref _reelsOrderFreeSpinsWeights,
            ref _symbolsGroups, ref __scatterMatchData, config._use1024Paylines, config._reelConfigId))
        {
            FC.Debug.LogError("Failed to parse NEW tuning config file.");
        }

        // ShiftWeights reads the slot machine model's first reel, so the model's reels must exist
        // before this load.
        ShiftWeights(_reelsOrderWeights);
        ShiftWeights(_reelsOrderFreeSpinsWeights);

        // In ways-to-pay mode the payline count is a fixed total chosen by reel layout rather than
        // the length of _payLines, which stays empty there.
        if (config._use1024Paylines) {
            _numPayLines = config._reelConfigId == SlotReelModel.ReelConfigId.Config4x5 ? 1024 : 243;
        } else {
            _numPayLines = _payLines.Count;
        }
    }

    /// <summary>
    /// Rotates each reel's weight list left by 1 + visibleRows / 2 places. Example: 3 visible rows
    /// give 2 moves, so [a, b, c, d] becomes [c, d, a, b]. Processing stops at the first list that
    /// is null, empty or fails the IsAny test on values other than 1; later reels are left
    /// unrotated.
    /// </summary>
    void ShiftWeights(List<List<int>> w) {
        for (int i = 0; i < w.Count; i++) {
            List<int> ww = w[i];
            var validData = ww != null && ww.Count > 0 && ww.IsAny(a => a != 1);
            if (!validData) {
                break;
            }

            // Integer division: 3 or 4 visible rows both give 1 + 1 = 2 moves; 5 rows give 3.
            int num = 1 + _slotMachineModel._reels[0]._numSymbolsVisible / 2; // To make wild to be first in between that number of symols
            for (int j = 0; j < num; j++) {
                int v = ww[0];
                ww.RemoveAt(0);
                ww.Add(v);
            }
        }
    }

    /// <summary>
    /// A newline is prepended so the appended text starts on its own line, which the regular
    /// expressions look for in words such as payline.
    /// </summary>
    static string GetDefaultPaylinesStr() {
        if (GameLoadingManager.instance._defaultPaylineFile == null) {
            return string.Empty;
        }
        return "\n" + GameLoadingManager.instance._defaultPaylineFile.text;
    }

    /// <summary>
    /// Same form as the default payline text; returns an empty string when no global file is
    /// assigned.
    /// </summary>
    static string GetGlobalPaylinesStr() {
        var file = GameLoadingManager.instance._globalPaylineFile;
        return file != null ? "\n" + file.text : string.Empty;
    }

    /// <summary>
    /// Parses all tuning sections from one text. Groups are read before payouts so payout lines can
    /// name a group, and scatter symbols are added to the existing scatter data. Reel strips are
    /// then rebuilt from reel and free_reel entries. Returns false only for empty input.
    /// </summary>
    static bool ParseNewTuningConfig(string input, string defaultPaylinesStr, ref List<int[]> payLines, ref PayoutTable payoutTable, ref List<Dictionary<SymbolValue, int[]>> reels, ref List<List<SymbolValue>> reelsOrder, ref List<List<int>> reelsOrderWeights,
        ref List<List<SymbolValue>> reelsOrderFreeSpins, ref List<List<int>> reelsOrderFreeSpinsWeights, ref List<SymbolsGroup> symbolGroups, ref ScatterMatchData scatterMatchData, bool use1024Paylines, SlotReelModel.ReelConfigId config) {
        // Empty input leaves every output untouched, including payout table and groups.
        if (input.Length == 0) {
            return false;
        }
        ParseGroups(input, ref symbolGroups);
        ParsePaylines(input, ref payLines, use1024Paylines, config);
        ParsePayouts(input, ref payoutTable, symbolGroups);
        ParseScatterMatchSymbols(input, ref scatterMatchData);

        // Reels
        if ((System.Object)reels != null) {

            // Matches entries such as reel 0: { W,3*W,B } where each item may carry a weight
            // prefix separated by *.
            string expr = @"reel (?<reel_id>\d+):\s+{\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\s+}";

            reels.Clear();

            reelsOrder.Clear();
            reelsOrderWeights.Clear();

            var regex = new Regex(expr);
            var matches = regex.Matches(input);

            List<string> symbolsMatches = new List<string>();

            foreach (Match match in matches) {
                string symbolsText = match.Groups["symbols"].Value;
                symbolsMatches.Add(symbolsText);
            }

            // Parse individual reel data
            List<Dictionary<SymbolValue, int>> reelsData = new List<Dictionary<SymbolValue, int>>();
            foreach (string symbolsText in symbolsMatches) {

                List<SymbolValue> symbolsOrder = new List<SymbolValue>();
                reelsOrder.Add(symbolsOrder);

                List<int> symbolsOrderWeights = new List<int>();
                reelsOrderWeights.Add(symbolsOrderWeights);

                Dictionary<SymbolValue, int> symbolsData = new Dictionary<SymbolValue, int>();
                // Items are split on commas; StringToSymbolValue trims each part, so spaces around
                // a name do not matter.
                var sumbolsList = symbolsText.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);

                foreach (string symbol in sumbolsList) {
                    string symbolOriginal = symbol;
                    int weight = 1;
                    // Example: 3*W splits into ["3", "W"], giving Hi_Wild weight 3; a plain W
                    // keeps weight 1. If the number fails to parse, an error is logged and
                    // TryParse leaves weight at 0.
                    var weightParts = symbol.Split(HelperMethods.SPLIT_STAR, StringSplitOptions.RemoveEmptyEntries);
                    if (weightParts.Length == 2) {
                        symbolOriginal = weightParts[1];
                        if (!int.TryParse(weightParts[0], out weight)) {
                            FC.Debug.LogErrorFormat("Failed to parse: {0} in {1} ", symbolOriginal, symbol);
                        }
                    }

                    SymbolValue s = StringToSymbolValue(symbolOriginal);
                    // Repeated symbols on one reel sum their weights in the dictionary while still
                    // getting separate entries in the strip order.
                    if (!symbolsData.ContainsKey(s)) {
                        symbolsData.Add(s, weight);
                    } else {
                        symbolsData[s] += weight;
                    }

                    symbolsOrder.Add(s);
                    symbolsOrderWeights.Add(weight);
                }

                reelsData.Add(symbolsData);
            }

            // Create Dictionary
            var data = new Dictionary<SymbolValue, int[]>();
            // Builds the single per-symbol table by walking integer enum values from None to
            // Xp_Star; each included symbol gets an array holding its weight on each reel, with 0
            // where absent.
            for (int si = (int)SymbolValue.None; si <= (int)SymbolValue.Xp_Star; si++) {
                SymbolValue sv = (SymbolValue)si;
                int cnt = 0;
                int[] totSymsPerReel = new int[reelsData.Count];
                for (int r = 0; r < reelsData.Count; r++) {
                    var reelData = reelsData[r];
                    if (reelData.ContainsKey(sv)) {
                        cnt += reelData[sv];
                        totSymsPerReel[r] = reelData[sv];
                    }
                }
                if (cnt > 0) {
                    data.Add(sv, totSymsPerReel);
                }
            }
            // All reels share this one dictionary, so _reels ends up with one element after a
            // parse.
            reels.Add(data);
        }

        // Reels - FREE SPINS
        if ((System.Object)reelsOrderFreeSpins != null) {
            // Free-spin strips use the same item syntax but build only order and weight lists, no
            // per-symbol table.
            string expr = @"free_reel (?<reel_id>\d+):\s+{\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\s+}";
            reelsOrderFreeSpins.Clear();
            reelsOrderFreeSpinsWeights.Clear();

            var regex = new Regex(expr);
            var matches = regex.Matches(input);

            List<string> symbolsMatches = new List<string>();

            foreach (Match match in matches) {
                string symbolsText = match.Groups["symbols"].Value;
                symbolsMatches.Add(symbolsText);
            }

            foreach (string symbolsText in symbolsMatches) {

                List<SymbolValue> symbolsOrder = new List<SymbolValue>();
                reelsOrderFreeSpins.Add(symbolsOrder);

                List<int> symbolsOrderWeights = new List<int>();
                reelsOrderFreeSpinsWeights.Add(symbolsOrderWeights);

                var sumbolsList = symbolsText.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);
                foreach (string symbol in sumbolsList) {
                    string symbolOriginal = symbol;
                    int weight = 1;
                    var weightParts = symbol.Split(HelperMethods.SPLIT_STAR, StringSplitOptions.RemoveEmptyEntries);
                    if (weightParts.Length == 2) {
                        symbolOriginal = weightParts[1];
                        if (!int.TryParse(weightParts[0], out weight)) {
                            FC.Debug.LogErrorFormat("Failed to parse: {0} in {1} ", symbolOriginal, symbol);
                        }
                    }

                    SymbolValue s = StringToSymbolValue(symbolOriginal);

                    symbolsOrder.Add(s);
                    symbolsOrderWeights.Add(weight);
                }
            }

            if (reelsOrderFreeSpins.Count > 0) {
                FC.Debug.Log("FREE SPINS REELS CONFIG FOUND");
            } else {
                // Create empty config
                for (int i = 0; i < reelsOrder.Count; i++) {
                    // Empty lists keep one free-spin entry per normal reel so both strip sets can
                    // be indexed by the same reel id.
                    reelsOrderFreeSpins.Add(new List<SymbolValue>());
                    reelsOrderFreeSpinsWeights.Add(new List<int>());
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Reads pay lines written highest match first, such as pay 100, 20, 5 on left ... W. Values
    /// are stored reversed so index n-1 holds the payout for n symbols; the optional 2 and 1 match
    /// values default to 0. Entries whose five values sum to zero or less are skipped.
    /// </summary>
    static bool ParsePayouts(string input, ref PayoutTable payoutTable, List<SymbolsGroup> groups) {

        if (payoutTable == null) {
            return false;
        }

        // Three values are required; two more are optional. The detection word becomes the mode
        // and the last word names the symbol or group.
        string expr = @"pay\s+(?<match5>\d+),\s*(?<match4>\d+),\s*(?<match3>\d+),?\s*(?<match2>\d+)?,?\s*(?<match1>\d+)?\s+on (?<detection>\w+) ([0-9_.,]+)\s*(?<symbol>\w+)";
        payoutTable._payOuts.Clear();

        var regex = new Regex(expr);
        var matches = regex.Matches(input);

        foreach (Match match in matches) {
            string strMatch5 = match.Groups["match5"].Value;
            string strMatch4 = match.Groups["match4"].Value;
            string strMatch3 = match.Groups["match3"].Value;
            string strMatch2 = match.Groups["match2"].Value;
            string strMatch1 = match.Groups["match1"].Value;
            string symbolStr = match.Groups["symbol"].Value;
            string detectionMode = match.Groups["detection"].Value;

            // Example: pay 100, 20, 5 gives values [0, 0, 5, 20, 100].
            float[] values = new float[5];
            values[0] = string.IsNullOrEmpty(strMatch1) ? 0 : float.Parse(strMatch1); // 1
            values[1] = string.IsNullOrEmpty(strMatch2) ? 0 : float.Parse(strMatch2); // 2
            values[2] = float.Parse(strMatch3); // 3
            values[3] = float.Parse(strMatch4); // 4
            values[4] = float.Parse(strMatch5); // 5

            float sum = 0f;
            for (int valueIndex = 0; valueIndex < values.Length; valueIndex++) {
                sum += values[valueIndex];
            }
            if (sum <= 0) { // GUARD AGAINTS DEGENERATE CASES OF DATA 
                continue;
            }

            var exist = false;
            // A name equal to a group name becomes a group source; anything else goes through
            // StringToSymbolValue, where unknown names fall back to Low7.
            for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++) {
                if (groups[groupIndex]._name == symbolStr) {
                    exist = true;
                    break;
                }
            }

            var e = new PayoutTable.Entry();

            payoutTable._payOuts.Add(e);

            e._payouts = values;

            if (exist) {
                e._source = new PayoutTable.Source(symbolStr);
            } else {
                e._source = new PayoutTable.Source(StringToSymbolValue(symbolStr));
            }

            PayoutTable.DetectionMode mode = PayoutTable.DetectionMode.OnLeft;

            // Only left and any are recognised; any other word keeps OnLeft.
            switch (detectionMode) {
                case "left":
                mode = PayoutTable.DetectionMode.OnLeft;
                break;
                case "any":
                mode = PayoutTable.DetectionMode.OnAny;
                break;
            }

            e._detectionMode = mode;
        }
        return true;
    }

    /// <summary>
    /// Chooses where paylines come from. If the text includes the shared file, each listed range of
    /// lines named for this reel config is taken from the global payline file. Otherwise, or if
    /// that produced nothing in payline mode, lines come from the tuning text, and failing that
    /// from the default payline file.
    /// </summary>
    static bool ParsePaylines(string input, ref List<int[]> payLines, bool use1024Paylines, SlotReelModel.ReelConfigId config) {
        var hasIncludes = false;
        var validPaylinesCount = true;
        // When the config includes the shared file, only lines named with this reel config and
        // inside each listed range are taken. The lines of every range match are kept together.
        if (input.Contains("include \"Paylines.inc\"")) {
            // The reel config name is wrapped in underscores to build line names, so a range entry
            // looks like payline line_<config>_1..line_<config>_20.
            var spinType = "_" + config + "_";
            var expr = @"payline line" + spinType + @"(?<start_range>\d+)\.\.line" + spinType + @"(?<end_range>\d+)";
            var regex = new Regex(expr);
            var matches = regex.Matches(input);
            payLines.Clear();
            foreach (Match match in matches) {
                var startStr = match.Groups["start_range"].Value;
                var endStr = match.Groups["end_range"].Value;
                int startRange = int.Parse(startStr);
                int endRange = int.Parse(endStr);
                hasIncludes = true;
                validPaylinesCount = false;
                var rangeLines = new List<int[]>();
                // Each range is parsed into its own list because ParsePaylinesInput clears its
                // target first; appending keeps every range.
                ParsePaylinesInput(GetGlobalPaylinesStr(), ref rangeLines, use1024Paylines, spinType, startRange, endRange);
                payLines.AddRange(rangeLines);
            }
        }

        // An include that yielded no lines in payline mode turns the fallback on again.
        if (hasIncludes && !use1024Paylines && payLines.Count == 0) {
            FC.Debug.LogError("Error: parsing global pay lines include file.");
            validPaylinesCount = true;
        }

        // When includes produced lines, this block is skipped and the tuning text's own payline
        // entries are not read.
        if (validPaylinesCount) { // if no paylines were processed... use default paylines -- otherwise use file paylines and ignore defaults
            if (!ParsePaylinesInput(input, ref payLines, use1024Paylines)) {
                if (!ParsePaylinesInput(GetDefaultPaylinesStr(), ref payLines, use1024Paylines)) {
                    if (!use1024Paylines && payLines.Count == 0) {
                        FC.Debug.LogError("HUGE PROBLEM!  No paylines processed!");
                        return false;
                    }
                }
            }
        }
        FC.Debug.Log("processed " + payLines.Count + " payLines.");
        return true;
    }

    /// <summary>
    /// Parses payline entries into zero-based row arrays, clearing the list first. With a range
    /// given, only lines whose number lies in [startRange, endRange] are kept. In ways-to-pay mode
    /// nothing is parsed and true is returned; otherwise an empty result returns false.
    /// </summary>
    static bool ParsePaylinesInput(string input, ref List<int[]> payLines, bool use1024Paylines, string lineSuffix = "", int startRange = -1, int endRange = -1) {
        if ((System.Object)payLines == null)
            return false;
        // lineSuffix is inserted between line and the number, letting the same pattern match
        // config-specific names from the global file.
        string expr = @"payline line" + lineSuffix + @"(?<line_num>\d+)\s+{\s+(?<payline>[0-9]+(,[0-9]+)*)\s+}";
        payLines.Clear();
        if (use1024Paylines) {
            FC.Debug.Log("Using Ways To Pay");
        } else {
            var regex = new Regex(expr);
            var matches = regex.Matches(input);
            foreach (Match match in matches) {
                string linesText = match.Groups["payline"].Value;
                string[] splits = linesText.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);
                int[] positions = new int[splits.Length];
                for (int i = 0; i < splits.Length; i++) {
                    string str = splits[i];
                    // Rows are written one-based in the text. Example: 2,2,1,3,2 becomes [1, 1, 0,
                    // 2, 1].
                    positions[i] = int.Parse(str) - 1;
                }
                bool shouldInclude = true;
                // Without a range every matched line is kept; with one, a line number that fails
                // to parse is excluded.
                if (startRange != -1 && endRange != -1) {
                    shouldInclude = false;
                    string lineNumString = match.Groups["line_num"].Value;
                    int lineNum = -1;
                    if (int.TryParse(lineNumString, out lineNum) && lineNum >= startRange && lineNum <= endRange) {
                        shouldInclude = true;
                    }
                }
                if (shouldInclude) {
                    payLines.Add(positions);
                }
            }
        }
        if (!use1024Paylines && payLines.Count == 0) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Replaces the groups with symbol_group entries from the text. Each listed name goes through
    /// StringToSymbolValue, so unknown names become Low7 members.
    /// </summary>
    public static bool ParseGroups(string input, ref List<SymbolsGroup> symbolGroups) {
        if (symbolGroups == null) {
            return false;
        }

        symbolGroups.Clear();

        var regex = new Regex(@"symbol_group (?<group_name>[0-9a-zA-Z*]+):\s+{\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\s+}");
        var matches = regex.Matches(input);
        foreach (Match match in matches) {

            var groupName = match.Groups["group_name"].Value;
            var symbolsStr = match.Groups["symbols"].Value;

            var newGroup = new SymbolsGroup();
            newGroup._name = groupName;

            var spl = symbolsStr.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);

            foreach (var data in spl) {
                var sym = StringToSymbolValue(data);
                newGroup._symbols.Add(sym);
            }

            // The pattern already needs at least one symbol and a name, so the else branch is
            // reached only if splitting leaves no parts.
            if (newGroup._symbols.Count > 0 && newGroup._name != string.Empty) {
                symbolGroups.Add(newGroup);
            } else {
                FC.Debug.LogError("Error parsing group");
            }
        }
        return true;
    }

    /// <summary>
    /// Adds each symbol listed in scatter_symbols entries as a theme-specific scatter with
    /// threshold 3 in normal play and free spins. The data is appended to, not cleared, so symbols
    /// already registered are rejected by Add with a logged error.
    /// </summary>
    public static bool ParseScatterMatchSymbols(string input, ref ScatterMatchData scatterMatchData) {
        if (scatterMatchData == null) {
            return false;
        }

        var regex = new Regex(@"scatter_symbols (?<name>[0-9a-zA-Z*]+):\s+{\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\s+}");
        var matches = regex.Matches(input);
        foreach (Match match in matches) {

            var name = match.Groups["name"].Value;
            var symbolsStr = match.Groups["symbols"].Value;

            // Logging is skipped while the slot machine simulator is running.
            if (SlotMachine.instance._simulatorRunning == false) {
                FC.Debug.LogFormat("Scatter match found: {0}", symbolsStr);
            }

            var spl = symbolsStr.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);

            foreach (var data in spl) {
                var sym = StringToSymbolValue(data);

                ScatterMatchInfo info = new ScatterMatchInfo();
                info._symbol = sym;
                info._isThemeSpecific = true;
                info.SetNumRequired(3, 3);
                scatterMatchData.Add(info);
            }
        }
        return true;
    }

    /// <summary>
    /// Maps tuning-file names to symbols after trimming. BL maps to None, and any unrecognised name
    /// falls back to Low7, so a misspelt name still parses.
    /// </summary>
    public static SymbolValue StringToSymbolValue(string val) {
        val = val.Trim();
        if (val == "E") {
            return SymbolValue.Low1;
        } else if (val == "N") {
            return SymbolValue.Low2;
        } else if (val == "T") {
            return SymbolValue.Low3;
        } else if (val == "J") {
            return SymbolValue.Low4;
        } else if (val == "Q") {
            return SymbolValue.Low5;
        } else if (val == "K") {
            return SymbolValue.Low6;
        } else if (val == "A") {
            return SymbolValue.Low7;
        } else if (val == "SG") {
            return SymbolValue.Mid1;
        } else if (val == "SF") {
            return SymbolValue.Mid2;
        } else if (val == "SE") {
            return SymbolValue.Mid3;
        } else if (val == "SD") {
            return SymbolValue.Mid4;
        } else if (val == "SC") {
            return SymbolValue.Mid5;
        } else if (val == "SB") {
            return SymbolValue.Mid6;
        } else if (val == "SA") {
            return SymbolValue.Mid7;
        } else if (val == "S") {
            return SymbolValue.Hi_Scatter;
        } else if (val == "W") {
            return SymbolValue.Hi_Wild;
        } else if (val == "B") {
            return SymbolValue.Hi_Bonus;
        } else if (val == "ES") {
            return SymbolValue.Hi_Expanding_Scatter;
        } else if (val == "EW") {
            return SymbolValue.Hi_Expanding_Wild;
        } else if (val == "BL") {
            return SymbolValue.None;
        } else if (val == "SP1") {
            return SymbolValue.Hi_Special1;
        } else if (val == "SP2") {
            return SymbolValue.Hi_Special2;
        } else if (val == "S0") {
            return SymbolValue.Xp_Star;
        }

        // Unknown names end up here.
        return SymbolValue.Low7;
    }
    /// <summary>
    /// Reverse of StringToSymbolValue for the same names; values not listed fall back to A.
    /// </summary>
    public static string SymbolValueToString(SymbolValue val) {
        if (val == SymbolValue.Low1) {
            return "E";
        } else if (val == SymbolValue.Low2) {
            return "N";
        } else if (val == SymbolValue.Low3) {
            return "T";
        } else if (val == SymbolValue.Low4) {
            return "J";
        } else if (val == SymbolValue.Low5) {
            return "Q";
        } else if (val == SymbolValue.Low6) {
            return "K";
        } else if (val == SymbolValue.Low7) {
            return "A";
        } else if (val == SymbolValue.Mid1) {
            return "SG";
        } else if (val == SymbolValue.Mid2) {
            return "SF";
        } else if (val == SymbolValue.Mid3) {
            return "SE";
        } else if (val == SymbolValue.Mid4) {
            return "SD";
        } else if (val == SymbolValue.Mid5) {
            return "SC";
        } else if (val == SymbolValue.Mid6) {
            return "SB";
        } else if (val == SymbolValue.Mid7) {
            return "SA";
        } else if (val == SymbolValue.Hi_Scatter) {
            return "S";
        } else if (val == SymbolValue.Hi_Wild) {
            return "W";
        } else if (val == SymbolValue.Hi_Bonus) {
            return "B";
        } else if (val == SymbolValue.Hi_Expanding_Scatter) {
            return "ES";
        } else if (val == SymbolValue.Hi_Expanding_Wild) {
            return "EW";
        } else if (val == SymbolValue.None) {
            return "BL";
        } else if (val == SymbolValue.Hi_Special1) {
            return "SP1";
        } else if (val == SymbolValue.Hi_Special2) {
            return "SP2";
        } else if (val == SymbolValue.Xp_Star) {
            return "S0";
        }

        // A maps back to Low7, so the fallback reads back as the same symbol StringToSymbolValue
        // uses for unknown names.
        return "A";
    }
}

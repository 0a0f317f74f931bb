/*
 * Holds the outcome of one payline evaluation. SymbolPosition pairs a reel with a row.
 * PaylineResult records the match type, symbol or group, count and ways, and for in-a-row matches
 * it looks up the payout in the spin resolver's PayoutTable and normalizes it. Writes through
 * _payOut log an error unless the spin resolver is processing results, while _payOutUnsafe writes
 * without that check. The SetPositionsFromList overloads fill the parallel reel and row arrays
 * that PaylineSymbolPositions reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class SymbolPosition {
  public int _reel;
  public int _position;

  public SymbolPosition() {
  }
  public SymbolPosition(int reel, int pos) {
    _reel = reel;
    _position = pos;
  }
  public override string ToString() {
    // Doubled braces print as literal braces, so reel 2 at position 1 prints as "{2, 1}".
    return string.Format("{{{0}, {1}}}", _reel, _position);
  }
}

public class PaylineResult {
  public const int WTP_MULTIPLIER_243 = 30;
  public const int WTP_MULTIPLIER_1024 = 40;

  public PaylineResultMatchType _match;
  public bool _isGroupMatch;
  public int _multiplier = 1;
  public SymbolValue _symbol;
  public string _groupName;
  public int _count;
  public int _matchPositionStart = 0;
  private float __payOut = 0;
  private SlotMachineModel _slotMachineModel;
  public float _payOut {
    get { return __payOut; }
    set {
      __payOut = value;
      // This only logs, and the value is stored either way.
      if (!_slotMachineModel._spinResolver._isProcessingResults) {
        FC.Debug.LogError("Payout is modified outside of processing result method.");
      }
    }
  }
  /// <summary>
  /// Same backing field, written without the processing check.
  /// </summary>
  public float _payOutUnsafe {
    get { return __payOut; }
    set { __payOut = value; }
  }
  public bool _awardPayoutOnly = false;
  //used when paylines are stacked in a group
  public int _paylineId = 0;

  //bool to indicate if payline should be shown or not
  public bool _showPayline = false;

  //number of paylines or ways in the case above
  public int _accumulate = 0;

  //positions of the matched symbols
  public int[] _symbolPositions;

  /// <summary>
  /// Reel index of each entry in _symbolPositions, with the same length and order.
  /// </summary>
  public int[] _reelPositions;

  public List<List<SymbolPosition>> _positionsByReel = new List<List<SymbolPosition>>();

  public List<SymbolPosition> _realSymbolPositions = new List<SymbolPosition>();

  public int _wildsCount;

  public PaylineResult(SlotMachineModel slotMachineModel) {
    // Sets the field directly, so this constructor never reaches the setter's check.
    __payOut = 0;
    _slotMachineModel = slotMachineModel;
    _match = PaylineResultMatchType.None;
  }

  public PaylineResult(SlotMachineModel slotMachineModel, PaylineResultMatchType matchType, SymbolValue symbol, int count,
  bool isGroupMatch, string groupName = "", int matchPositionStart = 0, int numWays = 1) {
    __payOut = 0;
    // Init writes the payout through _payOut, so an in-a-row result built outside result
    // processing logs an error.
    Init(slotMachineModel, matchType, symbol, count, isGroupMatch, groupName, matchPositionStart, numWays);
  }

  private void Init(SlotMachineModel slotMachineModel, PaylineResultMatchType matchType, SymbolValue symbol, int count,
  bool isGroupMatch, string groupName, int matchPositionStart, int numWays) {
    _slotMachineModel = slotMachineModel;
    _match = matchType;
    _symbol = symbol;
    _count = count;
    _isGroupMatch = isGroupMatch;
    _groupName = groupName;
    _matchPositionStart = matchPositionStart;
    _accumulate = numWays;

    switch (_match) {
    case PaylineResultMatchType.InARow:
      PayoutTable payoutTable = slotMachineModel._spinResolver._payoutTable;
      PayoutTable.Entry entry = _isGroupMatch ? payoutTable.GetPayoutForGroup(_groupName) : payoutTable.GetPayout(_symbol);
      if (entry != null) {
        // Payouts are indexed by count minus one, so three symbols read _payouts[2]; a count of 0
        // or one beyond the table logs an error and pays nothing.
        if (_count - 1 >= 0 && _count - 1 < entry._payouts.Length) {
          float payout = entry._payouts[_count - 1];
          _payOut = NormalizePayout(payout);
        } else {
          FC.Debug.LogErrorFormat("No entry in payout table for number of symbols: {0} :{1}",
            symbol, count);
          _payOut = 0;
        }
      } else {
        // With no entry, _payOut stays 0, so the result falls into the None branch below.
        FC.Debug.LogErrorFormat("PayoutTable entry is missing: {0}",
          (_isGroupMatch ? _groupName : _symbol.ToString()));
      }
      // even if we don't match the payline, there are no payout added which is ok
      if (_payOut > 0) {
        _showPayline = true;
      } else {
        // A zero payout turns the result into a non-match that is not shown.
        _match = PaylineResultMatchType.None;
        _showPayline = false;
      }
      // In-a-row results cover reels 0 to numReels-1 in order, for example {0, 1, 2, 3, 4} for
      // five reels.
      _reelPositions = new int[slotMachineModel._numReels];
      for (int i = 0; i < _reelPositions.Length; ++i) {
        _reelPositions[i] = i;
      }
      break;

    case PaylineResultMatchType.Scatter:
      _showPayline = false;
      break;

    case PaylineResultMatchType.None:
      _showPayline = false;
      break;
    }
  }

  /// <summary>
  /// The numbers in the payout table only serve as a ratio, so we need to normalize the payouts.
  /// Ways games scale the payout by the number of ways and divide it by a fixed multiplier,
  /// all other games divide it by the number of paylines.
  /// </summary>
  public float NormalizePayout(float payoutValue) {
    var srm = _slotMachineModel._spinResolver;
    if (_slotMachineModel._themeConfig._use1024Paylines) {
      // Ways games multiply the payout by _accumulate and divide by 40 for 1024 lines or 30
      // otherwise; for example, 10 over 6 ways on 243 gives 2.
      float multiplier = srm._numPayLines == 1024 ? WTP_MULTIPLIER_1024 : WTP_MULTIPLIER_243;
      return payoutValue * _accumulate / multiplier;
    } else {
      // Line games divide by the number of paylines; for example, 20 over 25 lines gives 0.8.
      return payoutValue / srm._numPayLines;
    }
  }

  /// <summary>
  /// Splits each SymbolPosition into the reel and row arrays at the same index; an empty list gives
  /// empty arrays.
  /// </summary>
  public void SetPositionsFromList(List<SymbolPosition> list) {
    this._symbolPositions = new int[list.Count];
    this._reelPositions = new int[list.Count];
    for (int i = 0; i < list.Count; ++i) {
      var pos = list[i];
      this._reelPositions[i] = pos._reel;
      this._symbolPositions[i] = pos._position;
    }
  }

  public void SetPositionsFromList(List<List<SymbolPosition>> list) {
    // Reels are concatenated in list order, so the flat arrays run reel by reel.
    List<SymbolPosition> flattenList = new List<SymbolPosition>();
    for (int i = 0; i < list.Count; ++i) {
      flattenList.AddRange(list[i]);
    }
    this.SetPositionsFromList(flattenList);
  }
}

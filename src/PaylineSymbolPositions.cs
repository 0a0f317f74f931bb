/*
 * Turns a payline match into world positions taken from SlotMachine._symbolPositions, which is
 * indexed by reel and row, plus a string key that identifies the layout. An in-a-row match, or a
 * plain list of rows, gets one point per reel plus an extra point half a symbol width beyond each
 * end. Any other match gets one point per matched symbol. Every point has its z set to 0.
 */
using UnityEngine;

public class PaylineSymbolPositions {
  public const float Z = 0f;
  public PaylineResult _paylineResult;
  public int[] _symbols;
  public int[] _reelPositions;
  public Vector3[] _positions;
  public string _string;

  public PaylineSymbolPositions(PaylineResult result) {
    _paylineResult = result;
    Setup(_paylineResult._symbolPositions, _paylineResult._reelPositions);
  }

  public PaylineSymbolPositions(params int[] symbols) {
    Setup(symbols);
  }

  public SlotReelSymbol GetSymbolForIdx(int idx) {
    // Needs an instance built from a PaylineResult, since it reads that result's reel positions;
    // the row is passed one higher than the stored value.
    return SlotMachine.instance.GetSymbolForPosition(_paylineResult._reelPositions[idx], _symbols[idx] + 1);
  }

  private void Setup(int[] symbols, int[] reelPositions = null) {
    _symbols = symbols;
    _reelPositions = reelPositions;
    _string = string.Empty;

    // Instances built from plain row numbers have no result and take this branch, using reel i for
    // symbol i.
    if (_paylineResult == null || _paylineResult._match == PaylineResultMatchType.InARow) {
      // For example, rows {1, 0, 2, 0, 1} give 7 points and the key "r10201".
      _positions = new Vector3[_symbols.Length + 2];
      // The left endpoint always uses reel 0, even when reel positions are given.
      _positions[0] = SlotMachine.instance._symbolPositions[0, _symbols[0]];
      _positions[0].x -= SlotMachine.instance._symbolWidth / 2;

      _positions[0].z = 0;
      for (int i = 0; i < _symbols.Length; ++i) {
        if (reelPositions != null) {
          _positions[i + 1] = SlotMachine.instance._symbolPositions[reelPositions[i], _symbols[i]];
        } else {
          _positions[i + 1] = SlotMachine.instance._symbolPositions[i, _symbols[i]];
        }
        _positions[i + 1].z = 0;
      }
      if (reelPositions != null) {
        _positions[_symbols.Length + 1] = SlotMachine.instance._symbolPositions[reelPositions[_symbols.Length - 1], _symbols[_symbols.Length - 1]];
      } else {
        _positions[_symbols.Length + 1] = SlotMachine.instance._symbolPositions[_symbols.Length - 1, _symbols[_symbols.Length - 1]];
      }
      _positions[_symbols.Length + 1].x += SlotMachine.instance._symbolWidth / 2;

      _positions[_symbols.Length + 1].z = 0;

      _string = "r";
      for (int i = 0; i < _symbols.Length; ++i) {
        _string += _symbols[i];
      }
    } else if (_symbols == null) {
      _positions = new Vector3[0];
    } else {
      // For example, reels {0, 2} with rows {1, 3} give two points and the key "s_0,1_2,3".
      _positions = new Vector3[_symbols.Length];
      for (int i = 0; i < _symbols.Length; ++i) {
        _positions[i] = SlotMachine.instance._symbolPositions[_paylineResult._reelPositions[i], _symbols[i]];
        _positions[i].z = 0;
      }
      System.Text.StringBuilder _strBuilder = new System.Text.StringBuilder("s");
      for (int r = 0; r < _symbols.Length; ++r) {
        _strBuilder.Append("_" + _paylineResult._reelPositions[r] + "," + _symbols[r]);
      }
      _string = _strBuilder.ToString();
    }
  }
}

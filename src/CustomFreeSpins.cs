/*
 * Replaces the free-spin award in each spin summary once Init subscribes it to the model. The new
 * count comes from the model's current free-spin count or from the first free-spin payline's
 * count, and _triggered records that a replacement happened.
 */
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

public class CustomFreeSpins : CustomMechanics {
  public bool _triggered { get; private set; }
  [JsonSerializeAttribute]
  public bool _doubleAmountDuringFreeSpins;
  [JsonSerializeAttribute]
  public int _on2Amount;
  [JsonSerializeAttribute]
  public int _on3Amount = 10;
  [JsonSerializeAttribute]
  public int _on4Amount = 25;
  [JsonSerializeAttribute]
  public int _on5Amount = 100;

  protected override void Init() {
    _triggered = false;
    _model.OnPostProcessSpinResults += new System.Action<List<PaylineResult>, SpinResultSummary>(OnPostProcessSpinResults);
  }

  public override void Unload() {
    // Removing a freshly built delegate works because delegates with the same target and method
    // compare equal.
    _model.OnPostProcessSpinResults -= new System.Action<List<PaylineResult>, SpinResultSummary>(OnPostProcessSpinResults);
  }

  public void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary) {
    if (summary._freeSpins == 0) { return; }
    int newAmount = 0;
    if (_doubleAmountDuringFreeSpins && _model._numFreeSpins != 0) {
      newAmount = _model._numFreeSpins;
      _triggered = true;
    } else {
      // For example, count 4 gives _on4Amount (25 by default), and count 1 leaves newAmount at 0.
      int count = summary._freeSpinsPaylines[0]._count;
      if (count == 2) {
        newAmount = _on2Amount;
      } else if (count == 3) {
        newAmount = _on3Amount;
      } else if (count == 4) {
        newAmount = _on4Amount;
      } else if (count >= 5) {
        newAmount = _on5Amount;
      }
    }
    // A zero amount keeps the summary's original award, for example count 2 with _on2Amount left
    // at its default 0.
    if (newAmount > 0) {
      summary._freeSpins = newAmount;
      _triggered = true;
    }
  }
}

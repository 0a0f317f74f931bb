/*
 * Animates the coins found by the coin-rewards mechanic once the reels stop, holding the reel-stop
 * flow while it runs. Each recorded position flies to a point in front of the reels, and the last
 * coin's finished tween spews coins and shows the win amount. After 1.5 seconds every coin is
 * tweened back and returned to the symbols layer. It reads the mechanic's triggered flag and
 * positions, which the mechanic fills for the current spin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FC;
using Holoville.HOTween;

//assume paylines are won and visible

public class CustomCoinRewardsView : MonoBehaviour {
	private SlotMachine _slotMachine = null;
	private CustomCoinRewards _customCoinRewards = null;

	private void Awake() {
		_slotMachine = SlotMachine.instance;
		// Null when the model has no coin-rewards mechanic, in which case the handler does
		// nothing.
		_customCoinRewards = _slotMachine._model.GetCustomMechanics<CustomCoinRewards>();
		_slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
	}

	private void OnDestroy() {
		_slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
	}

	
	private IEnumerator OnReelsStopBlocking() {
		if (_customCoinRewards != null && _customCoinRewards._triggered) {
			List<Vector3> initialPositions = new List<Vector3>();
			Vector3 labelPos = new Vector3(512f, 386f, -200f);

			for (int i = 0; i < _customCoinRewards._symbolPositions.Count; i++) {
				CustomCoinRewards.SymbolPosition p = _customCoinRewards._symbolPositions[i];
				// The row is shifted by one for the displayed grid, so mechanic row 0 maps to grid
				// row 1.
				var reelSymbol = _slotMachine.GetSymbolForPosition(p._col, p._row + 1);

				//+ row because symbol grid doesnt include overlay

				Vector3 finalPos = _slotMachine._uiManagerSlotMachine._reels.position + new Vector3(0f, 0f, -1000f);

				// Only the last coin's callback pays out on screen, so the spew and the win label
				// happen once, whatever the number of coins.
				bool isLastCoin = i == _customCoinRewards._symbolPositions.Count - 1;

				// Start positions are stored in the same order as the positions list, so the
				// return pass can index them by i.
				initialPositions.Add(reelSymbol._t.position);

				HelperMethods.ChangeLayer(reelSymbol.gameObject, Layers.reelsOverlayLayerMask);

				Animate(reelSymbol, finalPos, 0.5f, new Vector3(1.4f, 1.4f, 1f), delegate() {
					if (isLastCoin) {
						double credits = 0.0;
						// During free spins the spewed coins carry zero credits, while the label
						// still shows the full win amount.
						if (!SlotMachine.instance._model._isFreeSpinning) {
							credits = _customCoinRewards._winAmount;
						}
						SpewManager.instance.SpewFakeCoins(credits, 0.1f, reelSymbol._t, Vector3.zero, CreditBalance.instanceTotalCredits, 1f);
						_slotMachine._regularWinMessages.ShowWinAmount(_customCoinRewards._winAmount, reelSymbol._t.position + new Vector3(0f, 0f, -20f), new Vector3(0f, -50f, 0f), 1.6f);
					}
				});
			}

			// Covers the 0.5 second flight plus time on display before the return pass.
			yield return new WaitForSeconds(1.5f);

			for (int i = 0; i < _customCoinRewards._symbolPositions.Count; i++) {
				CustomCoinRewards.SymbolPosition p = _customCoinRewards._symbolPositions[i];
				var reelSymbol = _slotMachine.GetSymbolForPosition(p._col, p._row + 1);

				Animate(reelSymbol, initialPositions[i], 0.5f, Vector3.one, delegate() {
					HelperMethods.ChangeLayer(reelSymbol.gameObject, Layers.symbolsLayerMask);
				});
			}

			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Tweens the symbol's world position with ease-out and, separately, its icon's local scale
	/// over the same duration. The callback fires when the position tween completes, and a missing
	/// icon is simply not scaled.
	/// </summary>
	public void Animate(SlotReelSymbol symbol, Vector3 finalPos, float duration, Vector3 scale, System.Action callback) {
		HOTween.To(symbol._t, duration,
				   new TweenParms().Prop("position", finalPos).Ease(EaseType.EaseOutQuad).OnComplete(delegate() { if (callback != null) callback(); })
		);
		if (symbol._symbolIcon != null) {
			HOTween.To(symbol._symbolIcon._t, duration, new TweenParms().Prop("localScale", scale));
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

//rules:
//paying coins on left and right reels (5/1), both reels have same coins, kwartost coins fill the reels
//on reel per line, can span between same reels, can span more than one coin. do not need to be row adjacent!
//4/4 on left and right reels = award
//coins position do not need to match on left/right reels
//in this 4/4 example, 4 kwartos will occupy the empty slots on left and right reels

public class CustomCoinRewards : CustomMechanics {
	/// <summary>
	/// Ties a coin symbol to the one reel where it counts; a reel can have several entries.
	/// </summary>
	[Serializable]
	public class SymbolEntry {
		public SymbolValue _symbol;
		public int _reelId;
	}

	/// <summary>
	/// A multiplier put into the shuffle bag _quantity times, so its odds follow its share of the
	/// total quantity.
	/// </summary>
	[Serializable]
	public class Weight {
		public int _quantity;
		public int _multiplier;
	}

	public class SymbolPosition {
		public int _row = -1;
		public int _col = -1;
	}
	
	public bool _triggered {
		get;
		private set;
	}

	public double _winAmount {
		get;
		private set;
	}

	public List<SymbolPosition> _symbolPositions {
		get;
		private set;
	}

	[JsonSerialize()]
	public List<SymbolEntry> _symbols;

	[JsonSerialize()]
	public List<Weight> _weights;

	private URandom.ShuffleBagCollection<int> _weightsBag = null;
	
	protected override void Init() {
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;

		CustomOverlaySymbols overlayMechanics = _model.GetCustomMechanics<CustomOverlaySymbols>();
		if (overlayMechanics != null) {
			overlayMechanics.ShouldPlaceOverlaySymbols += ShouldPlaceOverlaySymbols;
		}
	}

	private void InitWeightsBag() {
		var rnd = _model._brain._secureRnd._rand;
		_weightsBag = new URandom.ShuffleBagCollection<int>(rnd);
		foreach (Weight w in _weights) {
			_weightsBag.Add(w._multiplier, w._quantity);
		}
	}

	public override void Unload() {
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;

		CustomOverlaySymbols overlayMechanics = _model.GetCustomMechanics<CustomOverlaySymbols>();
		if (overlayMechanics != null) {
			overlayMechanics.ShouldPlaceOverlaySymbols -= ShouldPlaceOverlaySymbols;
		}
	}

	//look at the current rules, decide whether to award coins and how many
	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary) {
		// The bag is rebuilt every spin, so draws never run down across spins and each spin draws
		// from the full weights.
		InitWeightsBag();

		//default
		_triggered = false;
		_symbolPositions = new List<SymbolPosition>();
		bool didHitAllSymbols = false;
		List<SymbolPosition> positions = new List<SymbolPosition>();

		//only in fs
		if (_model._isFreeSpinning) {
			didHitAllSymbols = true;

			// Coins only pay during free spins; outside them didHitAllSymbols stays false and
			// nothing triggers.
			var finalBoard = _model._symbolCollectionManagerModel._finalBoard;

			for (int i = 0; i < _model._reels.Length; i++) {
				//loop all symbol collections - assuming that every symbol id will be present in each collection.
				bool didFindSymbol = false;
				bool didFindConfigForReel = false;
				
				for (int j = 0; j < _symbols.Count; j++) {
					SymbolEntry e = _symbols[j];
					if (e._reelId != i) {
						continue;
					}

					didFindConfigForReel = true;

					for (int k = 0; k < _model._reels[i]._numSymbolsVisible; k++) {
						var symbol = finalBoard[i,k];

						if (symbol._symbolValue == e._symbol) {
							//found 
							positions.Add(new SymbolPosition { _col = i, _row = k });
							didFindSymbol = true;
						}
					}
				}

				// A reel with no config entry is ignored; a configured reel with none of its coins
				// visible cancels the award.
				if (!didFindSymbol && didFindConfigForReel) {
					didHitAllSymbols = false;
				}
			}
		}

		// Every matching cell on the configured reels is kept, so one reel can add several
		// positions.
		if (didHitAllSymbols) {
			_triggered = true;
			foreach (SymbolPosition sp in positions) {
				_symbolPositions.Add(sp);
			}
		}

		if (_triggered) {
			// Example: a drawn multiplier of 5 with a last bet of 20 adds 100 to the total payout.
			int wonMultiplier = _weightsBag.Next();
			_winAmount = wonMultiplier * _model._lastBetAmount;
			summary._totalPayout += _winAmount;

			if (!SlotMachine.instance._simulatorRunning) {
				FC.Debug.LogFormat("CustomCoinRewards: you won x{0:N0} {1:N0}", wonMultiplier, _winAmount);
			}
		}
	}

	/// <summary>
	/// Called for each overlay cell; returning false keeps a winning coin visible instead of
	/// covering it.
	/// </summary>
	private bool ShouldPlaceOverlaySymbols(int x, int y) {
		if (_triggered) {
			//if we have a winning symbol, do not fill that place with an overlay
			for (int i = 0; i < _symbolPositions.Count; i++) {
				SymbolPosition e = _symbolPositions[i];
				if (e._col == x && e._row == y) {
					if (!SlotMachine.instance._simulatorRunning) {
						FC.Debug.LogWarningFormat("not placing {0} {1}", x, y);
					}
					return false;
				}
			}
		}

		return true;
	}
}

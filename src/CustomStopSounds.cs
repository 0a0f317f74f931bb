/*
 * Plays configured sounds in place of the slot machine's default per-symbol stop sounds, at three
 * moments: when a reel bounces back, when a reel stops, or when a spin's winning paylines contain
 * a configured symbol. Awake gathers the distinct symbols of the entries, and
 * ShouldPlayDefaultSymbolStopSounds then mutes the default sound for those symbols. On each bounce
 * back that is not a quick stop, AccumulateSymbols updates running symbol tallies, which reset at
 * reel 0, and TryPlaySound picks an entry. Reel-stop sounds reuse the tallies last gathered on
 * bounce back. A quick stop instead plays a three-scatter or three-bonus sound, chosen from the
 * spin summary.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomStopSounds : MonoBehaviour
{
	public enum SoundEvent
	{
		/// <summary>
		/// Matched per reel in TryPlaySound, from OnReelStop.
		/// </summary>
		OnReelStop,
		OnBounceBack,
		/// <summary>
		/// Not tied to a reel: matched against payline result symbols in
		/// OnAfterSpinResultCalculation.
		/// </summary>
		OnStopAndWin
	}

	[System.Serializable]
	public class CustomStopSound
	{
		public SymbolValue _symbol;
		public FCSoundClip _sound;
		public SoundEvent _event;
		/// <summary>
		/// When set, the entry matches only if every visible row of the reel shows _symbol.
		/// </summary>
		public bool _wholeReel = false;
		public bool _freeSpinsOnly=false;
		/// <summary>
		/// Null or empty means the entry applies to any reel.
		/// </summary>
		public List<int> _reels;
		/// <summary>
		/// -1 matches any tally; otherwise the running tally of _symbol across reels bounced so
		/// far, this reel included, must equal it exactly.
		/// </summary>
		public int _count =-1;
	};

	/// <summary>
	/// In TryPlaySound the first matching entry in array order wins, while in
	/// OnAfterSpinResultCalculation the last matching one does.
	/// </summary>
	public CustomStopSound[] _stopSounds;

	// accumulate symbol data
	private int _scatterSymbolCount;
	/// <summary>
	/// These tallies and _symbolsCount are cleared when reel 0 bounces back and grow with each
	/// later reel.
	/// </summary>
	private int _bonusSymbolCount;
	private int _extraSymbolCount;
	private Dictionary<SymbolValue, int> _symbolsCount = new Dictionary<SymbolValue, int>();

	public bool _stopSuspenseOn3Scatters = true;
	public bool _stopSuspenseOn3Bonus = true;
	public bool _stopSuspenseOn3Extra = true;

	private List<SymbolValue> _symbolValues;	// this is a list of symbols we want to override the default stop sound

	private SlotMachine _slotMachine;

	private void Awake()
	{
		_slotMachine = SlotMachine.instance;

		// initialize symbol list
		_symbolValues = new List<SymbolValue>();
		foreach(CustomStopSound cs in _stopSounds)
		{
			if(!_symbolValues.Contains(cs._symbol))
				_symbolValues.Add(cs._symbol);
		}

		_slotMachine.OnReelStop += OnReelStop;
		_slotMachine.OnReelBounceBack += OnBounceBack;
		_slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
		_slotMachine.ShouldPlayDefaultSymbolStopSounds += ShouldPlayDefaultSymbolStopSounds;
	}

	private void OnDestroy()
	{
		_slotMachine.OnReelStop -= OnReelStop;
		_slotMachine.OnReelBounceBack -= OnBounceBack;
		_slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
		_slotMachine.ShouldPlayDefaultSymbolStopSounds -= ShouldPlayDefaultSymbolStopSounds;
	}

	/// <summary>
	/// Returns false for any symbol that has at least one entry, whatever its event or conditions,
	/// so the default sound stays muted even when no entry matches.
	/// </summary>
	private bool ShouldPlayDefaultSymbolStopSounds(SymbolValue symbol)
	{
		return !_symbolValues.Contains(symbol);
	}

	private void OnBounceBack(int reelId)
	{
		// Quick stops skip both the tally update and bounce sounds, so the tallies keep the
		// previous spin's values.
		if(!_slotMachine._didQuickStop)
		{
			AccumulateSymbols(reelId, SoundEvent.OnBounceBack);
			TryPlaySound(reelId, SoundEvent.OnBounceBack);
		}
	}

	private void OnReelStop(int reelId)
	{
		if(!_slotMachine._didQuickStop)
		{
			TryPlaySound(reelId, SoundEvent.OnReelStop);
		}
		else
		{
			// Quick stop ignores the board and uses only entries with _count 3, whatever their
			// event; if both free spins and minigame plays were awarded, the bonus sound replaces
			// the scatter one because it is checked second.
			FCSoundClip sound = null;

			// quick stop show bonus
			if(_slotMachine._model._currentSpinResultSummary._freeSpins > 0)
			{
				for(int i=0;i<_stopSounds.Length;i++)
				{
					if(_stopSounds[i]._symbol == SymbolValue.Hi_Scatter && _stopSounds[i]._count == 3)
					{
						sound = _stopSounds[i]._sound;
						break;
					}
				}
			}

			// quick stop show bonus
			if(_slotMachine._model._currentSpinResultSummary._minigamePlays > 0)
			{
				for(int i=0;i<_stopSounds.Length;i++)
				{
					if(_stopSounds[i]._symbol == SymbolValue.Hi_Bonus && _stopSounds[i]._count == 3)
					{
						sound = _stopSounds[i]._sound;
						break;
					}
				}
			}

			if(sound != null)
			{
				AudioPlayer.instance.PlaySoundEffect(sound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}
		}
	}

	private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
	{
		// No payline results means no win sound.
		if(results.Count == 0)
		{
			return;
		}

		FCSoundClip sound = null;

		// The inner break stops at the first result with a matching symbol, but the outer loop
		// continues, so the last OnStopAndWin entry that matches decides the single sound played.
		for(int i=0, l=_stopSounds.Length; i<l; i++)
		{
			if(_stopSounds[i]._event != SoundEvent.OnStopAndWin)
			{
				continue;
			}

			for(int j=0; j<results.Count; j++)
			{
				if(_stopSounds[i]._symbol == results[j]._symbol)
				{
					sound = _stopSounds[i]._sound;
					break;
				}
			}
		}

		if(sound != null)
		{
			AudioPlayer.instance.PlaySoundEffect(sound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		}
	}

	private void AccumulateSymbols(int reelId, SoundEvent ev)
	{
		// special meanings for Scatter and Bonus
		if(ev != SoundEvent.OnBounceBack)
		{
			return;
		}

		SlotReelDistance reel = _slotMachine._reels[reelId];

		// Reel 0 starts a new spin's tally, so the counts are only right if reel 0 bounces before
		// the others.
		if(reelId == 0)
		{
			_scatterSymbolCount = 0;
			_bonusSymbolCount = 0;
			_extraSymbolCount = 0;
			_symbolsCount.Clear();
		}

		for(int row=0;row<reel._model._numSymbolsVisible;row++)
		{
			SymbolValue symbolValue = _slotMachine.GetFinalBoardSymbolData(reelId, row)._symbolValue;
			if(!_symbolsCount.ContainsKey(symbolValue))
			{
				_symbolsCount.Add(symbolValue, 0);
			}
			_symbolsCount[symbolValue]++;

			if(symbolValue == SymbolValue.Hi_Scatter)
				_scatterSymbolCount++;
			if(symbolValue == SymbolValue.Hi_Bonus)
				_bonusSymbolCount++;
			// Skipping None keeps empty or undefined symbols from counting as extra suspense
			// symbols.
			if(_slotMachine._themeConfig._extraSuspenseSymbol != SymbolValue.None &&
			   symbolValue == _slotMachine._themeConfig._extraSuspenseSymbol )
			{
				_extraSymbolCount++;
			}
		}
	}

	private void TryPlaySound(int reelId, SoundEvent ev)
	{
		SlotReelDistance reel = _slotMachine._reels[reelId];
		FCSoundClip eventSound = null;
		int row;
		int numSymbolsVisible = reel._model._numSymbolsVisible;	// probably 3

		// first check for "wholeReel" sounds, that play when any symbol with a count is shown
		foreach(CustomStopSound stopSound in _stopSounds)
		{
			// First pass: whole-reel entries only; a match ends the search and skips the per-row
			// pass.
			if(stopSound._event != ev)
				continue;
			if(!stopSound._wholeReel)
			{
				continue;
			}
			if(stopSound._freeSpinsOnly && !_slotMachine._model._isFreeSpinning)
			{
				continue;
			}
			if(stopSound._reels != null && stopSound._reels.Count > 0 && !stopSound._reels.Contains(reelId))
			{
				continue;
			}

			// check this is the only symbol
			bool all = true;
			for( row = 0; row < numSymbolsVisible; row++)
			{
				SymbolSpriteData sd = _slotMachine.GetFinalBoardSymbolData(reelId, row);
				if( stopSound._symbol != sd._symbolValue )
				{
					all = false;
					break;
				}
			}

			if(all)
			{
				eventSound = stopSound._sound;
				break;
			}
		}

		// if we didn't find a "whole reel" sound, check non whole reel
		if(eventSound == null)
		{
			// check each symbol for a sound for stopping.  The quick stop uses the stop event
			for(row=0; row < numSymbolsVisible; row++)
			{
				// Second pass: each row takes its first matching entry, and later rows overwrite
				// earlier ones, so the lowest matching row decides.
				SymbolValue symVal = _slotMachine.GetFinalBoardSymbolData(reelId, row)._symbolValue;

				foreach(CustomStopSound stopSound in _stopSounds)
				{
					if( stopSound._event != ev )
						continue;

					if( stopSound._symbol != symVal )
						continue;

					if(stopSound._wholeReel)
						continue;

					if(stopSound._freeSpinsOnly && !_slotMachine._model._isFreeSpinning)
					{
						continue;
					}

					if(stopSound._reels != null && stopSound._reels.Count > 0 && !stopSound._reels.Contains(reelId))
					{
						continue;
					}

					// Example: scatters land on reels 0, 1 and 3; when reel 3 bounces the tally is
					// 3, so an entry with _count 3 fires there.
					if(stopSound._count == -1 || stopSound._count == _symbolsCount[ symVal ])
					{
						eventSound = stopSound._sound;
						if( stopSound._symbol == SymbolValue.Hi_Bonus || stopSound._symbol == SymbolValue.Hi_Scatter )
						{
							// don't play stop sound if this is the last reel and only two such symbols have landed
							if( _symbolsCount[ symVal ] == 2 && reelId == _slotMachine._model._numReels-1 )
							{
								eventSound = null;
							}
						}

						break;
					}
				}
			}
		}

		// play the sound
		if(eventSound != null)
		{
			AudioPlayer.instance.PlaySoundEffect(eventSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		}

		// on reel stop end the "suspense"
		if(_stopSuspenseOn3Scatters || _stopSuspenseOn3Bonus || _stopSuspenseOn3Extra )
		{
			if( ev == SoundEvent.OnReelStop )
			{
				if( _scatterSymbolCount >= 3 || _bonusSymbolCount >= 3 || _extraSymbolCount >= 3 )
				{
					_slotMachine.StopSuspenseSound(0.05f);
				}
			}
		}
	}
}

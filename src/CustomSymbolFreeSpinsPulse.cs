/*
 * Gives sound and motion feedback for CustomSymbolFreeSpins. A land sound plays as a reel holding
 * qualifying symbols stops. While reel stopping blocks, qualifying symbols pulse row by row: each
 * is raised, scaled up and back down. Every animated symbol is stored with its original local
 * position in _animatedSymbols until OnPayout restores its layer and position. All checks read the
 * mechanic's runtime lists, so the mechanic must have processed the spin before the reels stop.
 */
using UnityEngine;
using System.Linq;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;
using System.Collections;

public class CustomSymbolFreeSpinsPulse : MonoBehaviour
{
	public FCSoundClip _landSound;
	public FCSoundClip _pulseSound;

	CustomSymbolFreeSpins _symbolFreeSpins;
	SlotMachine _slotMachine;
	SymbolValue _symbol;

	/// <summary>
	/// Duration of each half of a pulse: 0.15s up and 0.15s down, while rows start 0.15s apart, so
	/// neighbouring rows overlap.
	/// </summary>
	float _animationLength = 0.15f;

	List<int> _winningReels = new List<int>();
	List<KeyValuePair<SlotReelSymbol, Vector3>> _animatedSymbols = new List<KeyValuePair<SlotReelSymbol, Vector3>>();

	private void Awake()
	{
		_slotMachine = SlotMachine.instance;
		_symbolFreeSpins = _slotMachine._model.GetCustomMechanics<CustomSymbolFreeSpins>();
		if (_symbolFreeSpins == null)
		{
			// Returning here leaves no event subscribed, so none of the handlers run.
			FC.Debug.LogError("Custom symbol free spin mechanic not found.");
			return;
		}
		_symbol = _symbolFreeSpins._symbol;

		_slotMachine.OnReelStop += OnReelStop;
		_slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
		_slotMachine.OnPayout += OnPayout;
	}

	private void OnReelStop(int reelId)
	{
		// _reelPositions has one entry per qualifying symbol, so Contains just asks whether this
		// reel qualified.
		if (_symbolFreeSpins._reelPositions.Contains(reelId) && _landSound._audioClip != null)
		{
			AudioPlayer.instance.PlaySoundEffect(_landSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		}
	}

	/// <summary>
	/// Runs as a coroutine; each yield delays the next row until the current row's pulse has
	/// peaked.
	/// </summary>
	private IEnumerator OnReelsStopBlocking()
	{
		_winningReels.Clear();

		if (_symbolFreeSpins._triggered)
		{
			for (int i = 0; i < _symbolFreeSpins._reelPositions.Count; i++)
			{
				// Collapses per-symbol reel entries into distinct reels.
				if (!_winningReels.Contains(_symbolFreeSpins._reelPositions[i]))
				{
					_winningReels.Add(_symbolFreeSpins._reelPositions[i]);
				}
			}

			if (_pulseSound._audioClip != null)
			{
				AudioPlayer.instance.PlaySoundEffect(_pulseSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}

			// Row count is taken from reel 0 and applied to every winning reel.
			int numSymbolsPerReel = _slotMachine._reels[0]._symbolsFromTopToBottom.Length;
			for (int row = 0; row < numSymbolsPerReel; row++)
			{
				bool animatingThisRow = false;
				for (int i = 0; i < _winningReels.Count; i++)
				{
					int reelId = _winningReels[i];
					SlotReelSymbol symbol = _slotMachine._reels[reelId]._symbolsFromTopToBottom[row];
					if (symbol._symbolValue == _symbol)
					{
						animatingThisRow = true;

						// change layer to the reels overlay for each winning symbol, reset below
						HelperMethods.ChangeLayer(symbol.gameObject, Layers.reelsOverlay);

						Vector3 originalPos = symbol._t.localPosition;
						// The original local position is saved before the offset so OnPayout can
						// undo it.
						symbol._t.Translate(0, 0, -170);

						HOTween.To(symbol._t, _animationLength, new TweenParms()
							.Prop("localScale", new Vector3(1.5f, 1.5f, 1.5f))
							.Ease(EaseType.EaseOutQuint));

						HOTween.To(symbol._t, _animationLength, new TweenParms()
							.Prop("localScale", new Vector3(1f, 1f, 1f))
							.Ease(EaseType.EaseInQuint)
							.Delay(_animationLength));

						_animatedSymbols.Add(new KeyValuePair<SlotReelSymbol, Vector3>(symbol, originalPos));
					}
				}
				if (animatingThisRow)
				{
					// Only rows with a pulsing symbol wait; symbols in rows 0 and 2 give two
					// waits, for 0.3s in all.
					yield return new WaitForSeconds(_animationLength);
				}
			}
		}
	}

	private void ResetSymbol(SlotReelSymbol symbol, Vector3 originalPosition)
	{
		HelperMethods.ChangeLayer(symbol.gameObject, Layers.symbols);
		symbol._t.localPosition = originalPosition;
	}

	private void OnPayout()
	{
		if (_animatedSymbols.Count > 0)
		{
			for (int i = 0; i < _animatedSymbols.Count; i++)
			{
				ResetSymbol(_animatedSymbols[i].Key, _animatedSymbols[i].Value);
			}
			// Cleared so the next spin's animated symbols are not reset twice.
			_animatedSymbols.Clear();
		}
	}

	private void OnDestroy()
	{
		_slotMachine.OnReelStop -= OnReelStop;
		_slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
		_slotMachine.OnPayout -= OnPayout;
	}
}

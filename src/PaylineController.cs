using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the winning lines of a spin: one line at a time, in a colour of its own, with highlights
/// over the symbols that won, each shown for the machine's payline time with _NUM_PULSES flashes.
/// After the first pass over the lines the done-showing callbacks run; a looping show goes round
/// again until it is hidden or told to stop after the current pass. The drawing of the line itself is
/// up to the subclass (a mesh or a spline).
/// </summary>
public abstract class PaylineController : MonoBehaviour
{
	public static PaylineController instance;

	public const float _PAYLINE_WIDTH = 8f;
	public const float _PAYLINE_CHANGE_ANIMATION_TIME = 0.25f;

	/// <summary>
	/// The colours lines take in turn, unless the theme gives its own.
	/// </summary>
	static readonly Color[] PAYLINE_COLORS =
	{
		new Color(1f, 0.85f, 0.1f),
		new Color(1f, 0.25f, 0.2f),
		new Color(0.3f, 0.9f, 0.3f),
		new Color(0.25f, 0.65f, 1f),
		new Color(0.9f, 0.35f, 0.95f),
		new Color(1f, 0.55f, 0.1f),
		new Color(0.3f, 0.95f, 0.9f),
	};

	public Material _symbolHighlightMat;

	[System.NonSerialized]
	public int _NUM_PULSES = 2;
	[System.NonSerialized]
	public int _NUM_REELS = 5;
	[System.NonSerialized]
	public List<SymbolHighlight> _symbolHighlights = new List<SymbolHighlight>();
	[System.NonSerialized]
	public Transform _t;

	protected bool _isPaylineShown;
	protected bool _arePaylinesShown;
	protected bool _animatingVertChange;
	protected Color _lastColor;
	protected Color _targetColor;
	protected float _originalZ;

	class DoneCallback
	{
		public Action _callback;
		public bool _once;
	}

	List<DoneCallback> _doneCallbacks = new List<DoneCallback>();
	bool _stopAfterThisPass;

	protected virtual void Awake()
	{
		_t = transform;
		_originalZ = _t.localPosition.z;
	}

	#region Drawing, for the subclasses
	/// <summary>
	/// Prepares the drawing of a line before it is shown.
	/// </summary>
	protected virtual void CreatePayline(PaylineSymbolPositions payline)
	{
	}

	/// <summary>
	/// Draws a line of symbols in a row in _targetColor; firstItem is true for the first line of a
	/// show, index is the line's place in it.
	/// </summary>
	protected abstract void ShowInARowMatchPayline(PaylineSymbolPositions payline, bool firstItem, int index);

	/// <summary>
	/// Draws a scatter win (symbols anywhere on the board); the highlights alone show it unless a
	/// subclass draws more.
	/// </summary>
	protected virtual void ShowScatterMatchPayline(PaylineSymbolPositions payline)
	{
	}

	protected abstract void ShowPayline();

	protected virtual void HidePayline()
	{
		_isPaylineShown = false;
		_animatingVertChange = false;
		foreach (SymbolHighlight highlight in _symbolHighlights)
		{
			highlight.Hide();
		}
	}

	/// <summary>
	/// Makes one more symbol highlight.
	/// </summary>
	protected virtual void CreateHighlight()
	{
		var go = new GameObject("symbol highlight " + _symbolHighlights.Count);
		go.transform.SetParent(_t, false);
		go.layer = gameObject.layer;
		SymbolHighlight highlight = go.AddComponent<SymbolHighlight>();
		highlight._animSprite = go.AddComponent<tk2dSpriteAnimator>();
		_symbolHighlights.Add(highlight);
	}
	#endregion

	/// <summary>
	/// Makes enough symbol highlights for every cell of the loaded machine, all hidden.
	/// </summary>
	public virtual void SetupSymbolHighlightSprites()
	{
		SlotMachineModel model = SlotMachine.instance._model;
		int cells = model._numReels * model._reels[0]._numSymbolsVisible;
		while (_symbolHighlights.Count < cells)
		{
			CreateHighlight();
		}
		foreach (SymbolHighlight highlight in _symbolHighlights)
		{
			highlight.Hide();
		}
	}

	/// <summary>
	/// Shows the results that have a line to show (paying lines in a row, and scatter wins when the
	/// theme highlights them). With showAllFirst every line is first drawn in quick turn. The
	/// done-showing callbacks run after the first pass when notifyWhenDone; with loop the lines keep
	/// showing until hidden.
	/// </summary>
	public void ShowPaylineResults(List<PaylineResult> results, bool showAllFirst, bool notifyWhenDone = false, bool loop = false)
	{
		Hide();
		_NUM_REELS = SlotMachine.instance._model._numReels;
		_stopAfterThisPass = false;

		var lines = new List<PaylineSymbolPositions>();
		foreach (PaylineResult result in results)
		{
			bool inARow = result._match == PaylineResultMatchType.InARow && result._showPayline && result._symbolPositions != null;
			bool scatter = result._match == PaylineResultMatchType.Scatter && result._symbolPositions != null && result._reelPositions != null
				&& SlotMachine.instance._themeConfig._highlightScatterPaylines;
			if (inARow || scatter)
			{
				var payline = new PaylineSymbolPositions(result);
				if (inARow)
				{
					CreatePayline(payline);
				}
				lines.Add(payline);
			}
		}

		StartCoroutine(ShowPaylinesCor(lines, showAllFirst, notifyWhenDone, loop));
	}

	IEnumerator ShowPaylinesCor(List<PaylineSymbolPositions> lines, bool showAllFirst, bool notifyWhenDone, bool loop)
	{
		if (lines.Count == 0)
		{
			if (notifyWhenDone)
			{
				CallDoneCallbacks();
			}
			yield break;
		}

		if (showAllFirst && lines.Count > 1)
		{
			_arePaylinesShown = true;
			for (int i = 0; i < lines.Count; i++)
			{
				ShowLine(lines[i], i == 0, i);
				yield return new WaitForSeconds(_PAYLINE_CHANGE_ANIMATION_TIME);
			}
			_arePaylinesShown = false;
		}

		int pass = 0;
		do
		{
			for (int i = 0; i < lines.Count; i++)
			{
				ShowLine(lines[i], pass == 0 && i == 0 && !showAllFirst, i);
				// The info bar tells what the line shown pays.
				InformationMessages.instance.ShowPayline(lines[i]._paylineResult);
				int pulses = Mathf.Max(_NUM_PULSES, 1);
				float pulseTime = SlotMachine._paylineAnimTime / pulses;
				for (int p = 0; p < pulses; p++)
				{
					FlashHighlights();
					yield return new WaitForSeconds(pulseTime);
				}
			}
			pass++;
			if (pass == 1 && notifyWhenDone)
			{
				CallDoneCallbacks();
			}
		}
		while (loop && !_stopAfterThisPass);

		HidePayline();
	}

	void ShowLine(PaylineSymbolPositions payline, bool firstItem, int index)
	{
		PlaceHighlights(payline);
		_targetColor = GetLineColor(index);
		if (payline._paylineResult._match == PaylineResultMatchType.InARow)
		{
			ShowInARowMatchPayline(payline, firstItem, index);
		}
		else
		{
			ShowScatterMatchPayline(payline);
		}
		_isPaylineShown = true;
	}

	/// <summary>
	/// Puts highlights over the symbols that won: the matched run of a line, every symbol of a
	/// scatter win.
	/// </summary>
	void PlaceHighlights(PaylineSymbolPositions payline)
	{
		foreach (SymbolHighlight highlight in _symbolHighlights)
		{
			highlight.Hide();
		}

		PaylineResult result = payline._paylineResult;
		int first = 0;
		int count = payline._symbols.Length;
		if (result._match == PaylineResultMatchType.InARow)
		{
			first = result._matchPositionStart;
			count = Mathf.Min(result._count, payline._symbols.Length - first);
		}

		Vector3[,] positions = SlotMachine.instance._symbolPositions;
		for (int i = 0; i < count && i < _symbolHighlights.Count; i++)
		{
			int idx = first + i;
			int reel = result._reelPositions != null ? result._reelPositions[idx] : idx;
			_symbolHighlights[i].Show(positions[reel, payline._symbols[idx]]);
		}
	}

	void FlashHighlights()
	{
		foreach (SymbolHighlight highlight in _symbolHighlights)
		{
			if (highlight.enabled)
			{
				highlight.FlashColor();
			}
		}
	}

	Color GetLineColor(int index)
	{
		SlotMachineThemeConfig theme = SlotMachine.instance._themeConfig;
		if (theme._useCustomPaylinesColor)
		{
			return theme._customPaylinesColor;
		}
		return PAYLINE_COLORS[index % PAYLINE_COLORS.Length];
	}

	/// <summary>
	/// Hides the line and the highlights and ends the show.
	/// </summary>
	public void Hide()
	{
		StopAllCoroutines();
		_arePaylinesShown = false;
		HidePayline();
	}

	/// <summary>
	/// A looping show ends after the pass it is in.
	/// </summary>
	public void StopAfterNextAnimFinishes()
	{
		_stopAfterThisPass = true;
	}

	/// <summary>
	/// Sets the depth the lines are drawn at; with no depth given, the one the controller started at.
	/// </summary>
	public void SetZ(float z = float.NaN)
	{
		Vector3 pos = _t.localPosition;
		pos.z = float.IsNaN(z) ? _originalZ : z;
		_t.localPosition = pos;
	}

	/// <summary>
	/// Adds a callback for when a show has been through its lines once (once: only the next time).
	/// A callback already added is not added again.
	/// </summary>
	public void AddDoneShowingResultsCallback(Action callback, bool once)
	{
		foreach (DoneCallback done in _doneCallbacks)
		{
			if (done._callback == callback)
			{
				done._once = once;
				return;
			}
		}
		_doneCallbacks.Add(new DoneCallback { _callback = callback, _once = once });
	}

	public void RemoveDoneShowingResultsCallback(Action callback)
	{
		_doneCallbacks.RemoveAll(done => done._callback == callback);
	}

	void CallDoneCallbacks()
	{
		foreach (DoneCallback done in _doneCallbacks.ToArray())
		{
			if (done._once)
			{
				_doneCallbacks.Remove(done);
			}
			done._callback();
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The view of one reel. Its cell holders sit in slots one symbol height apart: slot 0 above the
/// window, the visible rows, and one slot below it. Moving the reel shifts the holders down (or up);
/// each time they pass a whole symbol, the holder that left the bottom is moved to the top and shows
/// the next symbol (a "cycle"), so the reel moves by distance: a spin is a plan of how many symbols
/// the reel travels over time, built from the machine's spin config (breath up, acceleration, steady
/// spin, deceleration, bounce back).
/// <para>The last cells a spin brings in are the model's final board (cell below the window, rows
/// from the bottom up, cell above the window), so the reel lands on it; with designer reel strips the
/// strip position moves with every cycle and ends on the stop the board was drawn from. The reel
/// reports _reelBounceBack when it lands and _reelHasStopped when the bounce ends.</para>
/// </summary>
public class SlotReelDistance : MonoBehaviour
{
	/// <summary>
	/// The reels that show the theme's help symbols when a theme is entered.
	/// </summary>
	public static int[] REELS_WITH_HELP_SYMBOL = new int[] { 0, 2, 4 };

	enum State
	{
		Idle,
		Spinning,
		Bouncing,
		Dragging,
		DragReturn,
	}

	/// <summary>
	/// One part of a move: over its duration, u going 0..1 gives the distance travelled (in symbols).
	/// </summary>
	class Segment
	{
		public float _duration;
		public Func<float, float> _distance;
		public bool _isBounce;
	}

	public ScrollingSprite _bg;
	public tk2dButton _bgButton;

	[System.NonSerialized]
	public Transform _t;
	[System.NonSerialized]
	public SlotMachine _machine;
	[System.NonSerialized]
	public SymbolCollectionManager _symbolCollection;
	[System.NonSerialized]
	public SymbolCollectionManagerModel _symbolCollectionModel;
	[System.NonSerialized]
	public SlotReelModel _model;
	/// <summary>
	/// The holders in use, from the cell below the window up to the cell above it.
	/// </summary>
	[System.NonSerialized]
	public SlotReelSymbol[] _symbolsList;
	/// <summary>
	/// The holders in use from the top: [0] above the window, [1].. the visible rows, the last one
	/// below the window.
	/// </summary>
	[System.NonSerialized]
	public SlotReelSymbol[] _symbolsFromTopToBottom;
	[System.NonSerialized]
	public bool _isSuspense;
	[System.NonSerialized]
	public bool _firstSuspense;
	/// <summary>
	/// The cycles a spin makes past the landing, while the reel overshoots in its bounce back; the
	/// strip stop is set that many symbols short of the spin's count.
	/// </summary>
	[System.NonSerialized]
	public int _endingDummySymbolsToPass;
	/// <summary>
	/// Per visible row, a symbol drawn over the final board symbol when it comes in (None for none).
	/// </summary>
	[System.NonSerialized]
	public SymbolValue[] _finalOverlaySymbols = new SymbolValue[0];

	public int _reelId
	{
		get { return _model._reelId; }
	}

	public event Action<int> _reelHasStopped;
	public event Action<int> _reelBounceBack;
	/// <summary>
	/// A holder came in at an edge of the reel with a new symbol.
	/// </summary>
	public event Action<int, SlotReelSymbol, SymbolSpriteData> OnCycleSymbol;

	const float CYCLE_TOLERANCE = 0.0001f;

	SlotReelSymbol[] _holders = new SlotReelSymbol[0];
	// Data of the symbols that left at the bottom (and the top), so moving back shows them again.
	List<SymbolSpriteData> _leftBottom = new List<SymbolSpriteData>();
	List<SymbolSpriteData> _leftTop = new List<SymbolSpriteData>();
	State _state = State.Idle;
	float _offset;
	bool _cyclingFinalBoardSymbol;
	bool _suspenseStarted;
	List<Segment> _plan = new List<Segment>();
	int _segment;
	float _segmentTime;
	float _travelled;
	float _dragDistance;
	ReelMask _mask;
	GameObject[] _bonusAnimations = new GameObject[0];
	Dictionary<SlotReelSymbol, GameObject> _bonusAnimationOn = new Dictionary<SlotReelSymbol, GameObject>();
	List<SlotReelSymbol> _idleBonusSymbols = new List<SlotReelSymbol>();
	GameObject _tallSymbol;
	SymbolAnimation _tallSymbolArt;
	List<SlotReelSymbol> _coveredByTallSymbol = new List<SlotReelSymbol>();

	void Awake()
	{
		_t = transform;
	}

	#region Setup
	/// <summary>
	/// Makes the holders, as many as the tallest reel needs.
	/// </summary>
	public void CreateSymbols(SlotReelSymbol symbolPrefab)
	{
		_holders = new SlotReelSymbol[SlotReelModel.NUM_MAX_SYMBOLS];
		for (int i = 0; i < _holders.Length; i++)
		{
			SlotReelSymbol symbol = Instantiate(symbolPrefab) as SlotReelSymbol;
			symbol.name = "symbol " + i;
			symbol._t.SetParent(_t, false);
			symbol.gameObject.layer = gameObject.layer;
			_holders[i] = symbol;
		}
		_symbolsFromTopToBottom = new SlotReelSymbol[0];
		_symbolsList = new SlotReelSymbol[0];
	}

	/// <summary>
	/// Lays the reel out for a theme: its place among the reels, the holders its rows need in their
	/// slots, and its background button in the machine's list.
	/// </summary>
	public void PositionReelAndSymbols(SlotReelModel reelModel)
	{
		_model = reelModel;
		int numSymbols = _model._numSymbols;

		float x = (_model._reelId - (_machine._model._numReels - 1) / 2f) * _machine.GetReelWidth();
		_t.localPosition = new Vector3(x, 0f, 0f);

		_symbolsFromTopToBottom = new SlotReelSymbol[numSymbols];
		_symbolsList = new SlotReelSymbol[numSymbols];
		for (int i = 0; i < _holders.Length; i++)
		{
			_holders[i].gameObject.SetActive(i < numSymbols);
			if (i < numSymbols)
			{
				_symbolsFromTopToBottom[i] = _holders[i];
			}
		}
		_finalOverlaySymbols = new SymbolValue[_model._numSymbolsVisible];
		_offset = 0f;
		_leftBottom.Clear();
		_leftTop.Clear();
		_state = State.Idle;
		UpdateHolderPositions();

		_machine._uiManagerSlotMachine._reelBgButtons[_model._reelId] = _bgButton;
	}

	/// <summary>
	/// The mask the reel's symbols are drawn through, sized to the visible rows.
	/// </summary>
	public void CreateReelMask(float width, float height)
	{
		if (_mask == null)
		{
			_mask = new GameObject("reel mask").AddComponent<ReelMask>();
			_mask.transform.SetParent(_t, false);
			_mask.gameObject.layer = gameObject.layer;
		}
		_mask.SetSize(width, height);
	}

	/// <summary>
	/// The holders of the visible rows, top row first.
	/// </summary>
	public SlotReelSymbol[] GetVisibleSymbolHolders()
	{
		var visible = new SlotReelSymbol[_model._numSymbolsVisible];
		Array.Copy(_symbolsFromTopToBottom, 1, visible, 0, visible.Length);
		return visible;
	}

	/// <summary>
	/// Fills the reel with symbols for a newly entered theme. With designer strips the reel is put on
	/// its strip; on the help reels, at a stop that shows the theme's help symbol.
	/// </summary>
	public void SeedReelSymbols()
	{
		SlotMachineThemeConfig theme = _machine._themeConfig;
		_leftBottom.Clear();
		_leftTop.Clear();
		_offset = 0f;
		_state = State.Idle;

		if (theme._useSlotDesignerTuning)
		{
			SymbolValue helpSymbol = SymbolValue.None;
			int helpIndex = Array.IndexOf(REELS_WITH_HELP_SYMBOL, _reelId);
			if (helpIndex >= 0 && theme._helpScreenSymbols != null && theme._helpScreenSymbols.Length > 0)
			{
				helpSymbol = theme._helpScreenSymbols[helpIndex % theme._helpScreenSymbols.Length];
			}

			SlotMachineSpinResolverModel resolver = _machine._spinResolver;
			_symbolCollectionModel.LoadSymbolCollectionFromSlotDesignerReelData(Brain.instance._secureRnd,
				resolver._reelsOrder[_reelId], resolver._reelsOrderWeights[_reelId],
				resolver._reelsOrderFreeSpins[_reelId], resolver._reelsOrderFreeSpinsWeights[_reelId],
				_reelId, theme._tallSymbolHeight, helpSymbol, theme._helpScreenPositions);

			// From the cell below the window up, each cell is the next symbol coming in at the top.
			for (int i = _symbolsFromTopToBottom.Length - 1; i >= 0; i--)
			{
				_symbolsFromTopToBottom[i].SetSymbol(_symbolCollectionModel.GetNextSymbolSpriteIdSlotDesigner(_reelId));
			}
		}
		else
		{
			// Without strips the reel shows the theme's symbols in their order.
			for (int i = 0; i < _symbolsFromTopToBottom.Length; i++)
			{
				SymbolValue value = theme._symbols[(i + _reelId) % theme._symbols.Length]._value;
				_symbolsFromTopToBottom[i].SetSymbol(_symbolCollectionModel.GetSpriteIdForSymbolId(value));
			}
		}
		UpdateHolderPositions();
	}

	/// <summary>
	/// Makes the pieces for the bonus symbol effect of the theme, one per visible row.
	/// </summary>
	public void CreateBonusSymbolAnimation()
	{
		StopBonusAnimations();
		foreach (GameObject go in _bonusAnimations)
		{
			Destroy(go);
		}
		GameObject prefab = _machine._themeConfig._fxBonusSymbolPrefab;
		_bonusAnimations = new GameObject[prefab != null ? _model._numSymbolsVisible : 0];
		for (int i = 0; i < _bonusAnimations.Length; i++)
		{
			GameObject go = Instantiate(prefab) as GameObject;
			go.name = "bonus symbol fx " + i;
			go.transform.SetParent(_t, false);
			go.SetActive(false);
			_bonusAnimations[i] = go;
		}
	}

	/// <summary>
	/// Makes the holder that draws a landed tall symbol whole, for themes with tall symbols.
	/// </summary>
	public void CreateTallSymbol()
	{
		HideTallSymbol();
		if (_tallSymbol != null)
		{
			Destroy(_tallSymbol);
			_tallSymbol = null;
		}
		if (_machine._themeConfig._useTallSymbols)
		{
			_tallSymbol = new GameObject("tall symbol");
			_tallSymbol.transform.SetParent(_t, false);
			_tallSymbol.layer = gameObject.layer;
		}
	}
	#endregion

	#region Spin
	/// <summary>
	/// Spins the reel for time seconds, bringing in symbolsToPass symbols (the last of them the final
	/// board). keepSpinning is not acted on: the only caller passes false, so the reel always lands.
	/// </summary>
	public void Spin(float time, int symbolsToPass, bool keepSpinning)
	{
		SlotMachineSpinConfig config = _machine._spinConfig;
		_endingDummySymbolsToPass = Mathf.CeilToInt(Mathf.Max(0f, CurveMax(config._bounceBack._curve) * config._bounceBack._symbolsCount));
		int landing = Mathf.Max(symbolsToPass - _endingDummySymbolsToPass, _model._numSymbols);
		_model.symbolsToPass = landing + _endingDummySymbolsToPass;
		_isSuspense = false;
		_firstSuspense = false;
		_suspenseStarted = false;
		_leftTop.Clear();
		HideTallSymbol();

		// Distances are counted from the current slot on, so they stay small.
		_travelled = _offset;
		_plan.Clear();
		float start = _travelled;
		float breathTime = config._breathUp._time;
		if (_state == State.Idle && breathTime > 0)
		{
			AnimationCurve breathCurve = config._breathUp._curve;
			float breathCount = config._breathUp._symbolsCount;
			_plan.Add(new Segment { _duration = breathTime, _distance = u => start + breathCount * breathCurve.Evaluate(u) });
		}
		else
		{
			breathTime = 0f;
		}

		AddTravel(landing, Mathf.Max(time - breathTime, 0.05f), false);

		StartPlan(State.Spinning);
		PlayThemeSound(_machine._themeConfig._reelStart);
	}

	/// <summary>
	/// Stops the spin early: a quick stop brings the final board in at once, otherwise the reel slows
	/// down over its deceleration.
	/// </summary>
	public void StopSpin(bool isSuddenStop)
	{
		if (_state != State.Spinning)
		{
			return;
		}
		SlotMachineSpinConfig config = _machine._spinConfig;
		// The final board must still come in whole, and a quick stop brings nothing else.
		int least = _model._numSymbols + _endingDummySymbolsToPass;
		int most = isSuddenStop ? least : least + Mathf.CeilToInt(config._deceleration._symbolsCount);
		if (_model.symbolsToPass > most || _model.symbolsToPass < least)
		{
			_model.symbolsToPass = most;
			if (_machine._themeConfig._useSlotDesignerTuning)
			{
				_symbolCollectionModel.SetOrderedReelPos(_reelId, _model.symbolsToPass - _endingDummySymbolsToPass);
			}
		}

		_plan.Clear();
		float time = isSuddenStop ? config._timeForSuddenStop : config._deceleration._time;
		AddTravel(_model.symbolsToPass - _endingDummySymbolsToPass, Mathf.Max(time, 0.05f), isSuddenStop);
		StartPlan(State.Spinning);
	}

	/// <summary>
	/// Plans the travel to the landing, cycles whole symbols from now, over time: acceleration,
	/// steady spin and deceleration as the spin config gives them (a quick stop only decelerates),
	/// then the bounce back.
	/// </summary>
	void AddTravel(int cycles, float time, bool isSuddenStop)
	{
		SlotMachineSpinConfig config = _machine._spinConfig;
		float start = _plan.Count > 0 ? _plan[_plan.Count - 1]._distance(1f) : _travelled;
		// The landing is where the holders are back in their slots after that many cycles.
		float end = _travelled - _offset + cycles;
		float total = end - start;

		float accTime = isSuddenStop ? 0f : config._acceleration._time;
		float accCount = isSuddenStop ? 0f : config._acceleration._symbolsCount;
		float decTime = isSuddenStop ? time : config._deceleration._time;
		float decCount = isSuddenStop ? total : config._deceleration._symbolsCount;
		if (accTime + decTime > time || accCount + decCount > total)
		{
			// A short spin keeps the shape of the curves, scaled down to fit.
			float scaleTime = accTime + decTime > time ? time / (accTime + decTime) : 1f;
			float scaleCount = accCount + decCount > total ? total / (accCount + decCount) : 1f;
			accTime *= scaleTime;
			decTime *= scaleTime;
			accCount *= scaleCount;
			decCount *= scaleCount;
		}
		float midTime = time - accTime - decTime;
		float midCount = total - accCount - decCount;

		AnimationCurve accCurve = config._acceleration._curve;
		AnimationCurve midCurve = config._midSpin._curve;
		AnimationCurve decCurve = config._deceleration._curve;
		float accEnd = start + accCount;
		float midEnd = accEnd + midCount;
		if (accTime > 0)
		{
			_plan.Add(new Segment { _duration = accTime, _distance = u => start + accCount * accCurve.Evaluate(u) });
		}
		if (midTime > 0)
		{
			_plan.Add(new Segment { _duration = midTime, _distance = u => accEnd + midCount * midCurve.Evaluate(u) });
		}
		_plan.Add(new Segment { _duration = decTime, _distance = u => midEnd + decCount * decCurve.Evaluate(u) });

		AnimationCurve bounceCurve = config._bounceBack._curve;
		float bounceCount = config._bounceBack._symbolsCount;
		float bounceTime = isSuddenStop ? config._bounceBack._timeSuddenStop : config._bounceBack._time;
		_plan.Add(new Segment { _duration = bounceTime, _isBounce = true, _distance = u => end + bounceCount * bounceCurve.Evaluate(u) });
	}

	void StartPlan(State state)
	{
		_state = state;
		_segment = 0;
		_segmentTime = 0f;
	}

	void Update()
	{
		if (_state == State.Idle || _state == State.Dragging)
		{
			return;
		}

		if (_state == State.Spinning && _isSuspense && !_suspenseStarted && (_reelId == 0 || _machine._reels[_reelId - 1]._state == State.Idle))
		{
			StartSuspense();
		}

		_segmentTime += Time.deltaTime;
		while (_segment < _plan.Count)
		{
			Segment segment = _plan[_segment];
			if (segment._isBounce && _state == State.Spinning)
			{
				// The reel has reached its landing.
				MoveTo(segment._distance(0f));
				_state = State.Bouncing;
				if (_reelBounceBack != null)
				{
					_reelBounceBack(_reelId);
				}
			}
			if (_segmentTime < segment._duration)
			{
				MoveTo(segment._distance(_segmentTime / segment._duration));
				return;
			}
			MoveTo(segment._distance(1f));
			_segmentTime -= segment._duration;
			_segment++;
		}
		FinishPlan();
	}

	void FinishPlan()
	{
		State state = _state;
		_state = State.Idle;
		_plan.Clear();
		// The move ends with the holders exactly in their slots.
		MoveTo(_travelled - _offset);

		if (state == State.DragReturn)
		{
			_machine._spinLockout--;
			return;
		}

		Landed();
	}

	/// <summary>
	/// The spin is over: the rows show the final board, the stop sound plays and the stop is
	/// reported.
	/// </summary>
	void Landed()
	{
		SymbolSpriteData[,] board = _symbolCollectionModel._finalBoard;
		for (int row = 0; row < _model._numSymbolsVisible; row++)
		{
			SlotReelSymbol holder = _symbolsFromTopToBottom[row + 1];
			if (holder._symbolData != board[_reelId, row])
			{
				holder.SetSymbol(board[_reelId, row]);
			}
		}
		for (int i = 0; i < _finalOverlaySymbols.Length; i++)
		{
			_finalOverlaySymbols[i] = SymbolValue.None;
		}
		ShowTallSymbol();

		bool defaultStopSound = true;
		if (_machine.ShouldPlayDefaultSymbolStopSounds != null)
		{
			for (int row = 0; row < _model._numSymbolsVisible; row++)
			{
				defaultStopSound &= _machine.ShouldPlayDefaultSymbolStopSounds(board[_reelId, row]._symbolValue);
			}
		}
		if (defaultStopSound)
		{
			PlayThemeSound(_machine._themeConfig._reelStop);
		}

		if (_reelHasStopped != null)
		{
			_reelHasStopped(_reelId);
		}
	}

	void StartSuspense()
	{
		_suspenseStarted = true;
		if (_machine.OnReelSuspense != null)
		{
			_machine.OnReelSuspense(_reelId);
		}
		if (_machine._suspenseAudioSource == null)
		{
			FCSoundClip sound = _machine._themeConfig._suspenseSound;
			if (sound != null && sound._audioClip != null)
			{
				AudioPlayer.instance.PlaySoundEffect(sound, 0f, 1f, (AudioSource src) => { _machine._suspenseAudioSource = src; });
			}
		}
	}

	/// <summary>
	/// True while the symbol coming in is a cell of the final board.
	/// </summary>
	public bool IsFinalBoardSymbol()
	{
		return _cyclingFinalBoardSymbol;
	}
	#endregion

	#region Moving
	void MoveTo(float distance)
	{
		MoveBy(distance - _travelled);
	}

	/// <summary>
	/// Moves the holders down by delta symbols (up when negative), cycling a holder each time they
	/// pass a whole symbol.
	/// </summary>
	void MoveBy(float delta)
	{
		if (delta == 0f)
		{
			return;
		}
		_travelled += delta;
		_offset += delta;
		// A hair's tolerance, so a move that ends on a whole symbol makes its last cycle.
		while (_offset >= 1f - CYCLE_TOLERANCE)
		{
			_offset -= 1f;
			CycleForward();
		}
		while (_offset <= -1f + CYCLE_TOLERANCE)
		{
			_offset += 1f;
			CycleBackward();
		}
		if (_machine._shouldUseScrollingReelBg)
		{
			_bg.ScrollBg(delta * SlotHeight());
		}
		UpdateHolderPositions();
	}

	/// <summary>
	/// The bottom holder goes to the top and shows the symbol coming in there.
	/// </summary>
	void CycleForward()
	{
		int n = _symbolsFromTopToBottom.Length;
		SlotReelSymbol holder = _symbolsFromTopToBottom[n - 1];
		Array.Copy(_symbolsFromTopToBottom, 0, _symbolsFromTopToBottom, 1, n - 1);
		_symbolsFromTopToBottom[0] = holder;
		Remember(_leftBottom, holder._symbolData, n);

		bool designer = _machine._themeConfig._useSlotDesignerTuning;
		SymbolSpriteData data = null;
		int remaining = _model.symbolsToPass;
		int finalIndex = remaining - _endingDummySymbolsToPass - 1;
		_cyclingFinalBoardSymbol = _state == State.Spinning && finalIndex >= 0 && finalIndex < n;
		if (_cyclingFinalBoardSymbol)
		{
			data = FinalBoardCell(finalIndex);
		}
		else if (_state != State.Spinning && _leftTop.Count > 0)
		{
			data = Take(_leftTop);
		}
		if (data != null)
		{
			if (designer)
			{
				_symbolCollectionModel.AdvanceConfigSymbolDifference(_reelId, 1);
			}
		}
		else
		{
			data = designer ? _symbolCollectionModel.GetNextSymbolSpriteIdSlotDesigner(_reelId) : _symbolCollectionModel.GetNextSpinningSymbolSpriteId(_reelId);
		}
		if (_state == State.Spinning || _state == State.Bouncing)
		{
			_model.symbolsToPass = remaining - 1;
		}

		holder.SetSymbol(data);
		if (OnCycleSymbol != null)
		{
			OnCycleSymbol(_reelId, holder, data);
		}
		_cyclingFinalBoardSymbol = false;
	}

	/// <summary>
	/// The top holder goes to the bottom and shows the symbol that left there last (or the one
	/// before the window on the strip).
	/// </summary>
	void CycleBackward()
	{
		int n = _symbolsFromTopToBottom.Length;
		SlotReelSymbol holder = _symbolsFromTopToBottom[0];
		Array.Copy(_symbolsFromTopToBottom, 1, _symbolsFromTopToBottom, 0, n - 1);
		_symbolsFromTopToBottom[n - 1] = holder;
		Remember(_leftTop, holder._symbolData, n);

		bool designer = _machine._themeConfig._useSlotDesignerTuning;
		SymbolSpriteData data;
		if (_leftBottom.Count > 0)
		{
			data = Take(_leftBottom);
			if (designer)
			{
				_symbolCollectionModel.AdvanceConfigSymbolDifference(_reelId, -1);
			}
		}
		else
		{
			data = designer ? _symbolCollectionModel.GetNextSymbolSpriteIdSlotDesigner(_reelId, true) : _symbolCollectionModel.GetNextSpinningSymbolSpriteId(_reelId);
		}

		holder.SetSymbol(data);
		if (OnCycleSymbol != null)
		{
			OnCycleSymbol(_reelId, holder, data);
		}
	}

	/// <summary>
	/// The final board cell that comes in index cycles before the landing: 0 is the cell above the
	/// window, 1.. the rows from the top, the last the cell below the window.
	/// </summary>
	SymbolSpriteData FinalBoardCell(int index)
	{
		int visible = _model._numSymbolsVisible;
		if (index == 0)
		{
			return _symbolCollectionModel._extraTopSymbols[_reelId, 0];
		}
		if (index > visible)
		{
			return _symbolCollectionModel._extraBottomSymbols[_reelId, 0];
		}
		SymbolSpriteData data = _symbolCollectionModel._finalBoard[_reelId, index - 1];
		data._overlaySymbol = _finalOverlaySymbols[index - 1];
		return data;
	}

	static void Remember(List<SymbolSpriteData> list, SymbolSpriteData data, int max)
	{
		if (data == null)
		{
			return;
		}
		list.Add(data);
		if (list.Count > max)
		{
			list.RemoveAt(0);
		}
	}

	static SymbolSpriteData Take(List<SymbolSpriteData> list)
	{
		SymbolSpriteData data = list[list.Count - 1];
		list.RemoveAt(list.Count - 1);
		return data;
	}

	float SlotHeight()
	{
		return _machine._symbolHeight + _machine._reelSymbolPadding;
	}

	void UpdateHolderPositions()
	{
		int n = _symbolsFromTopToBottom.Length;
		float h = SlotHeight();
		for (int k = 0; k < n; k++)
		{
			SlotReelSymbol holder = _symbolsFromTopToBottom[k];
			_symbolsList[n - 1 - k] = holder;
			Vector3 slot = new Vector3(0f, ((n - 1) / 2f - k) * h, holder._finalPos.z);
			holder._finalPos = slot;
			holder._t.localPosition = new Vector3(slot.x, slot.y - _offset * h, holder._t.localPosition.z);
		}
	}

	static float CurveMax(AnimationCurve curve)
	{
		float max = 0f;
		for (int i = 0; i <= 20; i++)
		{
			max = Mathf.Max(max, curve.Evaluate(i / 20f));
		}
		return max;
	}

	void PlayThemeSound(FCSoundClip sound)
	{
		if (sound != null && sound._audioClip != null)
		{
			AudioPlayer.instance.PlaySoundEffect(sound);
		}
	}
	#endregion

	#region Drag
	/// <summary>
	/// The player drags the reel down by amount (in the symbols' units); it follows the finger.
	/// </summary>
	public void DragReel(float amount)
	{
		if (_state != State.Idle && _state != State.Dragging)
		{
			return;
		}
		if (_state == State.Idle)
		{
			_dragDistance = 0f;
			_travelled = _offset;
			_state = State.Dragging;
		}
		float delta = amount / SlotHeight();
		_dragDistance += delta;
		MoveBy(delta);
	}

	/// <summary>
	/// The drag ended without a spin: the reel slides back to where it was, then gives back its share
	/// of the drag's spin lockout.
	/// </summary>
	public void DragReelStop()
	{
		float back = _state == State.Dragging ? _dragDistance : 0f;
		float start = _travelled;
		_plan.Clear();
		_plan.Add(new Segment { _duration = _machine._spinConfig._bounceBack._timeSuddenStop, _distance = u => start - back * u });
		_dragDistance = 0f;
		StartPlan(State.DragReturn);
	}
	#endregion

	#region Reel edit mode
	/// <summary>
	/// In reel edit mode a tap on the reel moves it one symbol, and the stop it shows is the one the
	/// next spins land on.
	/// </summary>
	public void AddButtonEvents()
	{
		_bgButton.ButtonDownEvent += EditReelTapped;
	}

	public void RemoveButtonEvents()
	{
		_bgButton.ButtonDownEvent -= EditReelTapped;
	}

	void EditReelTapped(tk2dButton source)
	{
		if (_state != State.Idle)
		{
			return;
		}
		MoveBy(1f);
		if (_machine._themeConfig._useSlotDesignerTuning)
		{
			_symbolCollectionModel._lastFinalBoardPositions[_reelId] = _symbolCollectionModel.GetReelsConfig()._spinningPositions[_reelId];
		}
	}
	#endregion

	#region Bonus and tall symbols
	/// <summary>
	/// Plays the bonus symbol effect over a landed bonus symbol.
	/// </summary>
	public void AnimateBonusSymbol(SlotReelSymbol symbol)
	{
		if (_bonusAnimationOn.ContainsKey(symbol))
		{
			return;
		}
		foreach (GameObject fx in _bonusAnimations)
		{
			if (!fx.activeSelf)
			{
				fx.transform.localPosition = new Vector3(symbol._finalPos.x, symbol._finalPos.y, symbol._finalPos.z - 1f);
				fx.SetActive(true);
				_bonusAnimationOn[symbol] = fx;
				return;
			}
		}
	}

	/// <summary>
	/// Keeps a landed bonus symbol animating (its custom animation, when it has one) until the bonus
	/// animations are stopped.
	/// </summary>
	public void AnimateBonusSymbolIdle(SlotReelSymbol symbol)
	{
		if (_idleBonusSymbols.Contains(symbol) || !symbol._playSymbolAnimations)
		{
			return;
		}
		_idleBonusSymbols.Add(symbol);
		SymbolSpriteData data = symbol._symbolData;
		if (data != null && data._useCustomAnimationForSprite && data._symbolAnimationPrefab != null)
		{
			symbol.ShowCustomAnim(data._symbolAnimationPrefab);
		}
	}

	/// <summary>
	/// Stops the idle animations of the bonus symbols; with alsoLandAnimations the effects of their
	/// landing too.
	/// </summary>
	public void StopBonusIdleAnimations(bool alsoLandAnimations)
	{
		foreach (SlotReelSymbol symbol in _idleBonusSymbols)
		{
			symbol.HideCustomAnim();
			symbol.ShowSymbol();
		}
		_idleBonusSymbols.Clear();
		if (alsoLandAnimations)
		{
			foreach (GameObject fx in _bonusAnimations)
			{
				fx.SetActive(false);
			}
			_bonusAnimationOn.Clear();
		}
	}

	public void StopBonusAnimations()
	{
		StopBonusIdleAnimations(true);
	}

	/// <summary>
	/// A tall symbol that landed whole in the window is drawn once over its cells, with the art the
	/// symbol has for its height.
	/// </summary>
	void ShowTallSymbol()
	{
		if (_tallSymbol == null)
		{
			return;
		}
		for (int row = 0; row < _model._numSymbolsVisible; row++)
		{
			SlotReelSymbol holder = _symbolsFromTopToBottom[row + 1];
			SymbolSpriteData data = holder._symbolData;
			if (data != null && data._tallSymbolPosition == 0 && row + data._tallSymbolHeight <= _model._numSymbolsVisible
				&& data._dynamicHeightTallSymbols != null && data._dynamicHeightTallSymbols.Length >= data._tallSymbolHeight)
			{
				SlotReelSymbol bottom = _symbolsFromTopToBottom[row + data._tallSymbolHeight];
				_tallSymbolArt = SymbolPoolManager.Get(data._dynamicHeightTallSymbols[data._tallSymbolHeight - 1]);
				_tallSymbolArt._t.SetParent(_tallSymbol.transform, false);
				_tallSymbolArt._t.localPosition = (holder._finalPos + bottom._finalPos) / 2f + new Vector3(0f, 0f, data._zOffset - 1f);
				_tallSymbolArt.gameObject.layer = gameObject.layer;
				for (int i = row; i < row + data._tallSymbolHeight; i++)
				{
					SlotReelSymbol covered = _symbolsFromTopToBottom[i + 1];
					covered.HideSymbol(0f);
					_coveredByTallSymbol.Add(covered);
				}
				return;
			}
		}
	}

	void HideTallSymbol()
	{
		if (_tallSymbolArt != null)
		{
			SymbolPoolManager.Release(_tallSymbolArt);
			_tallSymbolArt = null;
		}
		foreach (SlotReelSymbol covered in _coveredByTallSymbol)
		{
			covered.ShowSymbol();
		}
		_coveredByTallSymbol.Clear();
	}
	#endregion
}

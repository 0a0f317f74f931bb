using System.Collections.Generic;
using URandom;

/// <summary>
/// The designer's reel strips, in order, with the position each reel is at while it spins.
/// <para>Strip indexes grow from the top of the window down. A reel at position p shows strip[p] in
/// the cell above the window, strip[p+1]..strip[p+rows] in the visible rows (top first) and
/// strip[p+rows+1] in the cell below the window. Advancing a reel forward (the symbols move down)
/// takes the position to p-1, and strip[p-1] comes in at the top.</para>
/// <para>A stop drawn for the final board is such a position; with weights, stop p is drawn as often
/// as its weight says (the spin resolver rotates the weights so a symbol's weight lands on the stop
/// that shows it in the middle row).</para>
/// </summary>
public class OrderedReels
{
	/// <summary>
	/// One symbol read from a strip.
	/// </summary>
	public class SymbolData
	{
		public SymbolValue _value;
		public int _tallPosition = -1;
		public int _tallHeight = 1;
		public int _reelStripPosition;
	}

	public List<List<SymbolValue>> _symbols = new List<List<SymbolValue>>();
	/// <summary>
	/// Per reel and strip index: the cell's index inside its tall symbol, or -1 when it is not part of
	/// a tall symbol.
	/// </summary>
	public List<List<int>> _tallPositions = new List<List<int>>();
	public List<int> _spinningPositions = new List<int>();
	public bool _useWeights;
	/// <summary>
	/// Per reel, the stops in a shuffle bag, each as many times as its weight.
	/// </summary>
	public List<ShuffleBagCollection<int>> _weightsShuffleBags = new List<ShuffleBagCollection<int>>();

	SlotMachineModel _slotMachineModel;
	List<List<int>> _tallHeights = new List<List<int>>();
	List<List<int>> _weights = new List<List<int>>();
	List<bool> _reelUsesWeights = new List<bool>();

	public OrderedReels(SlotMachineModel slotMachineModel)
	{
		_slotMachineModel = slotMachineModel;
	}

	/// <summary>
	/// Sets a reel's strip. A run of the same tall symbol on the strip is cut into tall symbols of
	/// tallSymbolHeight cells. The weights bag is built again only when the weights list changes.
	/// </summary>
	public void SetSymbols(int reel, List<SymbolValue> symbols, int tallSymbolHeight, List<int> weights)
	{
		while (_symbols.Count <= reel)
		{
			_symbols.Add(new List<SymbolValue>());
			_tallPositions.Add(new List<int>());
			_tallHeights.Add(new List<int>());
			_spinningPositions.Add(0);
			_weights.Add(null);
			_weightsShuffleBags.Add(null);
			_reelUsesWeights.Add(false);
		}

		_symbols[reel] = symbols;
		BuildTallPositions(reel, tallSymbolHeight);

		if (_weightsShuffleBags[reel] == null || !ReferenceEquals(_weights[reel], weights))
		{
			_weights[reel] = weights;
			var bag = new ShuffleBagCollection<int>(_slotMachineModel._brain._secureRnd._rand);
			bool weighted = false;
			for (int i = 0; i < symbols.Count; i++)
			{
				int weight = weights != null && i < weights.Count ? weights[i] : 1;
				if (weight != 1)
				{
					weighted = true;
				}
				bag.Add(i, weight);
			}
			_weightsShuffleBags[reel] = bag;
			_reelUsesWeights[reel] = weighted;
		}

		_useWeights = false;
		for (int i = 0; i < _reelUsesWeights.Count; i++)
		{
			_useWeights |= _reelUsesWeights[i];
		}
	}

	public void SetPosition(int reel, int pos)
	{
		_spinningPositions[reel] = Wrap(reel, pos);
	}

	public int SymbolsCount(int reel)
	{
		return _symbols[reel].Count;
	}

	/// <summary>
	/// Moves a reel diff symbols forward (a negative diff moves it back) without reading the strip.
	/// </summary>
	public void AdvanceNumeric(int reel, int diff)
	{
		_spinningPositions[reel] = Wrap(reel, _spinningPositions[reel] - diff);
	}

	/// <summary>
	/// Moves a reel one symbol and gives the symbol that comes into view: forward, the new cell above
	/// the window; backwards, the new cell below it.
	/// </summary>
	public SymbolData Advance(int reel, SlotMachineModel slotMachineModel, bool backwards)
	{
		int idx;
		if (backwards)
		{
			_spinningPositions[reel] = Wrap(reel, _spinningPositions[reel] + 1);
			idx = Wrap(reel, _spinningPositions[reel] + slotMachineModel._reels[reel]._numSymbolsVisible + 1);
		}
		else
		{
			_spinningPositions[reel] = Wrap(reel, _spinningPositions[reel] - 1);
			idx = _spinningPositions[reel];
		}
		return GetSymbolData(reel, idx);
	}

	/// <summary>
	/// For tall symbols of variable height: a run of the same tall symbol is cut where the window
	/// starts and ends (numVisible rows from start), and into pieces of at most maxHeight cells, so a
	/// tall symbol inside the window is drawn as one piece of the height it shows.
	/// </summary>
	public void UpdateTallPositions(int reel, int numVisible, int start, int maxHeight)
	{
		List<SymbolValue> strip = _symbols[reel];
		int count = strip.Count;
		if (count == 0)
		{
			return;
		}
		int end = (start + numVisible) % count;
		var cuts = new bool[count];
		cuts[start] = true;
		cuts[end] = true;
		BuildTallPositions(reel, maxHeight, cuts);
	}

	/// <summary>
	/// The cells of a board whose stop is stop: the first count-1 visible rows from the bottom up,
	/// then the cell above the window last; extraBottom gets the cell below the window.
	/// </summary>
	public List<SymbolSpriteData> GetSymbolsAtPosition(int stop, int reel, int count, ref SymbolSpriteData extraBottom)
	{
		var answer = new List<SymbolSpriteData>(count);
		for (int i = 0; i < count; i++)
		{
			answer.Add(ToSpriteData(GetSymbolData(reel, Wrap(reel, stop + count - 1 - i))));
		}
		extraBottom = ToSpriteData(GetSymbolData(reel, Wrap(reel, stop + count)));
		return answer;
	}

	SymbolData GetSymbolData(int reel, int idx)
	{
		return new SymbolData
		{
			_value = _symbols[reel][idx],
			_tallPosition = _tallPositions[reel][idx],
			_tallHeight = _tallHeights[reel][idx],
			_reelStripPosition = idx,
		};
	}

	static SymbolSpriteData ToSpriteData(SymbolData sd)
	{
		var data = new SymbolSpriteData(sd._value);
		data._tallSymbolPosition = sd._tallPosition;
		data._tallSymbolHeight = sd._tallHeight;
		data._reelStripPosition = sd._reelStripPosition;
		return data;
	}

	int Wrap(int reel, int pos)
	{
		int count = _symbols[reel].Count;
		if (count == 0)
		{
			return 0;
		}
		pos %= count;
		if (pos < 0)
		{
			pos += count;
		}
		return pos;
	}

	void BuildTallPositions(int reel, int tallSymbolHeight, bool[] cuts = null)
	{
		List<SymbolValue> strip = _symbols[reel];
		var positions = new List<int>(strip.Count);
		var heights = new List<int>(strip.Count);
		for (int i = 0; i < strip.Count; i++)
		{
			positions.Add(-1);
			heights.Add(1);
		}

		if (tallSymbolHeight > 1)
		{
			int i = 0;
			while (i < strip.Count)
			{
				if (!IsTallSymbol(strip[i]))
				{
					i++;
					continue;
				}
				// The run of this symbol from i, cut at tallSymbolHeight cells and at any cut mark.
				int length = 1;
				while (i + length < strip.Count && length < tallSymbolHeight && strip[i + length] == strip[i]
					&& (cuts == null || !cuts[i + length]))
				{
					length++;
				}
				if (length > 1)
				{
					for (int j = 0; j < length; j++)
					{
						positions[i + j] = j;
						heights[i + j] = length;
					}
				}
				i += length;
			}
		}

		_tallPositions[reel] = positions;
		_tallHeights[reel] = heights;
	}

	/// <summary>
	/// Tall symbols are the theme's symbols with tall art, when the theme uses tall symbols.
	/// </summary>
	bool IsTallSymbol(SymbolValue value)
	{
		if (!_slotMachineModel._themeConfig._useTallSymbols)
		{
			return false;
		}
		Symbol[] symbols = _slotMachineModel._symbolCollectionManagerModel._symbols;
		for (int i = 0; i < symbols.Length; i++)
		{
			if (symbols[i]._value == value)
			{
				return (symbols[i]._tallSymbolSprites != null && symbols[i]._tallSymbolSprites.Length > 0)
					|| (symbols[i]._dynamicHeightStaticSymbols != null && symbols[i]._dynamicHeightStaticSymbols.Length > 0);
			}
		}
		return false;
	}
}

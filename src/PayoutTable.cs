using System.Collections.Generic;

/// <summary>
/// The pays of a theme as its tuning file lists them ("pay p5,p4,p3[,p2[,p1]] on left|any n SYMBOL"):
/// for a symbol or a named symbol group, what a line of 1..5 such symbols pays, and whether the run
/// must start on the left of the line or may sit anywhere on it.
/// </summary>
public class PayoutTable
{
	public enum DetectionMode
	{
		/// <summary>A run from the first reel of the line.</summary>
		OnLeft,
		/// <summary>The symbols anywhere on the line.</summary>
		OnAny,
	}

	public enum SourceType
	{
		SourceSymbol,
		SourceGroup,
	}

	/// <summary>
	/// What a pay row is for: one symbol, or a symbol group by name.
	/// </summary>
	public class Source
	{
		public SourceType _type;
		public SymbolValue _symbol;
		public string _group;

		public Source(string group)
		{
			_type = SourceType.SourceGroup;
			_group = group;
		}

		public Source(SymbolValue symbol)
		{
			_type = SourceType.SourceSymbol;
			_symbol = symbol;
		}
	}

	/// <summary>
	/// One pay row. _payouts[i] is the pay for i+1 matching symbols.
	/// </summary>
	public class Entry
	{
		public float[] _payouts;
		public Source _source;
		public DetectionMode _detectionMode;

		/// <summary>
		/// The pay for count matching symbols, 0 when the row has none for that count.
		/// </summary>
		public float GetPayout(int count)
		{
			if (count < 1 || count > _payouts.Length)
			{
				return 0f;
			}
			return _payouts[count - 1];
		}
	}

	public List<Entry> _payOuts = new List<Entry>();

	/// <summary>
	/// The first row for this symbol, whatever its detection mode; null when there is none.
	/// </summary>
	public Entry GetPayout(SymbolValue symbol)
	{
		for (int i = 0; i < _payOuts.Count; i++)
		{
			Entry e = _payOuts[i];
			if (e._source._type == SourceType.SourceSymbol && e._source._symbol == symbol)
			{
				return e;
			}
		}
		return null;
	}

	/// <summary>
	/// The row for this symbol group; null when there is none.
	/// </summary>
	public Entry GetPayoutForGroup(string group)
	{
		for (int i = 0; i < _payOuts.Count; i++)
		{
			Entry e = _payOuts[i];
			if (e._source._type == SourceType.SourceGroup && e._source._group == group)
			{
				return e;
			}
		}
		return null;
	}

	/// <summary>
	/// The row for this symbol with this detection mode; null when there is none.
	/// </summary>
	public Entry GetPayoutWithDetectionMode(SymbolValue symbol, DetectionMode mode)
	{
		for (int i = 0; i < _payOuts.Count; i++)
		{
			Entry e = _payOuts[i];
			if (e._detectionMode == mode && e._source._type == SourceType.SourceSymbol && e._source._symbol == symbol)
			{
				return e;
			}
		}
		return null;
	}

	/// <summary>
	/// Of the symbol rows with this detection mode, the one that pays most for count symbols (the
	/// first of equal ones); null when there is none.
	/// </summary>
	public Entry GetHighestPayoutWithDetectionMode(int count, DetectionMode mode)
	{
		Entry best = null;
		for (int i = 0; i < _payOuts.Count; i++)
		{
			Entry e = _payOuts[i];
			if (e._detectionMode != mode || e._source._type != SourceType.SourceSymbol)
			{
				continue;
			}
			if (best == null || e.GetPayout(count) > best.GetPayout(count))
			{
				best = e;
			}
		}
		return best;
	}

	public bool ContainsPayout(SymbolValue symbol)
	{
		return GetPayout(symbol) != null;
	}
}

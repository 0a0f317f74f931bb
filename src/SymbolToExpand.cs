/*
	Used to specify symbols that expand
	note: we only encode the symbol that expands
*/

public class SymbolToExpand
{
	public SymbolValue _symbolValue;
	public bool _willExpand;

	public SymbolToExpand(SymbolValue symbolValue, bool willExpand)
	{
		_symbolValue = symbolValue;
		_willExpand = willExpand;
	}

	public SymbolToExpand()
	{
		_symbolValue = SymbolValue.None;
		_willExpand = false;
	}
}

/// <summary>
/// Every symbol a reel can show. The order matters: None is 0 (the default of every field), the low
/// symbols come first, then the mid symbols, then the high ones starting with Hi_Bonus (the type bands
/// of SymbolCollectionManagerModel.GetRandomSymbolIdOfType), and Xp_Star closes the symbols a tuning
/// file can name (the parser walks None..Xp_Star). The symbols after it are only placed by code.
/// </summary>
public enum SymbolValue
{
	None = 0,
	Low1,
	Low2,
	Low3,
	Low4,
	Low5,
	Low6,
	Low7,
	Mid1,
	Mid2,
	Mid3,
	Mid4,
	Mid5,
	Mid6,
	Mid7,
	Hi_Bonus,
	Hi_Scatter,
	Hi_Wild,
	Hi_Expanding_Scatter,
	Hi_Expanding_Wild,
	Hi_Special1,
	Hi_Special2,
	Xp_Star,
	Tournament_Symbol,
	Jackpot_Symbol,
	Invalid,
}

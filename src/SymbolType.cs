/// <summary>
/// The band a symbol value falls in: Low1..Low7, Mid1..Mid7 (up to Hi_Bonus), and everything above.
/// </summary>
public enum SymbolType
{
	Low,
	Mid,
	Hi,
}

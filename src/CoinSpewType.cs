/// <summary>
/// The arc the spewed coins fly on: Normal bows one way, NormalReversed the other.
/// </summary>
public enum CoinSpewType
{
	Normal,
	NormalReversed
}

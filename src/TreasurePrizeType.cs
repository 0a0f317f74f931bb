/// <summary>
/// The kinds of prize a treasure, a level-up or a gift gives. The int values go over the wire (a free
/// gift's prizeId, a Facebook request's prize type), so they must not change.
/// </summary>
public enum TreasurePrizeType
{
	CoinVariableAmount = 0,
	ExperienceVariableAmount = 1,
	Key = 2,
	MaxBet = 3,
	VIPPoints = 4,
}

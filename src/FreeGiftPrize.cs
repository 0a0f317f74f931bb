/// <summary>
/// The prize ids the server puts on free gifts (FreeGifts.prizeId); the same values as the matching
/// TreasurePrizeType, since a gift's prizeId is also read as one.
/// </summary>
public enum FreeGiftPrize
{
	Coins = TreasurePrizeType.CoinVariableAmount,
	Xp = TreasurePrizeType.ExperienceVariableAmount,
}

/// <summary>
/// What a promo does once active: replace the lobby promo tile, offer or pop up its full-screen
/// window, give bonus XP, unlock a machine, change a machine's tuning, or swap the coin store.
/// </summary>
public enum PromoActionType
{
	LobbyPromo,
	OpenFullScreenPromo,
	AutoOpenFullScreenPromo,
	BonusXp,
	ThemeUnlock,
	ChangeSlotTuning,
	NewCoinStore
}

/// <summary>
/// What a tracking event is about, within its category. Sent by name.
/// </summary>
public enum TrackingEventType
{
	attribution_changed,
	change_bet,
	change_machine,
	coin_store,
	daily_bonus,
	feature_win,
	free_spins,
	hourly_bonus,
	iap,
	level_up,
	promo,
	spin,
	tournament,
	unlock_machine,
	vip_decay,
	vip_level_up,
	win_freq,
}

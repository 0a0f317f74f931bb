/// <summary>
/// Second detail of a tracking event (where it happened, or the source of points). Sent by name.
/// </summary>
public enum TrackingEventSub2
{
	decay,
	enter_game,
	error,
	gift,
	invite,
	level_up,
	lobby,
	music,
	notification,
	optional,
	options,
	purchase,
	required,
	result,
	screen,
	sound,
	top_bar,
}

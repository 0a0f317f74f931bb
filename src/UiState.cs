/// <summary>
/// Where the player is: UiManager keeps the current state, the state a window opened over (its
/// parent) and the state before the last window opened.
/// </summary>
public enum UiState
{
	Intro,
	Lobby,
	SlotMachine,
	FullScreenWindow,
	Splash
}

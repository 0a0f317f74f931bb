/// <summary>
/// State shared with the pick and board mini-games. A forced bonus with a non-zero argument sets
/// _fullGameTrigger, and the next mini-game then plays its whole path before it ends; the game
/// clears the flag when it takes it.
/// </summary>
public class ProgressivePickGameModel
{
	public static bool _fullGameTrigger;
}

// The scenes of the game's build, by index: the root objects each scene file would hold. The game's
// own code creates everything else.
using UnityEngine.StandIn;

public static class Scenes
{
	public static void Register()
	{
		// Scene 0: the loading screen. Filled when the boot comes in (issue "Boot to the lobby").
		Player.RegisterScene(0, () => { });
	}
}

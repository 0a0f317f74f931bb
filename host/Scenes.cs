// The scenes of the game's build, by index: the root objects each scene file would hold (Scenes/*.json,
// in the stand-in's prefab format). The game's own code creates everything else.
using System;
using System.IO;
using UnityEngine.StandIn;

public static class Scenes
{
	public static void Register()
	{
		for (int i = 0; i <= 1; i++)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Scenes", "scene" + i + ".json");
			Player.RegisterScene(i, () => Player.LoadSceneFile(file));
		}
	}
}

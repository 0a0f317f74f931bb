// The start: plays the Unity player's part. It names the scenes' root objects (Scenes.cs), loads scene 0,
// runs frames on the simulated clock and reads the player's commands from standard input, one a line:
//   run <seconds>   runs frames for that much game time
//   key <KeyCode>   presses and releases a key
//   tap <object>    taps an active object, by name or path; <object>#<n> is the n-th of that name
//   hold <object> <seconds>  holds a finger on it for that much game time, then lifts it
//   screen          prints the active objects and the texts they show
//   quit            leaves the game (it is paused first, as a phone's app is when left)
// The game's own quit (Application.Quit) pauses it the same way and ends the host once that command is done.
// After each command it prints a line ">". Options: --data <folder> (the game's files; default ./run/data).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Directory.GetCurrentDirectory(), "run", "data");
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--data")
				data = Path.GetFullPath(args[i + 1]);
		Start(data);

		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null && Command(line))
		{
		}
		return 0;
	}

	/// <summary>Starts the game with its files in the data folder: loads the build's first scene.</summary>
	public static void Start(string data)
	{
		Directory.CreateDirectory(data);
		Application.persistentDataPath = data;
		// The game's hash texts are written with the current culture; the server writes them invariant.
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
		System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

		Scenes.Register();
		Player.LoadScene(0);
	}

	/// <summary>Runs one of the player's command lines; false once the player has left the game.</summary>
	public static bool Command(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0)
			return true;
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		switch (parts[0])
		{
			case "run":
				if (float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
					Player.Run(seconds);
				else
					Console.WriteLine("usage: run <seconds>");
				break;
			case "key":
				if (Enum.TryParse(arg, true, out KeyCode key))
				{
					Input.Press(key);
					Player.Run(2 * Player.FrameTime);
				}
				else
					Console.WriteLine("unknown key: " + arg);
				break;
			case "tap":
				GameObject go = Player.FindActive(arg);
				if (go == null)
					Console.WriteLine("no active object: " + arg);
				else
				{
					if (!Player.Tap(go))
						Console.WriteLine("nothing on " + arg + " takes a tap");
					Player.Frame();
				}
				break;
			case "hold":
				string[] holdArgs = arg.Split(' ');
				GameObject held = holdArgs.Length >= 2 ? Player.FindActive(string.Join(" ", holdArgs, 0, holdArgs.Length - 1)) : null;
				if (held == null || !float.TryParse(holdArgs[holdArgs.Length - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float holdTime))
					Console.WriteLine("usage: hold <object> <seconds> (an active object)");
				else
				{
					Player.PointerDown(held);
					Player.Run(holdTime);
					Player.PointerUp(held);
					Player.Frame();
				}
				break;
			case "screen":
				Console.Write(Player.DescribeScreen());
				break;
			case "quit":
				// The player leaves the app: on a phone it goes to the background first.
				Player.Pause(true);
				return false;
			default:
				Console.WriteLine("commands: run <seconds> | key <KeyCode> | tap <object>[#n] | hold <object> <seconds> | screen | quit");
				break;
		}
		// The game quit itself (Application.Quit): on a phone the app is paused before it ends.
		if (Application.quitRequested)
			Player.Pause(true);
		// The prompt: the command is done (scripts and tests wait for it).
		Console.WriteLine(">");
		Console.Out.Flush();
		return !Application.quitRequested;
	}
}

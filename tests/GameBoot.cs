using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Each test runs a game and a server in real time: one at a time, so their timings don't crowd each other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as the player starts it: the game-server stand-in and the host, each in its own process
/// (as host/start.sh starts them), with their own data folders. A test types the player's commands
/// (run, key, tap, screen) and reads what the host prints: the game's log and the screen. A test that
/// sets a stand-in's switch itself runs the host's part in its own process instead (StartHere).
/// </summary>
sealed class GameBoot : IDisposable
{
	readonly Process _server;
	Process _host;
	readonly int _port;
	readonly List<string> _lines = new List<string>();
	public readonly string Folder;
	// The host's part runs in this process (StartHere) until the player quits.
	bool _here;

	public GameBoot(bool withServer = true, bool withHost = true)
	{
		Folder = Path.Combine(Path.GetTempPath(), "game-boot-" + Guid.NewGuid().ToString("N"));
		_port = FreePort();
		if (withServer)
			_server = Start("GameServer.dll", $"--port {_port} --data \"{Path.Combine(Folder, "server")}\"");
		if (withHost)
			StartHost();
	}

	public string Data { get { return Path.Combine(Folder, "data"); } }

	/// <summary>Starts the host (again, on the same save folder) and runs it to the lobby.</summary>
	public void StartHost()
	{
		_host = Start("Host.dll", $"--data \"{Data}\"");
		_host.StandardInput.AutoFlush = true;
		Do("run 5");
	}

	/// <summary>
	/// Starts the game in this process, through the host's own start and commands, on the same save
	/// folder and server; the game's log is read as Unity hands it to a listener.
	/// </summary>
	public void StartHere()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", _port.ToString());
		UnityEngine.Application.logMessageReceived += OnLog;
		UnityEngine.StandIn.Player.Reset();
		Program.Start(Data);
		_here = true;
		Do("run 5");
	}

	void OnLog(string line, string stack, UnityEngine.LogType type)
	{
		lock (_lines)
			_lines.Add(line);
	}

	/// <summary>Runs a command with the host's own code in this process; what it prints joins the log.</summary>
	void DoHere(string command)
	{
		TextWriter console = Console.Out;
		var printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			if (!Program.Command(command))
				EndHere();
		}
		finally
		{
			Console.SetOut(console);
		}
		lock (_lines)
			_lines.AddRange(printed.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')));
	}

	/// <summary>The game in this process is over: every object goes, as when the app closes.</summary>
	void EndHere()
	{
		_here = false;
		UnityEngine.StandIn.Player.Reset();
		UnityEngine.Application.logMessageReceived -= OnLog;
	}

	/// <summary>Types a command and returns what the host printed until it was done.</summary>
	public string Do(string command)
	{
		int from;
		lock (_lines)
			from = _lines.Count;
		if (_here)
			DoHere(command);
		else
			_host.StandardInput.WriteLine(command);
		var watch = Stopwatch.StartNew();
		while (watch.Elapsed < TimeSpan.FromSeconds(60))
		{
			lock (_lines)
			{
				int done = _lines.FindIndex(from, l => l == ">");
				if (done >= 0)
				{
					string text = string.Join("\n", _lines.GetRange(from, done - from));
					_lines[done] = ">>";
					return text;
				}
			}
			Thread.Sleep(5);
		}
		throw new TimeoutException("The host did not finish: " + command);
	}

	/// <summary>Runs game time until the log has the line, or that much game time has gone.</summary>
	public bool RunUntil(string logText, int seconds)
	{
		for (int i = 0; i < seconds; i++)
			if (Do("run 1").Contains(logText))
				return true;
		return false;
	}

	/// <summary>Leaves the game, as the player does.</summary>
	public void Quit()
	{
		if (_here)
		{
			DoHere("quit");
			return;
		}
		_host.StandardInput.WriteLine("quit");
		_host.WaitForExit(30000);
	}

	Process Start(string dll, string args)
	{
		var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, dll)}\" {args}")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false,
		};
		info.Environment["GAME_SERVER_PORT"] = _port.ToString();
		Process p = Process.Start(info);
		var listening = new ManualResetEventSlim(dll != "GameServer.dll");
		p.OutputDataReceived += (s, e) =>
		{
			if (e.Data == null)
				return;
			if (e.Data.Contains("listening"))
				listening.Set();
			if (dll == "Host.dll")
				lock (_lines)
					_lines.Add(e.Data);
		};
		p.BeginOutputReadLine();
		// The server says so once it listens.
		listening.Wait(TimeSpan.FromSeconds(30));
		return p;
	}

	/// <summary>The screen line of the object at the path (its parents' lines above it).</summary>
	public static int Line(string[] lines, string path)
	{
		string[] names = path.Split('/');
		int at = 0;
		for (int n = 0; n < names.Length; n++)
		{
			string indent = new string(' ', 2 * n);
			at = Array.FindIndex(lines, at, l => l.StartsWith(indent + names[n]) && !l.StartsWith(indent + " ")
				&& (l.Length == indent.Length + names[n].Length || l[indent.Length + names[n].Length] == ' '));
			Assert.True(at >= 0, path + " is not on the screen");
		}
		return at;
	}

	/// <summary>The text an object shows on the screen ("" when it shows none).</summary>
	public static string Shown(string screen, string path)
	{
		string[] lines = screen.Split('\n');
		Match m = Regex.Match(lines[Line(lines, path)], "\"(.*)\"$");
		return m.Success ? m.Groups[1].Value : "";
	}

	/// <summary>The text of the first object of that name on the screen (at any depth), or null.</summary>
	public static string Text(string screen, string name)
	{
		Match m = Regex.Match(screen, "^\\s*" + Regex.Escape(name) + " \"(.*)\"$", RegexOptions.Multiline);
		return m.Success ? m.Groups[1].Value : null;
	}

	/// <summary>A new player first says their age; 18 lets them in.</summary>
	public static void PassAgeGate(GameBoot game)
	{
		if (game.Do("screen").Contains("AgeGateScreen"))
		{
			game.Do("tap AgeDown");
			game.Do("tap AgeConfirm");
			game.Do("run 2");
		}
	}

	/// <summary>Runs the game a second at a time until the condition holds (at most that many real seconds).</summary>
	public static void Until(GameBoot game, Func<bool> condition, int seconds = 30)
	{
		var watch = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "the game did not get there");
			game.Do("run 1");
			Thread.Sleep(100);
		}
	}

	/// <summary>Runs the game until the screen shows the text, and returns the screen.</summary>
	public static string UntilShown(GameBoot game, string text, int seconds = 30)
	{
		string screen = null;
		Until(game, () => (screen = game.Do("screen")).Contains(text), seconds);
		return screen;
	}

	/// <summary>Runs the game until its log has the text (at most that many real seconds); returns the log.</summary>
	public static string UntilLogged(GameBoot game, string text, string log = "", int seconds = 30)
	{
		var watch = Stopwatch.StartNew();
		while (!log.Contains(text))
		{
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "the game did not log " + text);
			log += game.Do("run 1");
			Thread.Sleep(100);
		}
		return log;
	}

	/// <summary>The save log: which save file the game loads next (fileId), and the settings kept beside the saves.</summary>
	public static JsonElement SaveLog(GameBoot game)
	{
		return JsonDocument.Parse(File.ReadAllText(Path.Combine(game.Data, "Save_Log.exe"))).RootElement;
	}

	/// <summary>The save file the game loads next (the one Save_Log's fileId names).</summary>
	public static string SaveFile(GameBoot game)
	{
		return Path.Combine(game.Data, "Save_" + SaveLog(game).GetProperty("fileId").GetInt32() + ".exe");
	}

	/// <summary>The save the game loads next (Save_Log's fileId), as JSON.</summary>
	public static JsonElement Save(GameBoot game)
	{
		return JsonDocument.Parse(File.ReadAllText(SaveFile(game))).RootElement;
	}

	/// <summary>A file's path in the server stand-in's data folder.</summary>
	public static string ServerPath(GameBoot game, string relative)
	{
		return Path.Combine(game.Folder, "server", relative);
	}

	/// <summary>Drops a file into the server's data folder, whole at once (the server may be reading it).</summary>
	public static void ServerFile(GameBoot game, string relative, string text)
	{
		string path = ServerPath(game, relative);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path + ".tmp", text);
		File.Move(path + ".tmp", path, true);
	}

	static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public void Dispose()
	{
		if (_here)
			EndHere();
		foreach (Process p in new[] { _host, _server })
			if (p != null && !p.HasExited)
				p.Kill();
		try
		{
			Directory.Delete(Folder, true);
		}
		catch (IOException)
		{
		}
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// Each test runs a game and a server in real time: one at a time, so their timings don't crowd each other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as the player starts it: the game-server stand-in and the host, each in its own process
/// (as host/start.sh starts them), with their own data folders. A test types the player's commands
/// (run, key, tap, screen) and reads what the host prints: the game's log and the screen.
/// </summary>
sealed class GameBoot : IDisposable
{
	readonly Process _server;
	Process _host;
	readonly int _port;
	readonly List<string> _lines = new List<string>();
	public readonly string Folder;

	public GameBoot(bool withServer = true)
	{
		Folder = Path.Combine(Path.GetTempPath(), "game-boot-" + Guid.NewGuid().ToString("N"));
		_port = FreePort();
		if (withServer)
			_server = Start("GameServer.dll", $"--port {_port} --data \"{Path.Combine(Folder, "server")}\"");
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

	/// <summary>Types a command and returns what the host printed until it was done.</summary>
	public string Do(string command)
	{
		int from;
		lock (_lines)
			from = _lines.Count;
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

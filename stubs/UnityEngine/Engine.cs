// Stand-in for Unity's engine services: Time (a simulated clock), Input (keys the host presses),
// Application, Screen, SystemInfo and Debug (log lines go to standard output).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Time
	{
		static double s_time, s_levelStart;

		public static float time { get { return (float)s_time; } }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// unscaledTime and realtimeSinceStartup read the same simulated clock as time here. In
		/// Unity, time follows timeScale and realtimeSinceStartup follows the wall clock.
		/// </summary>
		public static float unscaledTime { get { return (float)s_time; } }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return (float)s_time; } }
		public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelStart); } }
		public static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			frameCount++;
			s_time += dt;
			deltaTime = dt;
			unscaledDeltaTime = dt;
		}

		internal static void OnSceneLoaded() { s_levelStart = s_time; }

		internal static void Reset()
		{
			s_time = s_levelStart = 0;
			frameCount = 0;
			deltaTime = unscaledDeltaTime = 0f;
		}
	}

	public enum KeyCode
	{
		None = 0, Escape = 27, Space = 32,
		A = 97, B = 98, C = 99, E = 101, F = 102, I = 105, J = 106, K = 107, N = 110, P = 112, Q = 113,
		R = 114, S = 115, T = 116, V = 118, W = 119, X = 120, Z = 122,
		Delete = 127, F1 = 282, F2 = 283, F3 = 284
	}

	/// <summary>Keys come from the host: a press is down for one frame and released the next.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		static readonly List<(KeyCode key, bool down)> s_queue = new List<(KeyCode, bool)>();

		/// <summary>
		/// This stub always gives 0 because it simulates no touches; Unity counts the fingers on
		/// the screen.
		/// </summary>
		public static int touchCount { get { return 0; } }

		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }

		/// <summary>Presses the key in the next frame and releases it in the one after.</summary>
		public static void Press(KeyCode key)
		{
			s_queue.Add((key, true));
			s_queue.Add((key, false));
		}

		internal static void NextFrame()
		{
			s_down.Clear();
			s_up.Clear();
			// One change per key per frame, so a press is seen down in one frame and up in the next.
			var changed = new HashSet<KeyCode>();
			for (int i = 0; i < s_queue.Count; i++)
			{
				(KeyCode key, bool down) = s_queue[i];
				if (!changed.Add(key))
					continue;
				s_queue.RemoveAt(i--);
				if (down && s_held.Add(key))
					s_down.Add(key);
				else if (!down && s_held.Remove(key))
					s_up.Add(key);
			}
		}

		internal static void Reset()
		{
			s_held.Clear();
			s_down.Clear();
			s_up.Clear();
			s_queue.Clear();
		}
	}

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public enum NetworkReachability { ReachableViaLocalAreaNetwork = 2 }

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>The folder the host gives the game for its files (saves, downloads).</summary>
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// This stub always gives Android, and the next line always reports a local network. Unity
		/// reports the real device and connection.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>Set once the game asks to quit; the host stops.</summary>
		public static bool quitRequested { get; private set; }

		public static event LogCallback logMessageReceived;

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quitRequested = true;
		}

		/// <summary>
		/// This stub only logs the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static AsyncOperation LoadLevelAsync(int index) { return Player.LoadSceneAsync(index); }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>A phone held in landscape.</summary>
	public static class Screen
	{
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static bool autorotateToPortrait { get; set; }
	}

	public static class SystemInfo
	{
		public static int systemMemorySize { get { return 3072; } }
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static string operatingSystem { get { return "Android OS 10 / API-29"; } }

		/// <summary>Stable for this machine and user, as a device's id is.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string seed = Environment.MachineName + "|" + Environment.UserName;
				using (var md5 = System.Security.Cryptography.MD5.Create())
					return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(seed))).Replace("-", "").ToLowerInvariant();
			}
		}
	}

	public static class Debug
	{
		/// <summary>Where log lines go: standard output.</summary>
		static readonly TextWriter Out = Console.Out;

		static void Write(LogType type, string text, string stack)
		{
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
			lock (Out)
				Out.WriteLine(prefix + text);
			Application.RaiseLog(text, stack ?? "", type);
		}

		public static void Log(object message) { Write(LogType.Log, Str(message), null); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), Environment.StackTrace); }

		public static void LogException(Exception e)
		{
			Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);
			lock (Out)
				Out.WriteLine(e.StackTrace);
		}


		static string Str(object o) { return o == null ? "Null" : o.ToString(); }
	}
}

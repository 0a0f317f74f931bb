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

		public static float timeScale { get; set; } = 1f;
		public static float time { get { return (float)s_time; } }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get { return (float)s_time; } }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return (float)s_time; } }
		public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelStart); } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			frameCount++;
			s_time += dt;
			deltaTime = dt * timeScale;
			unscaledDeltaTime = dt;
		}

		internal static void OnSceneLoaded() { s_levelStart = s_time; }

		internal static void Reset()
		{
			s_time = s_levelStart = 0;
			frameCount = 0;
			deltaTime = unscaledDeltaTime = 0f;
			timeScale = 1f;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}

	/// <summary>Keys come from the host: a press is down for one frame and released the next; a hold stays down.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		static readonly List<(KeyCode key, bool down)> s_queue = new List<(KeyCode, bool)>();

		public static int touchCount { get { return 0; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }

		/// <summary>Presses the key in the next frame and releases it in the one after.</summary>
		public static void Press(KeyCode key)
		{
			s_queue.Add((key, true));
			s_queue.Add((key, false));
		}

		public static void Hold(KeyCode key) { s_queue.Add((key, true)); }
		public static void Release(KeyCode key) { s_queue.Add((key, false)); }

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

	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>The folder the host gives the game for its files (saves, downloads).</summary>
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static string version { get { return "1.0"; } }

		/// <summary>Set once the game asks to quit; the host stops.</summary>
		public static bool quitRequested { get; private set; }

		public static event LogCallback logMessageReceived;

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quitRequested = true;
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static AsyncOperation LoadLevelAsync(int index) { return Player.LoadSceneAsync(index); }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		internal static void ResetQuit() { quitRequested = false; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>A phone held in landscape.</summary>
	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static float dpi { get { return 320f; } }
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
		/// <summary>Where log lines go (standard output unless the host or a test says otherwise).</summary>
		public static TextWriter Out { get; set; } = Console.Out;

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
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

		public static void LogException(Exception e)
		{
			Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);
			lock (Out)
				Out.WriteLine(e.StackTrace);
		}


		static string Str(object o) { return o == null ? "Null" : o.ToString(); }
	}
}

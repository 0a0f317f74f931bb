namespace ZENLANIX
{
	/// <summary>The game's logger under its older name: hands every call on to FC.Debug.</summary>
	public static class Debug
	{
		public static void Log(object message) { FC.Debug.Log(message); }
		public static void LogWarning(object message) { FC.Debug.LogWarning(message); }
		public static void LogError(object message) { FC.Debug.LogError(message); }
		public static void LogFormat(string format, params object[] args) { FC.Debug.LogFormat(format, args); }
	}
}

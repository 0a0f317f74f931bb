// Stand-in for UnityEngine.Caching and Network: the engine's download cache (none is kept here: downloads
// are stored by the game's own code) and the player's network address (this machine, seen locally).
namespace UnityEngine
{
	public static class Caching
	{
		/// <summary>There is no engine cache to clear; true, as a clean that succeeded.</summary>
		public static bool CleanCache() { return true; }
	}

	public struct NetworkPlayer
	{
		public string ipAddress { get { return "127.0.0.1"; } }
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}
}

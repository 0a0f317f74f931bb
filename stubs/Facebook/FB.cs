// Stand-in for the social sign-in SDK (Facebook.Unity.FB): Init completes; a login is cancelled (nobody
// signs in) unless a test sets TestUserId (or SOCIAL_TEST_USER_ID); graph calls fail, as there is no social network to reach.
// Every answer comes one frame later on the main thread.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
	public static class FB
	{
		/// <summary>
		/// Test switch: null (the default) makes every login answer "cancelled". A test sets a user id,
		/// and the next login signs that user in. Tests set it back. A test that runs the game in its
		/// own process sets it there with the environment variable SOCIAL_TEST_USER_ID.
		/// </summary>
		public static string TestUserId = System.Environment.GetEnvironmentVariable("SOCIAL_TEST_USER_ID");

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			UnityEngine.Debug.Log("FB.Init");
			UnityEngine.StandIn.Player.RunNextFrame(() =>
			{
				IsInitialized = true;
				if (onInitComplete != null)
				{
					onInitComplete();
				}
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			UnityEngine.Debug.Log("FB.LogInWithReadPermissions: " + string.Join(",", permissions ?? Enumerable.Empty<string>()));
			string userId = TestUserId;
			UnityEngine.StandIn.Player.RunNextFrame(() =>
			{
				var result = new Result();
				if (userId == null)
				{
					result.Cancelled = true;
				}
				else
				{
					AccessToken.CurrentAccessToken = new AccessToken(userId);
					result.ResultDictionary = new Dictionary<string, object> { { "user_id", userId } };
				}
				if (callback != null)
				{
					callback(result);
				}
			});
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			UnityEngine.Debug.Log(string.Format("FB.API: {0} {1}", method, query));
			UnityEngine.StandIn.Player.RunNextFrame(() =>
			{
				if (callback != null)
				{
					callback(new Result { Error = "The social network can't be reached from the stand-in." });
				}
			});
		}
	}
}

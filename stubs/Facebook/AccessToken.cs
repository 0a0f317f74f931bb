// Stand-in for the social sign-in SDK's session (Facebook.Unity.AccessToken): who is signed in.
namespace Facebook.Unity
{
	public class AccessToken
	{
		/// <summary>The signed-in user's session, or null when nobody is signed in.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; private set; }

		internal AccessToken(string userId)
		{
			UserId = userId;
		}
	}
}

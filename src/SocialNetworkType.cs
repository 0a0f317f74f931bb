/// <summary>
/// The social networks a player id can come from (sent to the server as an int).
/// </summary>
public enum SocialNetworkType
{
	Facebook = 1,
}

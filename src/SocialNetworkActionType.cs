/// <summary>
/// The action of a social network app request ("send", "askfor", "turn"), parsed with its first
/// letter upper-cased; None when the request names none.
/// </summary>
public enum SocialNetworkActionType
{
	None,
	Send,
	Askfor,
	Turn,
}

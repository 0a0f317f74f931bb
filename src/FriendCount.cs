/// <summary>
/// Message carrying a count and a device id, checked through ValidatingMessage.
/// </summary>
public class FriendCount : ValidatingMessage
{
	public FriendCount() { }

	public int cnt;
	public string deviceId;
}

/// <summary>
/// A message signed with the game's hash: hash is SimpleHash of the UTF-8 bytes of
/// GetHashMessage(). rid is the random id of the request a server answer belongs to, so an answer
/// can be checked against the request that asked for it.
/// </summary>
public abstract class ValidatingMessage
{
	protected const string COMMA = ",";

	public int rid;
	public string hash;

	/// <summary>
	/// The text the hash covers. Messages list their own fields; the default covers only rid.
	/// </summary>
	public virtual string GetHashMessage()
	{
		return rid.ToString("d");
	}

	private string ComputeHash()
	{
		return SimpleHash.Hash(HelperMethods.GetBytesUtf8(GetHashMessage()));
	}

	public void SetHash()
	{
		hash = ComputeHash();
	}

	/// <summary>
	/// True when the hash matches the message and, for a non-zero expected id, the message carries
	/// that id. An expected id of 0 checks the hash only.
	/// </summary>
	public bool ValidateMessage(int expectedRid = 0)
	{
		if (expectedRid != 0 && rid != expectedRid)
		{
			return false;
		}
		if (string.IsNullOrEmpty(hash))
		{
			return false;
		}
		return hash == ComputeHash();
	}
}

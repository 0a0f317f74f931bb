/// <summary>
/// Facts about the store platform the game runs on.
/// </summary>
public class PlatformChecker
{
	private static PlatformChecker _instance;

	public static PlatformChecker Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PlatformChecker();
			}
			return _instance;
		}
	}

	/// <summary>
	/// The prefix an iOS store build puts before its skus; empty elsewhere, where skus are used as
	/// they are.
	/// </summary>
	public string _specialItunesSuffix = string.Empty;
}

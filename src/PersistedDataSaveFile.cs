/// <summary>
/// A save file: a signed message (its hash is checked when it is loaded) that belongs to a player.
/// </summary>
public abstract class PersistedDataSaveFile : ValidatingMessage
{
	protected PersistedDataSaveFile()
	{
	}

	/// <summary>The guid of the player the save belongs to.</summary>
	public abstract string GetGuid();

	/// <summary>A one-line summary for the log.</summary>
	public abstract string GetSaveInfo();
}

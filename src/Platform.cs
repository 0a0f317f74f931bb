/// <summary>
/// The platform a save was written on (PersistedData.platform).
/// </summary>
public enum Platform
{
	MOBILE,
}

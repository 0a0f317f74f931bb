/// <summary>
/// Base of the records of changes made to the saved data; each says whether it is applied
/// asynchronously.
/// </summary>
public abstract class PersistedDataChangeInfoBase
{
	protected bool _isAsync = true;
}

/// <summary>
/// Record of the free-spins multiplier option the player picked. The choice goes into the save's
/// generic key-value collection under the machine's id and the save is written at once, so free
/// spins resumed after a restart keep it.
/// </summary>
public class PersistedDataChangeInfoCustomFreeSpinsMultiplier : PersistedDataChangeInfoBase
{
	private const string KEY_PREFIX = "free_spins_multipliers_";

	private static string Key(Brain brain)
	{
		return KEY_PREFIX + brain._slotMachineModel._id;
	}

	public static void SetMultipliers(Brain brain, FreeSpinsWithMultipliers.Multipliers multipliers)
	{
		brain.GetGenericKeyValueCollection().Set(Key(brain), (int)multipliers);
		DataPersister.instance.SaveData();
	}

	/// <summary>
	/// The saved option for the current machine, or the lowest one when none was saved.
	/// </summary>
	public static FreeSpinsWithMultipliers.Multipliers GetMultipliers(Brain brain)
	{
		int saved = 0;
		GenericKeyValueCollection collection = brain.GetGenericKeyValueCollection();
		if (collection != null)
		{
			collection.TryGetInt(Key(brain), out saved);
		}
		return (FreeSpinsWithMultipliers.Multipliers)saved;
	}
}

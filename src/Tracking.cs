using System.Collections.Generic;

/// <summary>
/// Records the player's first-step milestones in the save.
/// </summary>
public static class Tracking
{
	/// <summary>Marks the objective done; logs the first time only.</summary>
	public static void CompleteObjective(TrackingObjective objective)
	{
		PersistedData pd = DataPersister.instance._data;
		if (pd.completedObjectives == null)
		{
			pd.completedObjectives = new HashSet<int>();
		}
		if (pd.completedObjectives.Add((int)objective))
		{
			FC.Debug.Log("Tracking: completed objective " + objective);
		}
	}
}

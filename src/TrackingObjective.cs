/// <summary>
/// Milestones of the player's first steps; each is recorded once in the save
/// (PersistedData.completedObjectives keeps their values, so values never change).
/// </summary>
public enum TrackingObjective
{
	SawScreenCoins = 1,
	SawOutOfMoneyMessage = 2,
}

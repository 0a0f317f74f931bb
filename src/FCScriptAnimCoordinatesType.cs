/// <summary>
/// Whether a scripted animation's target position is in world space or local to the parent.
/// </summary>
public enum FCScriptAnimCoordinatesType
{
	World,
	Local
}

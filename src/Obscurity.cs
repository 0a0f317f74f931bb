/// <summary>
/// Mask ids of the lobby cards' sprite masks. The cards themselves take one bit each from 1 to 128
/// (by sibling index), so the unlock animation's mask takes the bit above them.
/// </summary>
public static class Obscurity
{
	public enum ObscurityMasks
	{
		LOCK_ANIMATION = 256
	}
}

/// <summary>
/// Which art resolution to use: chosen from the screen, or forced to 1x or 2x.
/// </summary>
public enum PlatformResolutionPlatform
{
	AutoDetect,
	OneX,
	TwoX,
}

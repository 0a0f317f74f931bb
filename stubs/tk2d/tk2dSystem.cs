// Stand-in for 2D Toolkit's tk2dSystem: the platform name ("1x", "2x") whose sprite collections load.
public static class tk2dSystem
{
	public static string CurrentPlatform { get; set; } = "";
}

using UnityEngine;

/// <summary>
/// Brain's settings that the scene sets: which art resolution to use.
/// </summary>
public class BrainPrefab : MonoBehaviour
{
	public PlatformResolutionPlatform _platformResolution = PlatformResolutionPlatform.AutoDetect;
}

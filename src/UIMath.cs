using UnityEngine;

/// <summary>
/// Math for UI motion.
/// </summary>
public static class UIMath
{
	/// <summary>
	/// The share of the remaining distance a spring of the given strength covers in deltaTime
	/// seconds: each millisecond it covers strength/1000 of what is left, so the result is
	/// 1 - (1 - strength/1000)^ms, independent of the frame rate. deltaTime is capped at a second.
	/// </summary>
	public static float SpringLerp(float strength, float deltaTime)
	{
		if (deltaTime > 1f)
		{
			deltaTime = 1f;
		}
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float step = Mathf.Clamp01(0.001f * strength);
		return 1f - Mathf.Pow(1f - step, ms);
	}
}

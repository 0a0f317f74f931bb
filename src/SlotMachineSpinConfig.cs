/// <summary>
/// Serializable spin settings: start delays, speeds for several grid layouts, spin and suspense
/// timings, and five nested phase configs; fields without initializers start at zero.
/// </summary>
[System.Serializable]
public class SlotMachineSpinConfig
{
	public float _delayBeforeFirstReelStartSpin;

	public float _delayBetweenReelsToStartSpin;

	public int _reelSpeedSuddenStopTuner;

	public float _spinSpeed = 10f;

	public float _spinSpeed4x5 = 18f;

	public float _spinSpeed3x3 = 20f;

	public float _firstReelSpinTime = 1.5f;

	public float _spinTimeDelta = 0.5f;

	public float _suspenseTimeDelta = 5f;

	/// <summary>
	/// Five entries that stay at 1 for the first two and rise to 3 for the last; Unity serializes
	/// the array, so its length can change after creation.
	/// </summary>
	public float[] _suspenseReelMultiplier = new float[5]
	{
		1f,
		1f,
		1.5f,
		2f,
		3f
	};

	public float _timeForSuddenStop = 0.25f;

	public SlotMachine.BreathUpConfig _breathUp = new SlotMachine.BreathUpConfig();

	public SlotMachine.AccelerationConfig _acceleration = new SlotMachine.AccelerationConfig();

	public SlotMachine.MidSpinConfig _midSpin = new SlotMachine.MidSpinConfig();

	public SlotMachine.DecelerationConfig _deceleration = new SlotMachine.DecelerationConfig();

	public SlotMachine.BounceBackConfig _bounceBack = new SlotMachine.BounceBackConfig();
}

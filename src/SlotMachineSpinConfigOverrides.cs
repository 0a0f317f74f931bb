/*
 * Holds one serializable boolean flag for each spin-timing setting: overall speeds, time deltas,
 * sudden-stop tuning and the individual spin phases. It contains no logic.
 */
using UnityEngine;

[System.Serializable]
public class SlotMachineSpinConfigOverrides
{
	public bool _spinSpeed;
	public bool _spinSpeed4x5;
	public bool _spinSpeed3x3;
	public bool _firstReelSpinTime;
	public bool _delayBeforeFirstReelStartSpin;
	public bool _delayBetweenReelsToStartSpin;
	
	public bool _spinTimeDelta;
	public bool _suspenseTimeDelta;
	public bool _suspenseReelMultiplier;
	
	public bool _reelSpeedSuddenStopTuner;
	public bool _timeForSuddenStop;
	
	//individual spin times
	public bool _breathUp;
	public bool _acceleration;
	public bool _midSpin;
	public bool _deceleration;
	public bool _bounceBack;
}

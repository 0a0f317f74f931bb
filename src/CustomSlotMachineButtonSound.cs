/*
 * Just before the reels spin, plays the spin clip if the spin button was the latest pressed, else
 * the max-bet clip, with Important priority; nothing plays when the chosen clip has no audio.
 */
using UnityEngine;

public class CustomSlotMachineButtonSound : MonoBehaviour {

	public FCSoundClip _maxBetSound;
	public FCSoundClip _spinSound;

	private SlotMachine _sm;

	void Awake()
	{
		_sm = SlotMachine.instance;
		_sm.OnBeforeSpinReels += OnBeforeSpinReels;
	}

	void OnBeforeSpinReels()
	{
		bool useSpin = (_sm._uiManagerSlotMachine._latestButtonPressed == _sm._uiManagerSlotMachine._spinButton);
	
		FCSoundClip clip = (useSpin ? _spinSound : _maxBetSound);
		if (clip._audioClip != null) {
			AudioPlayer.instance.PlaySoundEffect(clip, priority: AudioPlayer.SoundGroup.Important);
		}
	}
}

using UnityEngine;

/// <summary>
/// The game's shared sounds and music, set up on the "global-audio" prefab that AudioPlayer loads
/// from Resources.
/// </summary>
public class AudioPlayerGlobalAudio : MonoBehaviour
{
	#region Music
	public FCMusicClip _lobbyMusic;
	public FCMusicClip _levelUpMainMusic;
	public FCMusicClip _dailyBonusMusic;
	#endregion

	#region UI
	public FCSoundClip _uiButtonClick;
	public FCSoundClip _menuSlideClosedOut;
	public FCSoundClip _lobbyAmbience;
	#endregion

	#region Unlocking
	public FCSoundClip _unlockKeyHit;
	public FCSoundClip _unlockLockSpin;
	public FCSoundClip _unlockUnlock;
	#endregion

	#region Slot machine
	public FCSoundClip[] _defaultReelSpinLoops;
	public FCSoundClip _defaultToBonusSound;
	public FCSoundClip _defaultToScatterSound;
	public FCSoundClip _jackpotWinner;
	#endregion

	#region Coins and stars
	public FCSoundClip[] _coinHit;
	public FCSoundClip _coinAccentStart;
	public FCSoundClip _coinAccentLoop;
	public FCSoundClip _coinAccentEnd;
	public FCSoundClip[] _starAccent;
	#endregion

	#region Level up
	public FCSoundClip _levelUpTrigger;
	public FCSoundClip _levelUpReward;
	public FCSoundClip _levelUpSecondaryMusic;
	#endregion

	#region Daily bonus
	public FCSoundClip _dailyBonusTrigger;
	public FCSoundClip _dailyBonusCounter;
	/// <summary>One per wheel that lands on a win, in order.</summary>
	public FCSoundClip[] _dailyBonusWooshWins;
	public FCSoundClip _dailyBonusWooshFail;
	public FCSoundClip _dailyBonusWooshTotal;
	public FCSoundClip _dailyBonusCollect;
	#endregion

	#region Prizes
	public FCSoundClip _prizeCoins;
	public FCSoundClip _prizeExperience;
	public FCSoundClip _prizeKey;
	public FCSoundClip _prizeMaxBet;
	public FCSoundClip _prizeVipPoints;
	#endregion

	/// <summary>
	/// The sound played when a prize of this kind is given.
	/// </summary>
	public FCSoundClip GetSoundForPrize(TreasurePrizeType prizeType)
	{
		switch (prizeType)
		{
			case TreasurePrizeType.ExperienceVariableAmount:
				return _prizeExperience;
			case TreasurePrizeType.Key:
				return _prizeKey;
			case TreasurePrizeType.MaxBet:
				return _prizeMaxBet;
			case TreasurePrizeType.VIPPoints:
				return _prizeVipPoints;
			default:
				return _prizeCoins;
		}
	}
}

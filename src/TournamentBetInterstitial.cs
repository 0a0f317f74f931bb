using UnityEngine;

/// <summary>
/// Tells the player the tournament counts only spins at its minimum bet or more, and offers to raise
/// the machine's bet to it.
/// </summary>
public class TournamentBetInterstitial : FullScreenWindow
{
	public static TournamentBetInterstitial instance;

	public TextBoxProxy _minBetText;

	public override void Awake()
	{
		instance = this;
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		_minBetText.text = string.Format("Bet {0:N0} or more to play in the tournament!", TournamentDataManager.instance.GetMinBetAmount());
		DoneLoading();
	}

	/// <summary>
	/// Raises the bet to the tournament's minimum (never lowers it), then closes.
	/// </summary>
	public void BetButtonClicked()
	{
		int minBetIndex = TournamentDataManager.instance.GetMinBetIndex();
		SlotMachine machine = SlotMachine.instance;
		if (minBetIndex != -1 && machine._model._currentBetAmountIndex < minBetIndex)
		{
			machine.ChangeBetIndex(minBetIndex - machine._model._currentBetAmountIndex);
		}

		Hide(true);
	}
}

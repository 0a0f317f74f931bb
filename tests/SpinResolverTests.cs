using UnityEngine;
using Xunit;

/// <summary>
/// The spin resolver on a theme's tuning text, in the parser's format: boards set by hand go through
/// the resolver and the spin summary, as a lines game's spin does (GetSpinResults calls
/// ProcessSpinResult; then GetSpinResultSummary).
/// </summary>
public class SpinResolverTests
{
	// Two paylines (middle row, top row); A and K pay from the left; W, S and B are on the strips.
	const string Tuning = @"
payline line1 { 2,2,2,2,2 }
payline line2 { 1,1,1,1,1 }
pay 100,20,5 on left 1 A
pay 200,40,10 on left 1 K
reel 1: { A,K,Q,J,W,S,B }
reel 2: { A,K,Q,J,W,S,B }
reel 3: { A,K,Q,J,W,S,B }
reel 4: { A,K,Q,J,W,S,B }
reel 5: { A,K,Q,J,W,S,B }
";
	const double Bet = 100;

	static SpinResultSummary Spin(params string[] rows)
	{
		Brain brain = RuleWorld.Boot();
		new GameObject("ExpManager").AddComponent<ExpManager>();
		// The machine's own Awake builds its reels and views; the rules need only its model.
		GameObject machine = new GameObject("SlotMachine");
		machine.SetActive(false);
		SlotMachine view = machine.AddComponent<SlotMachine>();
		view._symbolCollectionManager = machine.AddComponent<SymbolCollectionManager>();
		view._symbolCollectionManager.InitModel(view);
		var model = new SlotMachineModel(brain, view);

		var theme = new GameObject("Theme").AddComponent<SlotMachineThemeConfig>();
		theme._reelConfigId = SlotReelModel.ReelConfigId.Config3x5;
		theme._useSlotDesignerTuning = true;
		theme._tuningConfig = new TextAsset(Tuning);
		model._themeConfig = theme;
		model._spinResolver.LoadDataNew(theme);
		model._lastBetAmount = Bet;

		// rows top to bottom, one symbol code per reel
		var board = new SymbolSpriteData[5, rows.Length];
		for (int row = 0; row < rows.Length; row++)
		{
			string[] codes = rows[row].Split(' ');
			for (int reel = 0; reel < 5; reel++)
				board[reel, row] = new SymbolSpriteData(SlotMachineSpinResolverModel.StringToSymbolValue(codes[reel]));
		}
		return model.GetSpinResultSummary(model._spinResolver.ProcessSpinResult(board));
	}

	[Fact]
	public void LineWinPaysBetTimesPayOverLines()
	{
		SpinResultSummary summary = Spin("Q J E N T", "A A A J Q", "E N Q J T");
		Assert.Equal(Bet * 5 / 2, summary._totalPayout);
	}

	[Fact]
	public void WildSubstitutesInTheLine()
	{
		SpinResultSummary summary = Spin("Q J E N T", "K W K K J", "E N Q J T");
		Assert.Equal(Bet * 40 / 2, summary._totalPayout);
	}

	[Fact]
	public void ScattersAnywhereGiveFreeSpins()
	{
		SpinResultSummary summary = Spin("S J E N T", "J Q T E N", "E S S S T");
		Assert.Equal(SlotMachineModel.FREE_SPINS + 1, summary._freeSpins);
		Assert.Equal(0, summary._totalPayout);
	}

	[Fact]
	public void ThreeBonusSymbolsGiveTheMiniGame()
	{
		Assert.Equal(1, Spin("B J E N T", "J Q B E N", "E N Q J B")._minigamePlays);
	}

	[Fact]
	public void LosingBoardPaysNothing()
	{
		// two in a row, three apart, and too few scatters and bonus symbols
		SpinResultSummary summary = Spin("A A K Q J", "K A K A K", "S B E N S");
		Assert.Equal(0, summary._totalPayout);
		Assert.Equal(0, summary._freeSpins);
		Assert.Equal(0, summary._minigamePlays);
	}
}

using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>Bets offered per level and levels gained from XP, from the tuning the server sends.</summary>
public class BetAndXpTests
{
	[Fact]
	public void BetAmountsFollowThePlayersLevel()
	{
		RuleWorld.Boot();
		RuleWorld.ReceiveTuning(new TuningData { betAmounts = "# bets per level\n1-4:100,200,500\r\n5:1000,2000\n6-9:5000" });
		// the machine adds its bet manager when it wakes, after the tuning has come
		new GameObject("SlotMachine").AddComponent<BetAmountManager>();

		Assert.Equal(new double[] { 100, 200, 500 }, BetAmountManager.GetBetAmountsForLevel(4));
		Assert.Equal(new double[] { 1000, 2000 }, BetAmountManager.GetBetAmountsForLevel(5));
		// past every range: the last line
		Assert.Equal(new double[] { 5000 }, BetAmountManager.GetBetAmountsForLevel(40));
	}

	[Fact]
	public void XpThatCrossesALevelRaisesTheLevelOnce()
	{
		RuleWorld.Boot();
		new GameObject("ExpManager").AddComponent<ExpManager>();
		new GameObject("KeyManager").AddComponent<KeyManager>();
		Player.Frame();
		// XP needed to leave each level, from level 0
		RuleWorld.ReceiveTuning(new TuningData { xpLevels = "0,0\n1,100\n2,300\n3,600", levelCap = 50 });
		ExpManagerModel xp = Brain.instance._xp;
		int raised = 0;
		xp._onLevelIncreased += level => raised++;

		xp.AddExperienceRaw(99);
		Assert.False(xp.WillLevelUp());
		xp.AddExperienceRaw(51);
		Assert.True(xp.WillLevelUp());
		xp.IncrementLevel();

		Assert.Equal(1, raised);
		Assert.Equal(2, xp._expLevel);
		Assert.Equal(50, xp._expAmount);
		Assert.Equal(300, xp._nextExpAmount);
		Assert.False(xp.WillLevelUp());
	}
}

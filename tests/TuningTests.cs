using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>Tuning data fields applied by the managers that read them when the tuning arrives.</summary>
public class TuningTests
{
	/// <summary>
	/// Builds tuning with count VIP tiers, every list the same length, each tier needing 1000
	/// points.
	/// </summary>
	static TuningData VipTiers(int count)
	{
		return new TuningData
		{
			vipNames = Enumerable.Range(1, count).Select(i => "Tier" + i).ToList(),
			vipPointsToNextLevel = Enumerable.Repeat(1000, count).ToList(),
			vipCoinPackageMult = Enumerable.Repeat(1f, count).ToList(),
			vipPointMultiplier = Enumerable.Repeat(1f, count).ToList(),
			vipXpMultiplier = Enumerable.Repeat(1f, count).ToList(),
			vipService = Enumerable.Repeat(0, count).ToList(),
			vipBonusKeysUnlocked = Enumerable.Repeat(1, count).ToList(),
			vipDailyGiftMultiplier = Enumerable.Repeat(1f, count).ToList(),
		};
	}

	[Fact]
	public void VipTiersComeFromTuningOnlyWhenEveryListIsComplete()
	{
		Brain brain = RuleWorld.Boot();
		var vip = new VipManagerModel(brain);
		// With 900 points, the player is at level 2 of the built-in tiers (past 150 and 500) but
		// at level 0 of tuned tiers that need 1000 each.
		brain._pd.vipPoints = 900;

		// one tier short: the built-in tiers stay (150, 500, 4350 ... points)
		RuleWorld.ReceiveTuning(VipTiers(7));
		Assert.Equal("Bronze", vip.GetNameForVipLevel(0));
		Assert.Equal(2, vip.GetCurrentLevel());

		// With all eight lists complete, the tuned tiers replace the built-in ones.
		RuleWorld.ReceiveTuning(VipTiers(8));
		Assert.Equal("Tier1", vip.GetNameForVipLevel(0));
		Assert.Equal(0, vip.GetCurrentLevel());
	}

	[Fact]
	public void PayersGetTheirOwnHourlyBonusTime()
	{
		Brain brain = RuleWorld.Boot();
		new VipManagerModel(brain);
		RuleWorld.ReceiveTuning(new TuningData { hourlyCollectTime = 3600, hourlyCollectTimePayer = 1800 });

		// With no purchase yet, the player gets the normal hourly time.
		Assert.Equal(3600, BonusModel.GetBonusTime(brain));
		// Buying any SKU makes the player a payer.
		brain._pd.purchasedSkus = new Dictionary<string, int> { { "coins_1", 1 } };
		Assert.Equal(1800, BonusModel.GetBonusTime(brain));
	}
}

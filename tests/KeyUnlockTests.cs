using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>Themes unlocked by keys or by level, from the theme settings in GameSettings.</summary>
public class KeyUnlockTests
{
	static SlotMachineLobbyConfig Theme(string id)
	{
		var theme = new GameObject(id).AddComponent<SlotMachineLobbyConfig>();
		theme._id = id;
		return theme;
	}

	[Fact]
	public void TooFewKeysUnlockNothing()
	{
		Brain brain = RuleWorld.Boot();
		// Machine3 costs 3 keys, and the player is given 2 below, one short.
		GameSettings.instance._themeSpecificSettings = new[] { new GameSettings.ThemeSpecificSettings { _theme = Theme("machine3"), _unlockKeys = 3 } };
		KeyManager keys = new GameObject("KeyManagerUI").AddComponent<KeyManager>();
		keys.SetKeys(2);

		Assert.False(keys.PayAndUnlockTheme("machine3"));
		// A payment that fails must not take any keys.
		Assert.Equal(2, keys._keys);
		Assert.DoesNotContain("machine3", brain._pd.unlockedMachines);
	}

	[Fact]
	public void LevelGatedThemeUnlocksOnReachingItsLevel()
	{
		Brain brain = RuleWorld.Boot();
		GameSettings.instance._themes = new[] { Theme("machine3"), Theme("machine4") };
		GameSettings.instance._themeSpecificSettings = new[]
		{
			new GameSettings.ThemeSpecificSettings { _theme = GameSettings.instance._themes[0], _unlockLevel = 2, _unlockCondition = GameSettings.UnlockCondition.Level },
			new GameSettings.ThemeSpecificSettings { _theme = GameSettings.instance._themes[1], _unlockLevel = 2, _unlockKeys = 4, _unlockCondition = GameSettings.UnlockCondition.Level | GameSettings.UnlockCondition.KeyCount },
		};
		new GameObject("ExpManager").AddComponent<ExpManager>();
		new GameObject("KeyManagerUI").AddComponent<KeyManager>();
		// Runs one frame so the new managers have started before the tuning arrives.
		Player.Frame();
		RuleWorld.ReceiveTuning(new TuningData { xpLevels = "0,0\n1,100\n2,300", levelCap = 50 });
		Assert.DoesNotContain("machine3", brain._pd.unlockedMachines);

		// Reaching level 2 unlocks machine3, whose only condition is the level.
		brain._xp.AddExperienceRaw(100);
		brain._xp.IncrementLevel();
		Assert.Contains("machine3", brain._pd.unlockedMachines);
		// a theme that also costs keys waits for them
		Assert.DoesNotContain("machine4", brain._pd.unlockedMachines);
	}
}

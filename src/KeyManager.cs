using UnityEngine;

/// <summary>
/// A class built to handle the acquiring and using of keys that are required to unlock themes in the game.
/// </summary>
public class KeyManager : FCMonoBehaviour {
    Brain _brain;

	/// <summary>
	/// Holds the current amount of keys the player has.
	/// </summary>
	public int _keys {
		// Stored as a number in persisted data and rounded here; every set writes it back and
		// saves at once.
		get { return Mathf.RoundToInt(_brain._pd.keyCount); }
		private set {
            _brain._pd.keyCount = value;
			DataPersister.instance.SaveData(true);
        }
	}
	public System.Action OnStart;
	public static System.Action<int> OnMachineUnlock;
	public System.Action<bool> OnDataChange;

	void Awake () {
		_brain = Brain.instance;
		_brain._keyManager = this;
	}

	void Start() {
		DataPersister.instance.AddOnDataLoadedCallback((data) =>
		{
			// Reassigning the loaded value saves it straight away through the setter.
			_keys = (int)data.keyCount;
			OnKeyAmountChange(true);
		});
	}

	/// <summary>
	/// Calls OnStart so other classes subscibed to it know there is a KeyManager available.
	/// </summary>
	public void DelayedStart() {
        if(OnStart != null) {
			OnStart();
		}
	}

	/// <summary>
	/// Resets the player's keys to the default START_KEYS value from our GameConsts.
	/// </summary>
	public void ResetKeys() {
		_keys = _brain._gameConsts.START_KEYS;
	}

	/// <summary>
	/// Adds a certain amount of keys to the player's current key total, and updates our key count.
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void AddKeys(int amount, bool updateView = true) {
		//never take keys
		amount = Mathf.Max(0, amount);
		// Negative amounts are clamped to 0 above, so this only adds.
		FC.Debug.LogFormat("KeyManager.AddKeys: {0} + {1}", _keys, amount);
		_keys += amount;
		OnKeyAmountChange(updateView);
	}

	/// <summary>
	/// Subtracts a certain amount of keys from the player's total, and updates our key count.
	/// </summary>
	/// <returns><c>true</c>, if keys was subtracted, <c>false</c> if the buyer does not have enough keys.</returns>
	/// <param name="amount">Amount.</param>
	public bool SubtractKeys(int amount, bool updateView = true) {
		// No partial spend; the count is left unchanged when keys are short.
		if(_keys < amount) {
			return false;
		}

		_keys -= amount;
		OnKeyAmountChange(updateView);
		return true;
	}

	/// <summary>
	/// Sets the amount of keys the player has, and updates our key count.
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void SetKeys(int amount, bool updateView = true) {
		_keys = amount;
		OnKeyAmountChange(updateView);
	}

	void OnKeyAmountChange(bool updateView) {
		if(OnDataChange != null) {
			OnDataChange(updateView);
		}
	}

	/// <summary>
	/// Attempts to pay for and unlock the specified theme.
	/// </summary>
	/// <returns><c>true</c> if the player can afford the theme, and it is successfully unlocked,
	/// <c>false</c> if the player does not have enough keys to unlock the theme.</returns>
	/// <param name="themeId">The theme of the machine being unlocked.</param>
	public bool PayAndUnlockTheme (string themeId, System.Action onThemeUnlock = null) {
		//get key cost based on how many themes the player has unlocked
		int cost = NextMachineUnlockKeyCost(themeId);
		// Keys are taken before unlocking and refunded if the theme was already unlocked, so the
		// player never loses keys on a no-op.
		if (!SubtractKeys(cost)) {
			//unable to afford the theme
			return false;
		}
		bool unlocked = UnlockTheme(themeId, onThemeUnlock);
		if(!unlocked) {
			//return keys if they weren't actually able to be spent
			AddKeys(cost);
		}
		return unlocked;
	}
		
	/// <summary>
	/// Unlocks the specified theme.
	/// </summary>
	/// <returns><c>true</c>, if theme was added to the player's unlocked themes, false if the player already had that theme unlocked.</returns>
	/// <param name="themeId">Machine theme.</param>
	public bool UnlockTheme (string themeId, System.Action onThemeUnlock = null) {
		var pd = _brain._pd;
		string theme = themeId;
		if(pd.unlockedMachines.Contains(theme)) {
			//already unlocked
			return false;
		}
		// Listeners receive the unlocked count before this theme is added.
		if (OnMachineUnlock != null) {
			OnMachineUnlock(pd.unlockedMachines.Count);
		}
		pd.unlockedMachines.Add(theme);
        if (onThemeUnlock != null) {
            onThemeUnlock();
        }

        OnThemeUnlocked();
		return true;
	}

	public bool UnlockThemesOnLevelUp () {
		bool unlockedAnyThemes = false;
		foreach (SlotMachineLobbyConfig lobbyConfig in GameSettings.instance._themes) {
			GameSettings.ThemeSpecificSettings settings = GameSettings.instance.GetThemeSettings(lobbyConfig._id);
			//only unlock themes due to level up
			if (settings != null && settings.RequiresLevel () && !settings.RequiresKeys () && _brain._xp._expLevel >= settings._unlockLevel) {
				unlockedAnyThemes |= UnlockTheme(lobbyConfig._id, null);
			}
		}
		return unlockedAnyThemes;
	}

    /// <summary>
    /// Handles effects to make when any theme is unlocked.
    /// </summary>
	void OnThemeUnlocked () {
		DataPersister.instance.SaveData(true);
		if(UILobby.instance != null) {
			UILobby.instance.ResetLockedStatus();
		}
	}

	/// <summary>
	/// Gets the cost of the next machine unlock in keys.
	/// </summary>
	/// <returns>Number of keys needed to pay for the next machine unlock.</returns>
	public int NextMachineUnlockKeyCost (string themeId) {
		GameSettings.ThemeSpecificSettings settings = GameSettings.instance.GetThemeSettings(themeId);
		if(settings != null) {
			if(settings.RequiresKeys()) {
				return settings._unlockKeys;
			} else {
				return 0;
			}
		}

		//without theme settings, the key cost is determined by how many machines the player
		//has unlocked beyond the default machines
		PersistedData pd = _brain._pd;
		// Example: 3 initial themes and 4 unlocked give one extra, so the cost is 3; fewer than
		// the initial count falls to the default of 5.
		int defaultMachinesCount = _brain._gameConsts.INITIAL_THEMES.Count;
		int extraMachineCount = pd.unlockedMachines.Count - defaultMachinesCount;
		switch (extraMachineCount) {
		case 0: return 2;
		case 1: return 3;
		default: return 5;
		}
	}
}

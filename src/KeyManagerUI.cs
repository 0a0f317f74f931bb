using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Core;

/// <summary>
/// Class responsible for displaying the KeyManager's keys on the correct place on the screen.
/// </summary>
public class KeyManagerUI : MonoBehaviour {
	/// <summary>
	/// Text object which will be displaying the amount of keys the player has.
	/// </summary>
	public TextBoxProxy _text;
	/// <summary>
	/// Where the key animation will start from, most likely where we will have the HUD key itself.
	/// </summary>
	public Transform _keyLocator;
	/// <summary>
	/// The whole panel that holds the keys and text, we move this instead of individual objects.
	/// </summary>
	public Transform _panelT;
	/// <summary>
	/// The UI position for the lobby screen.
	/// </summary>
	public Transform _posLobby;
	/// <summary>
	/// The UI position for the HUD keys.
	/// </summary>
	public Transform _posGame;
	/// <summary>
	/// The prefab of the small key.
	/// </summary>
	public Transform _smallKeyPreafab;
	/// <summary>
	/// The key manager.
	/// </summary>
	[HideInInspector]
	public KeyManager _keyManager;
	/// <summary>
	/// The transform of the object this is attached to.
	/// </summary>
	[HideInInspector]
	public Transform _t;
	/// <summary>
	/// The KeyManagerWindow prefab.
	/// </summary>
	public KeyManagerWindow _keyManagerWindowPrefab;
	/// <summary>
	/// The KeyManagerWindow object that is created from our prefab.
	/// </summary>
	[HideInInspector]
	public KeyManagerWindow _keyManagerWindow;

    public static KeyManagerUI instance;
	/// <summary>
	/// The key count currently displayed on this screen. KeyManager is the one that actually stores how many
	/// keys a player has, this just displays them.
	/// </summary>
	private int _displayedKeys;

	bool _themeWasUnlocked;

	float _showTime;

	/// <summary>
	/// Subscribes in Awake so the first OnStart and data-load events update the display.
	/// </summary>
	void Awake() {
		instance = this;

		_t = transform;
		_keyManager = GetComponent<KeyManager>();
		if(_keyManager != null) {
			_keyManager.OnDataChange += OnDataChange;
			_keyManager.OnStart += ()=>OnDataChange(true);
		} else {
			FC.Debug.LogError("Key manager not created.");
		}

		// Set here as a starting value; each window resets it when it opens.
		_showTime = Time.time;
	}

	/// <summary>
	/// Sets the text display to the amount of keys the player has.
	/// </summary>
	/// <param name="keys">Number of keys the player has.</param>
	public void SetKeys (int keys) {
		if(_text == null) {
			return;
		}
		_displayedKeys = keys;
		_text.text = keys.ToString();
	}

	/// <summary>
	/// Ensures the key count display is synced with the actual key count.
	/// </summary>
	public void SyncKeys() {
		SetKeys(_keyManager._keys);
	}

	/// <summary>
	/// Adds the specified keys to the key count display.
	/// </summary>
	/// <param name="keys">Keys.</param>
	public void AddKeys(int keys) {
		// Display only; the stored count in KeyManager does not change.
		SetKeys(_displayedKeys + keys);
	}

	/// <summary>
	/// Moves the main window to the position that is on the HUD.
	/// </summary>
	public void MoveToGamePos () {
		if (_posGame != null) {
			_panelT.position = _posGame.position;
		}
	}

	/// <summary>
	/// Moves the main window to the position that is on the lobby.
	/// </summary>
	public void MoveToLobbyPos () {
		if(_posLobby != null) {
			_panelT.position = _posLobby.position;
		}
	}

	/// <summary>
	/// Moves the main window to the front of the normal depth for the game UI.
	/// </summary>
	void MoveToFront() {
		// Shifts by a fixed z of 650 in each direction; the two calls must stay paired or the
		// depth drifts.
		_panelT.position += new Vector3(0, 0, -650f);
	}

	/// <summary>
	/// Moves the main window back to the rear of the normal depth for the game UI.
	/// </summary>
	void MoveToBack() {
		_panelT.position += new Vector3(0, 0, 650f);
	}

	/// <summary>
	/// OnClick behavior for the key count display.
	/// </summary>
	public void KeyOnClick() {
	}

	/// <summary>
	/// Creates our key manager window (add key option) for the corresponding theme.
	/// </summary>
	/// <param name="theme">The theme of the machine.</param>
	/// <param name="keyCost">Key cost of the theme.</param>
	/// <param name="hasEnoughKeys">If set to <c>true</c> has enough keys.</param>
	public void ShowWindow (string theme, int keyCost, bool hasEnoughKeys, UnityEngine.Object sender) {
		if(_keyManagerWindowPrefab == null) {
			return;
		}

		// Cleared for each window so the close event is tracked unless this window's buy
		// succeeded.
		_themeWasUnlocked = false;
		_showTime = Time.time;
		_keyManagerWindow = Instantiate(_keyManagerWindowPrefab);
		if (_keyManagerWindow == null) {
			FC.Debug.LogError("Key manager window is null.");
			return;
		}
		_keyManagerWindow._themeId = theme;
		_keyManagerWindow._sender = sender;
		if (sender != null && sender is MonoBehaviour) {
			_keyManagerWindow._expandFromPosition = (sender as MonoBehaviour).transform;
		}
		if (hasEnoughKeys) {
			_keyManagerWindow.SetFromPrefab(keyCost);
		} else {
			// Example: a cost of 1 gives "Requires 1 key", and a cost of 3 gives "Requires 3
			// keys".
			string priceBundle = string.Format("Requires {0} key{1}", keyCost, keyCost == 1 ? "" : "s");
			_keyManagerWindow.SetLocked(keyCost, priceBundle, string.Empty);
		}
        _keyManagerWindow.AddOnCloseCallback(KeyManagerWindowOnClose);
        _keyManagerWindow.OnBuy += KeyManagerWindowOnBuy;
        _keyManagerWindow.OnBeforeDestroy += KeyManagerWindowOnBeforeDestroy;
	}

	/// <summary>
	/// Updates the key count display when the KeyManager's data changes.
	/// </summary>
	/// <param name="updateView">If set to <c>true</c> the display is updated.</param>
	void OnDataChange(bool updateView) {
		FC.Debug.LogFormat("KeyManagerUI.OnDataChange: _keys({0}), _displayedKeys({1}), updateView({2})", _keyManager._keys, _displayedKeys, updateView);
		if(updateView) {
			SetKeys(_keyManager._keys);
		}
	}

	#region Key Manager Window Callbacks
    /// <summary>
    /// Callback run whenever the key manager window gets closed.
    /// </summary>
    void KeyManagerWindowOnClose() {
		// Unhooks buy and close so a later window does not fire these handlers twice; the
		// before-destroy hook stays so the tile still gets its unlock.
		if(_keyManagerWindow != null) {
			_keyManagerWindow.OnBuy -= KeyManagerWindowOnBuy;
			_keyManagerWindow.RemoveOnCloseCallback(KeyManagerWindowOnClose);

			if(!_themeWasUnlocked) {
				// The value is the count of unlocked themes beyond the initial ones.
				var e = new TrackingEvent (TrackingEventCategory.dialog, TrackingEventType.unlock_machine) {
					action = "close",
					val = DataPersister.instance._data.unlockedMachines.Count - Brain.instance._gameConsts.INITIAL_THEMES.Count,
					secs = Time.time - _showTime
				};
				e.machine = _keyManagerWindow._themeId;
				TrackingEngine.UploadEvent (e, true);
			}
		}
    }

	/// <summary>
	/// Callback provided to the theme window 
	/// </summary>
	/// <param name="window">Window.</param>
	void KeyManagerWindowOnBeforeDestroy(KeyManagerWindow window) {
		// Runs the tile unlock only once, after the window has gone, and only if a buy succeeded.
		if(window != null && _themeWasUnlocked) {
			_themeWasUnlocked = false;
			//we know at this point theme has been unlocked.
			UITileNew tile = window._sender as UITileNew;
			if(tile != null) {
				FC.Debug.Log("KeyManagerUI: theme was unlocked, so triggering download: " + tile._theme._id);
				tile.OnUnlock();
			}
		}
	}

	/// <summary>
	/// Callback run when the player opts to buy the theme in the key manager window.
	/// </summary>
	/// <param name="window">Window holding the theme that needs to be unlocked.</param>
	void KeyManagerWindowOnBuy (KeyManagerWindow window) {
		string themeType = window._themeId;
		// The cost is read before paying, because paying adds a theme and may change the cost, and
		// the key animation needs the amount paid.
		int cost = _keyManager.NextMachineUnlockKeyCost(themeType);
		bool didUnlockTheme = _keyManager.PayAndUnlockTheme (themeType, delegate {
			OnThemeUnlock (themeType, false);
		});
		if (didUnlockTheme) {
			AnimateKeys(window._smallKeyT, cost);
			// Sets the display directly, since PayAndUnlockTheme already refreshed the view.
			SetKeys(_keyManager._keys);
			_themeWasUnlocked = true;
			var e = new TrackingEvent (TrackingEventCategory.dialog, TrackingEventType.unlock_machine) {
				action = "unlock",
				val = DataPersister.instance._data.unlockedMachines.Count - Brain.instance._gameConsts.INITIAL_THEMES.Count,
				secs = Time.time - _showTime
			};
			e.machine = themeType;
			TrackingEngine.UploadEvent (e, true);
		} else {
			FC.Debug.LogError("KeyManagerWindowOnBuy: Failed to unlock theme: " + themeType);
		}
	}

	/// <summary>
	/// Handles the effect of a theme being unlocked.
	/// </summary>
	/// <param name="themeType">The theme that was unlocked.</param>
	/// <param name="isDebug">If set to <c>true</c> debug mode is enabled.</param>
	void OnThemeUnlock(string themeType, bool isDebug) {
	}
	#endregion
	#region Animation

	/// <summary>
	/// Animates the keys moving from the key locator to the specified transform.
	/// </summary>
	/// <param name="end">End.</param>
	/// <param name="keyCost">Amount of key prefabs to spawn into the scene.</param>
	void AnimateKeys (Transform end, int keyCost) {
		if(_smallKeyPreafab == null) {
			return;
		}
		Vector3 start = _keyLocator.transform.position;
		AnimateKeys(start, end, keyCost, 0);
	}

	/// <summary>
	/// Animates the keys moving from the specified location into the game.
	/// </summary>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	/// <param name="keyCount">The amount of keys to spawn into the game.</param>
	/// <param name="startDelay">The amount of time to delay before starting to spawn keys.</param>
	public void AnimateKeys (Vector3 start, Transform end, int keyCount, float startDelay = 0, System.Action onComplete = null) {
		AnimateKeys(start, end.position, keyCount, startDelay, onComplete);
	}

	/// <summary>
	/// Animates the keys moving from the specified location into the game.
	/// </summary>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	/// <param name="keyCount">The amount of keys to spawn into the game.</param>
	/// <param name="startDelay">The amount of time to delay before starting to spawn keys.</param>
	public void AnimateKeys (Vector3 start, Vector3 end, int keyCount, float startDelay = 0, System.Action onComplete = null) {
		if (_smallKeyPreafab == null) {
			return;
		}
		// The path bows 50 units along x through the midpoint; every point shares the start z so
		// the keys stay on one depth plane.
		Vector3 middle = (start + end) * 0.5f + new Vector3(50f, 0f, 0f);
		middle.z = start.z;
		end.z = start.z;

		Vector3[] v3 = { start, middle, end };
		// Keys launch 0.3 s apart, each flying for 0.7 s, and stay hidden until their own tween
		// starts.
		for (int i = 0; i < keyCount; ++i) {
			// Copied per loop pass so each closure keeps its own index.
			int index = i;
			Transform key = Instantiate(_smallKeyPreafab) as Transform;
			key.position = start;
			key.gameObject.SetActive(false);
			bool lastKey = i == keyCount - 1;
			HOTween.To(key, 0.7f, new TweenParms()
				.Prop("position", new PlugVector3Path(v3, PathType.Curved))
				.Delay (startDelay + (0.3f * i))
				.OnStart(delegate() {
					key.gameObject.SetActive(true);
					HelperMethods.ChangeLayer(key.gameObject, "Treasure");
				})
				.OnComplete (delegate {
					AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockKeyHit, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
					// Only the last key to land signals the window and calls onComplete; a
					// keyCount of 0 spawns nothing and never calls onComplete.
					if(index == keyCount - 1 && _keyManagerWindow != null) {
						_keyManagerWindow.AnimationIsCompleted();
					}
					if(key != null) {
						Destroy (key.gameObject);
					} 
					if(lastKey && onComplete != null) {
						onComplete();
					}
				})
			);
		}
	}
	#endregion
}

/*
 * Scene component carrying per-game configuration for the lobby, the tiled lobby layout, the slot
 * machine, animation and sound toggles, and theme unlock rules. On Awake it registers itself both
 * as the static instance and on the GameLoadingManager singleton, so that singleton must already
 * exist when this component wakes. Theme unlock requirements are looked up by theme id through
 * GetThemeSettings, and the global audio player is loaded from resources on each call.
 */
using UnityEngine;
using System;

public class GameSettings : MonoBehaviour {

	public static GameSettings instance = null;

	[Header ("Game Settings")] 
	public PrefabFootprintConfig _footprint;
	public bool _isClassic;
	public bool _isSlotsVacation = false;
	public bool _unlockThemesByLevel;
	public ThemeSpecificSettings[] _themeSpecificSettings;
	public bool _noPrizesOnLevelUp;

	/// <summary>
	/// Values are distinct bits, so a theme can require level, keys, or both at once (value 3).
	/// </summary>
	[System.Flags]
	public enum UnlockCondition
	{
		Level = 1,
		KeyCount = 2
	}
	
	[Header ("Economy Config")]
	public float startCoins = 100000f;

	/*
	* Themes with key or level specific requirements
	*/
	[System.Serializable]
	public class ThemeSpecificSettings
	{
		public SlotMachineLobbyConfig _theme;

		public int _unlockLevel;

		public int _unlockKeys;

		/// <summary>
		/// Defaults to keys only; with both bits set, RequiresKeys and RequiresLevel each return
		/// true.
		/// </summary>
		[EnumFlags]
		[SerializeField]
		public UnlockCondition _unlockCondition = UnlockCondition.KeyCount;

		public bool RequiresKeys()
		{
			return (_unlockCondition & UnlockCondition.KeyCount) != 0;
		}

		public bool RequiresLevel()
		{
			return (_unlockCondition & UnlockCondition.Level) != 0;
		}
	}

	[Header ("Themes")]
	public SlotMachineLobbyConfig[] _themes;
	public bool _useTiledLobbyYPos;
	public float _tiledLobbyYPos;
	public bool _useTiledLobbyTabletYPos;
	public float _tiledLobbyTabletYPos;
	public bool _useTiledLobbyHeight;
	public float _tiledLobbyHeight;
	public bool _useTiledLobbyTabletHeight;
	public float _tiledLobbyTabletHeight;
	public bool _useTiledLobbyCustomCellSize;
	public bool _useTiledLobbyCustomScale;
	public bool _useTiledLobbyCustomScaleTablet;
	public bool _useTiledLobbyCustomPadding;
	public RectOffset _tiledLobbyCustomPadding;
	public GameObject _tiledLobbyTagsProvider;
	public bool _usingUguiTags;
	public ThemeTagOverride[] _tagOverrides;

	[Header ("Tiled Lobby Config")]
	public int _itemsPerColumn = 1;
	public Vector2 _tiledLobbyCustomCellSize = new Vector2 (0,0);
	public Vector3 _tiledLobbyCustomScale = Vector3.one;
	public Vector3 _tiledLobbyCustomScaleTablet = Vector3.one;
	public Vector2 _tiledLobbySpacing = new Vector2 (-13, 0);

	public Vector2 _tagPos = new Vector2(0,0);
	public Vector2 _secondaryTagPos = new Vector2(0,0);

	[Header ("Slot Machine Config")]
	public GameObject _customPaylines;
	public bool _useCustomOverlayExpStars;
	public double _defaultBetAmountForCoinCountup = 15000;
	public float _coinAnimationTimeMulitiplier = 1.0f;
	public bool _dailyBonusAnimate = true;
	public SlotMachineSpinConfigAsset _spinConfig;
	public GameObject[] _customGameObjects;

	[Serializable]
	public class AnimationSettings
	{
		public bool _hasBigWinBanners = true;
		public bool _hasFreeSpinSummaryBanner = true;
		public bool _hasCoinAnimations = true;
		public bool _hasCreditBalanceAnimations = true;
		public bool _hasCoinsTextAnimations = true;
	}

	[Serializable]
	public class SoundSettings
	{
		public bool _pitchTransitionToSuspenseSound = true;
	}

	public AnimationSettings _animationSettings = new AnimationSettings();
	public SoundSettings _soundSettings = new SoundSettings();

	void Awake()
    {
		// Replaced on every Awake, so a later instance of this component takes over the static
		// reference.
		instance = this;

		// Push reference to game settings back to GameLoadingManager singleton             
		GameLoadingManager.instance._gameSettings = this;
    }

	public AudioPlayerGlobalAudio GetGlobalAudio()
	{
		// Loads the prefab on every call without caching; if the resource is missing, gameObject
		// is null and the next line throws.
		UnityEngine.GameObject gameObject = Resources.Load ("global-audio") as UnityEngine.GameObject;
		return gameObject.GetComponent<AudioPlayerGlobalAudio>();
	}

	public ThemeSpecificSettings GetThemeSettings(string themeId)
	{
		// Linear scan that returns the first entry whose theme id matches, so later duplicates are
		// ignored; when nothing matches, null is returned and callers must handle it.
		foreach(ThemeSpecificSettings settings in _themeSpecificSettings)
		{
			if(settings._theme._id == themeId)
			{
				return settings;
			}
		}

		return null;
	}
}

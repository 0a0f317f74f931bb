/*
 * Defines a ScriptableObject asset that holds string settings grouped by slot machine, lobby,
 * dialog and tournament screens. It also holds a big-win text skin and VIP visuals: a font
 * material, per-level sprites and colors, and an info prefab.
 */
using UnityEngine;

/// <summary>
/// Adds an entry to the editor's Create asset menu, so instances of this config can be made as
/// project assets.
/// </summary>
[CreateAssetMenu]
public class PrefabFootprintConfig : ScriptableObject {

	public const string FOOTPRINT_PATH = "Assets/Engine/-prefab config/Footprints";
	
	/// <summary>
	/// Header only groups the fields that follow under a label in the inspector; it does not change
	/// how they are serialized.
	/// </summary>
	[Header("Slot Machine")]
	public string phone;
	public string tablet;
	
	[Header("Lobby")]
	public string topBar;
	public string topBarTablet;
	public string bottomBar;
    public string bottomBarTablet;
	public string tiledLobby;
	public string sideBar;
	public string downloadingAnimation;
	public string themeLoadingAnimation;
	
	[Header("Dialogs")]
	public string dailyBonus;
	public string cloudSync;
	public string generic;
	public string giftBox;
	public string coinStore;
	public string levelUp;
	public string options;
	public string paytable;
	public string vipMain;
	public string vipPopUp;
	public string winNotifications;
	public string downloadingAndError;
	public string rateUs;
	public string hourlyBonusPopup;
	public string deviceGuidConflict;
	public BigWinTextSkin genericBigWin;

	[Header("Tournament Dialogs")]
	public string betInterstitial;
	public string identityScreen;
	public string rankScreen;
	public string resultsScreen;
	public string lobbyProggressiveCounter;
	public string slotsProgressiveCounter;
	public string progressiveWinDialog;

	[Header("Vip")]
	public Material _vipColorFontMaterial;
	public VipLevelSettings[] _vipLevelSettings;
	public VipLevelInfoPrefab _vipLevelInfoPrefab;

	/// <summary>
	/// Serializable is needed so that Unity shows and saves each entry of the _vipLevelSettings
	/// array.
	/// </summary>
	[System.Serializable]
	public class VipLevelSettings {
		public Sprite _badge;
		public Sprite _border;
		public Color _color;
		public Color _textColor;
	}
}

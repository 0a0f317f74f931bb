/*
 * Per-theme slot machine settings as a MonoBehaviour whose fields are mostly set in the Inspector:
 * symbols, audio, art, bets, tuning, layout options, FX and custom mechanics. Fields marked
 * JsonSerialize form the subset exposed to JsonFx serialization. GetThemeNameFromId turns a theme
 * id into a display name, first through a fixed exception table and otherwise by inserting spaces
 * before capitals. IsFlyBySymbol tells whether a symbol is the comet symbol or is in the fly-by
 * list.
 */
using System.Text;
using System.Collections.Generic;
using JsonFx.Json;

using UnityEngine;

[JsonSerializationMode(JsonSerializationModes.JsonFx)]
public class SlotMachineThemeConfig : MonoBehaviour
{
	[JsonSerialize]
	public string _name; //this is to get around name conventions that are not possible with asset bundles

	[JsonSerialize]
	public string _id; // a unique identifier
	
	[JsonSerialize]
	public SlotReelModel.ReelConfigId _reelConfigId;
	
	[Multiline]
	public string _unlockText;
	
	public ThemeSelectorTags.TagType _tagType;
	
	[HeaderAttribute("Symbols")]
	public Symbol[] _symbols;
	
	[HeaderAttribute("Audio")]
	public FCMusicClip _music;
	public FCSoundClip _reelStart;
	public FCSoundClip _reelStop;
	public FCSoundClip _suspenseSound; // plays when there is suspense on the reel (combination of last symbols)

	[HeaderAttribute("Art config")]
	public NewConfig _config;

	[HeaderAttribute("Bets")]
	[JsonSerialize]
	public float _bigWinWager = 4f;

	// Tuning data
	[HeaderAttribute("Tuning")]
	[JsonSerialize]
	public bool _useSlotDesignerTuning;

	[JsonSerialize]
	public TextAsset _tuningConfig;

	[JsonSerialize]
	public bool _use1024Paylines;
	
	[JsonSerialize]
	public bool _useTallSymbols;
	
	[JsonSerialize]
	public bool _variableHeightTallSymbols;

	[JsonSerialize]
	public int _tallSymbolHeight = 3;
	
	[JsonSerialize]
	public int _scatterWinCount = 3;
	
	[JsonSerialize]
	public int _scatterWinCountFreeSpins = 3;
	
	[JsonSerialize]
	public SymbolValue _extraSuspenseSymbol;

	[HeaderAttribute("Experience")]
	public bool _useCustomExperienceFromBet;

	public double _customExperienceFromBet = 0.8;

	[HeaderAttribute("Tutorial")]
	public MachineSymbolTutorial _customTutorial;

	[JsonSerialize]
	public SymbolValue[] _helpScreenSymbols;
	
	public int[] _helpScreenReels;
	
	public int _helpScreenPositions = -1;
	
	public bool _showPaytableOnStart;

	[HeaderAttribute("Pay table")]
	public Paytable.CustomPageInfo[] _paytablePages;

	[HeaderAttribute("Bonus Game")]
	public SlotMachineBonusGameType _bonusGameType;

	public GameObject _genericMiniGamePrefab;
	
	[HeaderAttribute("Options")]
	public bool _showRegularMessages = true;

	public bool _playCoinHitSound = true;
	
	public bool _playExperienceSound = true;
	
	public bool _skipBigWinBanners;
	
	public bool _alwaysSpewCoinsOnWin;
	
	public float _paylineAnimationTime;
	
	public int _paylineNumPulses = 2;
	
	public bool _useCustomReelPadding;

	public float _customReelPadding = 11;

	public bool _useCustomReelMaskSize;

	public Vector2 _customReelMaskSize;
	
	public bool _useCustomIconsSize;
	
	public Vector2 _customIconSize;
	
	public bool _useInnerShadow;

	public bool _scaleSymbolsBasedOnDistance;

	public bool _useCustomPaylinesColor;
	public Color _customPaylinesColor = Color.white;

	[HeaderAttribute("Spin tuning")]
	public SlotMachineSpinConfigAsset _spinConfig;

	[HeaderAttribute("FX")]
	public GameObject _fxPaylinePrefab;

	public GameObject _fxExpandPrefab;
	
	public GameObject _fxBonusSymbolPrefab;
	
	public SymbolValue _cometSymbol = SymbolValue.Hi_Bonus;
	
	// symbols that fly to the reels
	public List<SymbolValue> _flyBySymbols = new List<SymbolValue>() { SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter };
	
	public FrameAnimation _fxSymbolFramePrefab;
	public FrameAnimation _fxTallSymbolFramePrefab;
	
	public bool _highlightScatterPaylines = true;
	
	public ForcedWinOverride[] _forcedWinOverrides;

	[HideInInspector]
	[JsonSerialize]
	public string[] _customMechanicsSerialized;
	[HideInInspector]
	[JsonSerialize]
	public string[] _customMechanicsTypes;
	public GameObject _customMechanicsContainer;
	public GameObject _themeSpecificUIObjectPrefab;
	public Color _tournamentSideBarTextColor = new Color(154/255f, 99/255f, 0/255f);
	
	/// <summary>
	/// Always yields this same instance, while _themeConfigNew below always yields null, so callers
	/// reading through these properties get the current config or nothing.
	/// </summary>
	public SlotMachineThemeConfig _themeConfig
	{
		get { return this; }
	}
	
	public SlotMachineThemeConfig _themeConfigNew
	{
		get { return null; }
	}

	/// <summary>
	/// Ids whose display name cannot come from splitting on capitals, because it adds words or
	/// differs entirely. Keys are matched case-sensitively, either as given or fully lowercased.
	/// </summary>
	private static Dictionary<string,string> _themeIdExceptions = new Dictionary<string, string>() {
		
		{"Buffalo",             "Buffalo Charge"},
		{"Dracula",             "Dracula's Bride"},
		{"KingArthur",          "Secrets of Camelot"},
		{"PeterPan",            "Flight to Neverland"},
		{"Zeus",                "Mighty Zeus"},
		{"piratescove",         "Pirate Cove"},
		{"vegaslights",         "Vegas Lights"},
		{"heartoftheocean",     "Heart of the Ocean"},
		{"BeautyBeast",         "Beauty and Beast"},
		{"jewelofthenile",      "Jewel of the Nile"},
		{"gorillariches",       "Gorilla Riches"},
		{"rhinocharge",         "Rhino Charge"},
		{"diamonddoublerev",    "Diamond Double"},
		{"double7rev",          "Double 7"},
		{"fivexpayrev",         "5x Times Pay"},
		{"fivexstarsrev",       "5x Stars"},
		{"libertybellrev",      "Liberty Bell"},
		{"luckycloverrev",      "Lucky Clover"},
		{"redwildsevensrev",    "Red Wild Sevens"},
		{"wildtriplecherryrev", "Wild Triple Cherry"},
	};

	/// <summary>
	/// Null or empty gives an empty string. Otherwise the exact id is looked up in the table, then
	/// its lowercase form, and if neither is found it falls back to spacing by capitals. For
	/// example, "KingArthur" gives "Secrets of Camelot", "PirateCove" only matches through
	/// "piratecove" and falls through, and "GoldRush" gives "Gold Rush".
	/// </summary>
	public static string GetThemeNameFromId(string id)
	{
		if (string.IsNullOrEmpty(id)) 
		{
			return string.Empty;
		}
		// The lowercased copy serves only the second lookup; the fallback below works on the
		// original casing.
		string defaultThemeName = id.ToLower();
		if (_themeIdExceptions.ContainsKey(id)) 
		{
			return _themeIdExceptions[id];
		} 
		else if (_themeIdExceptions.ContainsKey(defaultThemeName)) 
		{
			return _themeIdExceptions[defaultThemeName];
		}
		// Twice the length is enough capacity, since at most one space is added per character.
		StringBuilder sb = new StringBuilder(id.Length * 2);
		// Only the first character is forced to uppercase, so "myTheme" becomes "My Theme".
		sb.Append(id[0].ToString().ToUpper());
		for (int i = 1; i < id.Length; i++) 
		{
			// A space goes before every capital not already preceded by a space, so runs of
			// capitals split letter by letter, and "ABC" becomes "A B C".
			if (char.IsUpper(id[i]) && id[i - 1] != ' ')
				sb.Append(' ');
			sb.Append(id[i]);
		}
		return sb.ToString();
	}

	/// <summary>
	/// The comet symbol matches even when _flyBySymbols is null. With the defaults, both Hi_Bonus
	/// and Hi_Scatter return true.
	/// </summary>
	public bool IsFlyBySymbol(SymbolValue sv)
	{
		if (_cometSymbol == sv) 
		{
			return true;
		} else if (_flyBySymbols != null) {
			if (_flyBySymbols.Contains(sv)) 
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Serializable so the nested art settings, currently only the reel background sprite, appear
	/// and persist in the Inspector through _config.
	/// </summary>
	[System.Serializable]
	public class NewConfig
	{
		public Sprite _reelBg;
	}
}

using UnityEngine;

/// <summary>
/// One symbol of a theme as the theme prefab defines it: its value, its names, the art shown on the
/// reels (a tk2d sprite, or a custom animation prefab), its tall-symbol pieces and what the paytable
/// needs to show it.
/// </summary>
[System.Serializable]
public class Symbol
{
	/// <summary>
	/// How the paytable pages lay out and caption this symbol.
	/// </summary>
	[System.Serializable]
	public class PaytableHints
	{
		public bool _hidden;
		public bool _isMidSymbol;
		public bool _isTallSymbol;
		public bool _isExpandingSymbol;
		public bool _wholeScreen;
		public bool _duplicateInAllList;
		public int _symbolHeight = 1;
		public string _caption = string.Empty;
		public string _captionDetails = string.Empty;
		[Multiline]
		public string _bodyText = string.Empty;
		/// <summary>
		/// Payouts shown instead of the payout table's, index i for i+1 matching symbols.
		/// </summary>
		public float[] _customPayouts;
		public float _customPayoutOffestHeight;
	}

	public SymbolValue _value;
	public string _name;
	[Multiline]
	public string _desc;

	[Header("Art")]
	public tk2dSprite _sprite;
	/// <summary>
	/// The same art as a Unity sprite, for symbol prefabs drawn with a SpriteRenderer.
	/// </summary>
	public Sprite _spriteU;
	public tk2dSpriteAnimation _anim;
	public tk2dSprite _expandingAnimationFrame;
	public float _zOffset;
	public float _offscreenCameraDepthOffset;

	[Header("Custom animation")]
	public bool _useCustomAnimationForSprite;
	public SymbolAnimation _symbolAnimation;
	public SymbolAnimation _symbolStatic;
	public SymbolAnimation _expandingSymbolAnimation;

	/// <summary>
	/// One sprite per cell of a tall symbol, top cell first.
	/// </summary>
	[Header("Tall symbols")]
	public tk2dSprite[] _tallSymbolSprites;
	/// <summary>
	/// Static art for a tall symbol of height i+1.
	/// </summary>
	public SymbolAnimation[] _dynamicHeightStaticSymbols;
	public bool _stackableShortSymbol;

	public PaytableHints _paytableHints = new PaytableHints();

	/// <summary>
	/// Special symbols are the ones above the low and mid bands (bonus, scatter, wild, expanding,
	/// special, star, tournament and jackpot symbols): they trigger features rather than pay on lines.
	/// </summary>
	public static bool IsSpecialSymbol(SymbolValue value)
	{
		return value >= SymbolValue.Hi_Bonus;
	}
}

using UnityEngine;

/// <summary>
/// One cell of a board (or one symbol passing on a reel): the symbol value with everything the reel
/// view needs to draw it, and where it came from on the reel strip.
/// </summary>
public class SymbolSpriteData
{
	public SymbolValue _symbolValue;

	// tk2d art
	public int _spriteId;
	public tk2dSpriteCollectionData _collection;
	// Unity sprite art
	public Sprite _sprite;

	// Tall symbols: the sprite of each cell, this cell's index in the tall symbol (-1 when the symbol
	// is not tall) and the number of cells the tall symbol spans.
	public int[] _tallSymbolSpriteIds;
	public tk2dSpriteCollectionData[] _tallSymbolCollections;
	public int _tallSymbolPosition = -1;
	public int _tallSymbolHeight = 1;
	public SymbolAnimation[] _dynamicHeightTallSymbols;
	public bool _stackableShortSymbol;

	/// <summary>
	/// The index on the reel strip this cell was read from (-1 when it does not come from a strip).
	/// </summary>
	public int _reelStripPosition = -1;

	// Custom animations
	public bool _useCustomAnimationForSprite;
	public SymbolAnimation _symbolAnimationPrefab;
	public SymbolAnimation _symbolStaticPrefab;
	public SymbolAnimation _expandingSymbolAnimation;
	public float _zOffset;
	public float _offscreenCameraDepthOffset;

	/// <summary>
	/// A symbol drawn over this one when it lands (None for no overlay).
	/// </summary>
	public SymbolValue _overlaySymbol = SymbolValue.None;

	public SymbolSpriteData(SymbolValue symbolValue)
	{
		_symbolValue = symbolValue;
	}

	/// <summary>
	/// The value and the plain art of a theme symbol.
	/// </summary>
	public SymbolSpriteData(Symbol symbol)
	{
		_symbolValue = symbol._value;
		if (symbol._sprite != null)
		{
			_spriteId = symbol._sprite.spriteId;
			_collection = symbol._sprite.Collection;
		}
		_sprite = symbol._spriteU;
	}
}

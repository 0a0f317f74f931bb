using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell holder of a reel. It shows whatever symbol the reel hands it while spinning and after
/// landing: the symbol's tk2d sprite (or its piece of a tall symbol), its Unity sprite art, or its
/// custom art from the symbol pool; a text for amounts shown on the symbol; and custom animations
/// (bonus, expanding) that play over it and hide the plain art meanwhile.
/// </summary>
public class SlotReelSymbol : MonoBehaviour
{
	[System.NonSerialized]
	public Transform _t;
	public tk2dSprite _sprite;
	public SpriteRenderer _spriteArt;
	public tk2dSprite _animationSprite;
	public tk2dTextMesh _text;

	/// <summary>
	/// The symbol's custom art currently shown in place of its sprite, if the symbol has one.
	/// </summary>
	[System.NonSerialized]
	public SymbolAnimation _symbolIcon;
	[System.NonSerialized]
	public SymbolValue _symbolValue;
	[System.NonSerialized]
	public int _tallSymbolHeight = 1;
	[System.NonSerialized]
	public int _tallSymbolPosition = -1;
	/// <summary>
	/// The local position of the cell slot the holder rests in.
	/// </summary>
	[System.NonSerialized]
	public Vector3 _finalPos;
	[System.NonSerialized]
	public bool _symbolTagChanged;
	[System.NonSerialized]
	public bool _playSymbolAnimations = true;
	[System.NonSerialized]
	public bool _wasModifiedDuringExpanding;

	SymbolSpriteData _data;
	bool _symbolHidden;
	List<SymbolAnimation> _customAnims = new List<SymbolAnimation>();

	static List<SlotReelSymbol> _allSymbols = new List<SlotReelSymbol>();

	void Awake()
	{
		_t = transform;
		_allSymbols.Add(this);
		HideText();
	}

	void OnDestroy()
	{
		_allSymbols.Remove(this);
	}

	/// <summary>
	/// The symbol data the holder shows now.
	/// </summary>
	public SymbolSpriteData _symbolData
	{
		get { return _data; }
	}

	/// <summary>
	/// Shows a symbol: its value and its art; a piece of a tall symbol shows that piece's sprite. No
	/// data (a blank strip cell with no symbol of its own) leaves the cell empty.
	/// </summary>
	public void SetSymbol(SymbolSpriteData data)
	{
		_data = data;
		_symbolValue = data != null ? data._symbolValue : SymbolValue.None;
		_tallSymbolHeight = data != null ? data._tallSymbolHeight : 1;
		_tallSymbolPosition = data != null ? data._tallSymbolPosition : -1;
		_wasModifiedDuringExpanding = false;
		HideText();
		ReleaseIcon();

		if (data != null && data._useCustomAnimationForSprite)
		{
			SymbolAnimation prefab = data._symbolStaticPrefab != null ? data._symbolStaticPrefab : data._symbolAnimationPrefab;
			if (prefab != null)
			{
				_symbolIcon = SymbolPoolManager.Get(prefab);
				_symbolIcon._t.SetParent(_t, false);
				_symbolIcon._t.localPosition = new Vector3(0f, 0f, data._zOffset);
				_symbolIcon.gameObject.layer = gameObject.layer;
			}
		}
		else if (data != null && data._collection != null)
		{
			bool tallPiece = data._tallSymbolPosition != -1 && data._tallSymbolSpriteIds != null && data._tallSymbolPosition < data._tallSymbolSpriteIds.Length;
			_sprite.Collection = tallPiece ? data._tallSymbolCollections[data._tallSymbolPosition] : data._collection;
			_sprite.spriteId = tallPiece ? data._tallSymbolSpriteIds[data._tallSymbolPosition] : data._spriteId;
		}

		if (_spriteArt != null)
		{
			_spriteArt.sprite = data != null && !data._useCustomAnimationForSprite ? data._sprite : null;
		}
		ApplyVisibility();
	}

	public void ShowSymbol()
	{
		_symbolHidden = false;
		ApplyVisibility();
	}

	/// <summary>
	/// Hides the symbol's art, at once or after delay seconds.
	/// </summary>
	public void HideSymbol(float delay)
	{
		StopCoroutine("HideSymbolAfterDelay");
		if (delay > 0)
		{
			StartCoroutine("HideSymbolAfterDelay", delay);
		}
		else
		{
			HideSymbolNow();
		}
	}

	IEnumerator HideSymbolAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		HideSymbolNow();
	}

	void HideSymbolNow()
	{
		_symbolHidden = true;
		ApplyVisibility();
	}

	/// <summary>
	/// Shows an amount (the XP a star gives) on the symbol.
	/// </summary>
	public void SetExpText(double amount)
	{
		_text.gameObject.SetActive(true);
		_text.text = amount.ToString("N0");
	}

	public void HideText()
	{
		_text.gameObject.SetActive(false);
	}

	/// <summary>
	/// Plays a custom animation over the symbol, hiding the symbol's own art while it shows.
	/// </summary>
	public SymbolAnimation ShowCustomAnim(SymbolAnimation prefab)
	{
		SymbolAnimation anim = SymbolPoolManager.Get(prefab);
		anim._t.SetParent(_t, false);
		anim._t.localPosition = new Vector3(0f, 0f, _data != null ? _data._zOffset - 1f : -1f);
		anim.gameObject.layer = gameObject.layer;
		_customAnims.Add(anim);
		HideSymbolNow();
		return anim;
	}

	/// <summary>
	/// Ends the custom animations played over the symbol.
	/// </summary>
	public void HideCustomAnim()
	{
		foreach (SymbolAnimation anim in _customAnims)
		{
			if (anim != null)
			{
				SymbolPoolManager.Release(anim);
			}
		}
		_customAnims.Clear();
	}

	/// <summary>
	/// Ends the custom animations of every reel symbol and shows their art again.
	/// </summary>
	public static void StopAllAnimations()
	{
		foreach (SlotReelSymbol symbol in _allSymbols.ToArray())
		{
			symbol.StopCoroutine("HideSymbolAfterDelay");
			symbol.HideCustomAnim();
			symbol.ShowSymbol();
		}
	}

	void ReleaseIcon()
	{
		if (_symbolIcon != null)
		{
			SymbolPoolManager.Release(_symbolIcon);
		}
		_symbolIcon = null;
	}

	void ApplyVisibility()
	{
		bool custom = _data != null && _data._useCustomAnimationForSprite;
		_sprite.gameObject.SetActive(!_symbolHidden && !custom && _data != null && _data._collection != null);
		if (_spriteArt != null)
		{
			_spriteArt.enabled = !_symbolHidden;
		}
		if (_symbolIcon != null)
		{
			_symbolIcon.gameObject.SetActive(!_symbolHidden);
		}
	}
}

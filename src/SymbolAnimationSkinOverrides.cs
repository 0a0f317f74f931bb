using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The skin each symbol's animations use in place of their own, set by theme features such as
/// the free-spins option pick (the wild takes the colour of the picked option, and the default
/// skin again when free spins end). Each frame, after the reels have set their cells, the skeleton
/// animations of the cells that show such a symbol wear its skin.
/// </summary>
public class SymbolAnimationSkinOverrides : MonoBehaviour
{
	public static SymbolAnimationSkinOverrides instance;

	private Dictionary<SymbolValue, string> _skins = new Dictionary<SymbolValue, string>();

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void SetSkin(SymbolValue symbol, string skin)
	{
		FC.Debug.LogFormat("SymbolAnimationSkinOverrides: {0} uses skin {1}", symbol, skin);
		_skins[symbol] = skin;
	}

	private void LateUpdate()
	{
		if (_skins.Count == 0)
		{
			return;
		}

		List<SlotReelDistance> reels = SlotMachine.instance._reels;
		for (int i = 0; i < reels.Count; i++)
		{
			foreach (SlotReelSymbol cell in reels[i]._symbolsFromTopToBottom)
			{
				string skin;
				if (!_skins.TryGetValue(cell._symbolValue, out skin))
				{
					continue;
				}
				foreach (SkeletonAnimation anim in cell.GetComponentsInChildren<SkeletonAnimation>())
				{
					if (anim.skeleton.Skin == null || anim.skeleton.Skin.Name != skin)
					{
						anim.skeleton.SetSkin(skin);
						FC.Debug.LogFormat("SymbolAnimationSkinOverrides: {0} on reel {1} wears skin {2}", cell._symbolValue, i + 1, skin);
					}
				}
			}
		}
	}
}

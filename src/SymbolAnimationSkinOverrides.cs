using UnityEngine;

/// <summary>
/// The skin each symbol's animations use in place of their own, set by theme features such as
/// the free-spins option pick (the wild takes the colour of the picked option, and the default
/// skin again when free spins end).
/// </summary>
public class SymbolAnimationSkinOverrides : MonoBehaviour
{
	public static SymbolAnimationSkinOverrides instance;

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
	}
}

using UnityEngine;

/// <summary>
/// The symbol highlight of the spline paylines: an effect sprite drawn with the payline's shared
/// highlight material, whose colour the flash drives.
/// </summary>
public class SymbolHighlightRageSpline : SymbolHighlight
{
	/// <summary>
	/// The effect sprite; SetUv2 makes it write a second set of UVs, which the highlight material
	/// uses for its sweep.
	/// </summary>
	public class EffectSprite : MonoBehaviour
	{
		public bool SetUv2;
	}

	public EffectSprite _effectSprite;
	[System.NonSerialized]
	public Material _effectMat;

	protected override void SetColor(Color color)
	{
		_effectMat.color = color;
	}
}

using UnityEngine;

/// <summary>
/// Holds the ThemeSelectorCard object prefabs
/// </summary>
public class ThemeSelectorArt : MonoBehaviour {
    /// <summary>
    /// Prefabs only; this component holds no logic.
    /// </summary>
    public Transform _borderPrefab;
    public Transform _lockedBorderPrefab;
	public Transform _cardPrefab;
}

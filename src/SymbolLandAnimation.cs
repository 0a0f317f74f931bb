using UnityEngine;

/// <summary>
/// The landing effect a machine puts on itself when its _symbolLandAnimationPrefab is set; it
/// does nothing of its own.
/// </summary>
public class SymbolLandAnimation : MonoBehaviour
{
}

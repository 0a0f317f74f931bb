using UnityEngine;

/// <summary>
/// Base of the game's own components that hold game logic (keys, prizes).
/// </summary>
public class FCMonoBehaviour : MonoBehaviour
{
}

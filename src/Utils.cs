using UnityEngine;

/// <summary>
/// Helpers for building views: placing prefab copies under a parent and copying a tk2d sprite's look.
/// </summary>
public static class Utils
{
	/// <summary>
	/// A copy of the prefab under the parent, keeping the prefab's local position, rotation and
	/// scale (so it sits where it was authored relative to its parent).
	/// </summary>
	public static Transform InstantiateAsChild(Transform prefab, Transform parent)
	{
		Transform copy = Object.Instantiate<Transform>(prefab);
		copy.SetParent(parent, false);
		copy.localPosition = prefab.localPosition;
		copy.localRotation = prefab.localRotation;
		copy.localScale = prefab.localScale;
		return copy;
	}

	/// <summary>
	/// Gives the target the source's sprite (collection and sprite id); copyColor also copies the
	/// source's tint.
	/// </summary>
	public static void CopyStyleSprite(tk2dBaseSprite source, tk2dBaseSprite target, bool copyColor)
	{
		target.Collection = source.Collection;
		target.spriteId = source.spriteId;
		if (copyColor)
		{
			target.color = source.color;
		}
	}
}

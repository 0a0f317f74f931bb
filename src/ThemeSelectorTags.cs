using System;
using UnityEngine;

/// <summary>
/// The tags a lobby tile can carry and the art for each.
/// </summary>
public class ThemeSelectorTags
{
	/// <summary>
	/// What a tile's tag says: whether and how its machine can be opened.
	/// </summary>
	public enum TagType
	{
		None,
		ComingSoon,
		UnlockLevel,
		NeedsMoreKeys,
		UnlockNow
	}

	/// <summary>
	/// The prefab shown on a tile for one tag type.
	/// </summary>
	[Serializable]
	public class ThemeSelectorTagArt
	{
		public TagType _tagType;
		public Transform _tagPrefab;
	}
}

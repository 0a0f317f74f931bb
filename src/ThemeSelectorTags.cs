using System;
using UnityEngine;

/// <summary>
/// The tags a lobby tile can carry and the art for each.
/// </summary>
public class ThemeSelectorTags
{
	/// <summary>
	/// Primary tags say whether and how a machine can be opened; the secondary ones ("NEW",
	/// "PROMO") only decorate the tile.
	/// </summary>
	public enum TagType
	{
		None,
		ComingSoon,
		UnlockLevel,
		NeedsMoreKeys,
		UnlockNow,
		New,
		Promo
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

// Stand-in for 2D Toolkit's tk2dSpriteCollectionData: a sprite collection asset, its sprite definitions by id
// (index) and name. A name the data lacks (art that isn't here) gets a blank placeholder sprite, the size of
// the Unity stand-in's placeholder sprites.
using System;
using UnityEngine;

public class tk2dSpriteCollectionData : UnityEngine.Object
{
	/// <summary>Width and height of a placeholder sprite, in world units.</summary>
	const float PlaceholderSize = 100f;

	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	/// <summary>The collection for the current platform (tk2dSystem.CurrentPlatform); the stand-in has one
	/// set of data for every platform, so it is this one.</summary>
	public tk2dSpriteCollectionData inst { get { return this; } }

	/// <summary>The id of the sprite with that name; a name not in the collection gets a blank placeholder sprite.</summary>
	public int GetSpriteIdByName(string name)
	{
		for (int i = 0; i < spriteDefinitions.Length; i++)
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
				return i;
		var placeholder = new tk2dSpriteDefinition
		{
			name = name,
			uvs = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) },
			materialInst = new Material { name = name },
			size = new Vector3(PlaceholderSize, PlaceholderSize, 0f)
		};
		Array.Resize(ref spriteDefinitions, spriteDefinitions.Length + 1);
		spriteDefinitions[spriteDefinitions.Length - 1] = placeholder;
		return spriteDefinitions.Length - 1;
	}
}

// Stand-in for 2D Toolkit's tk2dSpriteDefinition: one sprite of a collection - its name, texture
// coordinates, material and size. There is no art here, so the values are whatever the data gives.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
	public string name = "";

	/// <summary>Texture coordinates of the sprite's four corners: bottom-left, bottom-right, top-left, top-right.</summary>
	public Vector2[] uvs = new Vector2[0];

	public Material materialInst;

	/// <summary>Size of the sprite in world units, before the sprite's own scale.</summary>
	public Vector3 size;
}

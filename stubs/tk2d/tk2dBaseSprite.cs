// Stand-in for 2D Toolkit's sprites: tk2dBaseSprite (collection, sprite id, colour, bounds), tk2dSprite and
// tk2dSlicedSprite (its dimensions). They keep their values and draw nothing.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	[SerializeField] tk2dSpriteCollectionData _collection;
	[SerializeField] int _spriteId;
	[SerializeField] Color _color = Color.white;

	public tk2dSpriteCollectionData Collection { get { return _collection; } set { _collection = value; } }

	public int spriteId { get { return _spriteId; } set { _spriteId = value; } }

	public Color color { get { return _color; } set { _color = value; } }

	/// <summary>Shows the sprite with that id from that collection.</summary>
	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		_collection = newCollection;
		_spriteId = newSpriteId;
	}

	/// <summary>The definition of the sprite shown, or null when the collection has no sprite with that id.</summary>
	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		if (_collection == null || _spriteId < 0 || _spriteId >= _collection.inst.spriteDefinitions.Length)
			return null;
		return _collection.inst.spriteDefinitions[_spriteId];
	}

	/// <summary>The sprite's extent in its own space (centred on the object).</summary>
	public Bounds GetBounds()
	{
		tk2dSpriteDefinition def = GetCurrentSpriteDef();
		return new Bounds(Vector3.zero, def != null ? def.size : Vector3.zero);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

/// <summary>A sprite stretched to a size, its border kept (nine-slice).</summary>
public class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField] Vector2 _dimensions;

	/// <summary>The size of the sprite, in pixels of the sprite's art.</summary>
	public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; } }
}

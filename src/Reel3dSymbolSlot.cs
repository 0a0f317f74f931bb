using UnityEngine;

/// <summary>
/// One reel symbol. It is a mesh placed on the reel circle and textured by cropping a sprite's
/// atlas rectangle through its UVs.
/// </summary>
public class Reel3dSymbolSlot : MonoBehaviour
{
		public MeshFilter _meshFilter;
		public Material _material;

		[HideInInspector]
		public int _id;
		/// <summary>
		/// Static, so all slots are captured from the first slot's mesh and all slots must share
		/// that UV layout.
		/// </summary>
		static Vector2[] _originalUVs;
		static int _originalUVsLength;

		public void Init ()
		{
				if (_originalUVs == null)
				{
						_originalUVs = _meshFilter.mesh.uv;
						_originalUVsLength = _originalUVs.Length;
				}
		}

		public void SetSprite (Sprite sprite)
		{
				// A null sprite leaves the previous texture in place.
				if (sprite == null) return;

				//crop new sprite from atlas
				Rect r = sprite.rect;
				// Converts pixels to normalized UV space: a rect starting at x=128 in a 512-wide
				// texture gives 0.25.
				float x = r.x / sprite.texture.width;
				float y = r.y / sprite.texture.height;
				float w = r.width / sprite.texture.width;
				float h = r.height / sprite.texture.height;

				//modify mesh UVs
				Vector2[] uv = new Vector2[_originalUVsLength];
				for (int i = 0; i < _originalUVsLength; i++)
				{
						uv [i] = new Vector2 (
								x + w * _originalUVs [i].x,
								y + h * _originalUVs [i].y);
				}
				_meshFilter.mesh.uv = uv;

				_material.mainTexture = sprite.texture;
		}

		public void SetRotation (float pos, float radius, float zOffset = 0f)
		{
				float x = Mathf.Cos (pos * Mathf.Deg2Rad) * radius;
				float y = Mathf.Sin (pos * Mathf.Deg2Rad) * radius;
				// At 0 degrees the slot sits at x = -radius - zOffset. Rotating by -pos keeps it
				// facing outward as it travels around the circle.
				transform.localPosition = new Vector3 (-x - zOffset, y, 0f);
				transform.localRotation = Quaternion.Euler (0f, 0f, -pos);
		}
}

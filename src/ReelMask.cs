using UnityEngine;

/// <summary>
/// The window a reel's symbols are seen through: a unit mask scaled to the width and height of the
/// visible rows, centred on the reel.
/// </summary>
public class ReelMask : MonoBehaviour
{
	[System.NonSerialized]
	public float _width;
	[System.NonSerialized]
	public float _height;

	public void SetSize(float width, float height)
	{
		_width = width;
		_height = height;
		transform.localScale = new Vector3(width, height, 1f);
	}
}

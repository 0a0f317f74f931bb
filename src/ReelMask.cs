using UnityEngine;

/// <summary>
/// The window a reel's symbols are seen through: a unit mask scaled to the width and height of the
/// visible rows, centred on the reel.
/// </summary>
public class ReelMask : MonoBehaviour
{
	public void SetSize(float width, float height)
	{
		transform.localScale = new Vector3(width, height, 1f);
	}
}

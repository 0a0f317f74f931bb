using UnityEngine;

/// <summary>
/// Sizes a sliced sprite or a uGUI rect to the screen: each axis of _customModifiers is the share
/// of the screen's width or height to take; 0 leaves that axis as authored.
/// </summary>
public class SizedObject : MonoBehaviour
{
	public Vector2 _customModifiers = Vector2.one;

	void Start()
	{
		Resize();
	}

	private void Resize()
	{
		tk2dSlicedSprite sliced = GetComponent<tk2dSlicedSprite>();
		RectTransform rectTransform = transform as RectTransform;

		Vector2 size;
		if (sliced != null)
		{
			size = sliced.dimensions;
		}
		else if (rectTransform != null)
		{
			size = rectTransform.sizeDelta;
		}
		else
		{
			return;
		}

		if (_customModifiers.x > 0f)
		{
			size.x = Screen.width * _customModifiers.x;
		}
		if (_customModifiers.y > 0f)
		{
			size.y = Screen.height * _customModifiers.y;
		}

		if (sliced != null)
		{
			sliced.dimensions = size;
		}
		else
		{
			rectTransform.sizeDelta = size;
		}
	}
}

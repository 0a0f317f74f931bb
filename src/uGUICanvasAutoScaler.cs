using UnityEngine;

/// <summary>
/// Fits a uGUI canvas authored at a reference resolution to the screen: the canvas is scaled by
/// the factor that fits the reference into the screen, and its rect grows to cover the whole
/// screen at that scale.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class uGUICanvasAutoScaler : MonoBehaviour
{
	public Vector2 _referenceResolution = new Vector2(1024f, 768f);

	void Awake()
	{
		float scale = Mathf.Min(Screen.width / _referenceResolution.x, Screen.height / _referenceResolution.y);

		RectTransform rectTransform = transform as RectTransform;
		if (rectTransform != null)
		{
			rectTransform.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
		}
		transform.localScale = new Vector3(scale, scale, 1f);
	}
}

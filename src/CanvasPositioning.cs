using UnityEngine;

public class CanvasPositioning : MonoBehaviour 
{
	public Canvas _canvas;
	public RectTransform _panelMain;

	void Awake()
	{
		// offsets the main panel
		if (_panelMain != null)
		{
			// Fixed horizontal shift of 56 units applied once at wake; later layout changes are
			// not reapplied.
			_panelMain.anchoredPosition = new Vector2(-56, 0);
		}
	
		if (_canvas != null)
		{
			// sets the ui camera for the canvas
			_canvas.worldCamera = CameraLocator.instance._ui;
		}
	}
}

using UnityEngine;

/// <summary>
/// Where the scene's cameras are: the UI camera (for canvases) and the tk2d camera that draws the
/// UI (its screen extents give the layout size).
/// </summary>
public class CameraLocator : MonoBehaviour
{
	public static CameraLocator instance;

	public Camera _ui;
	public tk2dCamera _uiTk2d;

	private void Awake()
	{
		instance = this;
	}
}

// Stand-in for 2D Toolkit's camera parts: tk2dCamera (the Unity camera it drives and the visible area, one
// world unit per screen pixel) and tk2dCameraAnchor (the camera an anchored object follows).
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
	/// <summary>The Unity camera that draws what this camera shows.</summary>
	public Camera ScreenCamera { get { return GetComponent<Camera>(); } }

	/// <summary>The visible area in world units around the camera's centre: the screen, one unit per pixel.</summary>
	public Rect ScreenExtents
	{
		get { return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height); }
	}
}

public class tk2dCameraAnchor : MonoBehaviour
{
	// Set by code (the game points its anchors at its UI camera), so it is not a serialized field that the
	// stand-in would wire with a camera object of its own.
	[System.NonSerialized] Camera _anchorCamera;

	/// <summary>The camera whose screen edges the object is anchored to.</summary>
	public Camera AnchorCamera { get { return _anchorCamera; } set { _anchorCamera = value; } }
}

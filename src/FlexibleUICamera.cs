using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sizes an orthographic UI camera so the whole reference layout (1024x768) fits the screen,
/// whatever its shape: wide screens show more at the sides, tall ones more above and below.
/// </summary>
[RequireComponent(typeof(Camera))]
public class FlexibleUICamera : MonoBehaviour
{
	private static readonly List<FlexibleUICamera> _all = new List<FlexibleUICamera>();

	private const float REFERENCE_WIDTH = 1024f;
	private const float REFERENCE_HEIGHT = 768f;

	private Camera _camera;

	private void Awake()
	{
		_camera = GetComponent<Camera>();
	}

	private void OnEnable()
	{
		_all.Add(this);
		UpdateCamera();
	}

	private void OnDisable()
	{
		_all.Remove(this);
	}

	/// <summary>Resizes every active UI camera for the current screen.</summary>
	public static void ForceUpdateAll()
	{
		foreach (FlexibleUICamera cam in _all.ToArray())
		{
			cam.UpdateCamera();
		}
	}

	private void UpdateCamera()
	{
		float aspect = (float)Screen.width / Screen.height;
		float halfHeight = REFERENCE_HEIGHT * 0.5f;
		// Too narrow for the reference width: grow the height until the width fits.
		if (aspect < REFERENCE_WIDTH / REFERENCE_HEIGHT)
		{
			halfHeight = REFERENCE_WIDTH / aspect * 0.5f;
		}
		_camera.orthographic = true;
		_camera.orthographicSize = halfHeight;
	}
}

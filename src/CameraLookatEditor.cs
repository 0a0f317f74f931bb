using UnityEngine;

[ExecuteInEditMode]
public class CameraLookatEditor : MonoBehaviour {
	public Transform _camera;
	public Transform _objectToLookAt;
	
	/// <summary>
	/// The script always drives its own transform and overrides any value set in the inspector.
	/// </summary>
	void OnEnable () {
		_camera = transform;
	}
	
	void Update () {
		if (_objectToLookAt != null) {
			_camera.LookAt(_objectToLookAt);
			// Yaw is zeroed, keeping only the pitch and roll that LookAt produced.
			_camera.rotation = Quaternion.Euler(_camera.localEulerAngles.x, 0, _camera.localEulerAngles.z);
		}
	}
}

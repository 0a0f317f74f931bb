using UnityEngine;

/// <summary>
/// Keeps an object at a place given relative to the screen: a point as a fraction of the screen
/// size (0,0 bottom left to 1,1 top right) plus an offset in units (_position, whose z is the
/// depth). UpdateValues places it.
/// </summary>
public class RelativePosition : MonoBehaviour
{
	public Vector2 _screenPoint = new Vector2(0.5f, 0.5f);
	public Vector3 _position;

	public void UpdateValues()
	{
		transform.position = new Vector3(Screen.width * _screenPoint.x, Screen.height * _screenPoint.y, 0f) + _position;
	}
}

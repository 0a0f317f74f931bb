using UnityEngine;

/// <summary>
/// The suspense bar that winning paylines feed: the payline particles fly on to the end of its
/// fill. _fill (0 to 1) is how full it is, between the _barStart and _barEnd points.
/// </summary>
public class FrenzyBar : MonoBehaviour
{
	public static FrenzyBar instance;

	public Transform _barStart;
	public Transform _barEnd;
	[Range(0f, 1f)]
	public float _fill;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// The world position of the end of the fill.
	/// </summary>
	public Vector3 FillPosition()
	{
		return Vector3.Lerp(_barStart.position, _barEnd.position, _fill);
	}
}

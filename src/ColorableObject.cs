using UnityEngine;

/// <summary>
/// Holds one color and pushes each assignment to every non-null proxy in _parts.
/// </summary>
public class ColorableObject : MonoBehaviour
{
	public ColorableProxy[] _parts;

	Color __color = Color.white;
	public Color _color
	{
		get
		{
			return __color;
		}
		set
		{
			__color = value;
			for (int i = 0; i < _parts.Length; i++)
			{
				if (_parts[i] != null)
				{
					_parts[i].color = __color;
				}
			}
		}
	}
}

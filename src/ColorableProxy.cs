using UnityEngine;

[ExecuteInEditMode]
public class ColorableProxy : MonoBehaviour
{
	private SpriteRenderer _spriteRenderer;		// if the object has a SpriteRenderer component
	private tk2dSprite _tk2dSprite;				// if the object has a tk2dSprite component

	public Color _color = Color.white;			// user-assigned color of this object. permits color tweening in editor
	private Color _prevColor = Color.white;		// used in Update to determine if the user manually changed the color

	public Color color
	{
		get
		{
			// The SpriteRenderer wins when both components are present; with neither, white is
			// returned.
			if (_spriteRenderer != null)
			{
				return _spriteRenderer.color;
			}
			if (_tk2dSprite != null)
			{
				return _tk2dSprite.color;
			}
			return Color.white;
		}
		set
		{
			_color = value;			// synchronize with what's shown in inspector
			if (_spriteRenderer != null)
			{
				_spriteRenderer.color = value;
			}
			if (_tk2dSprite != null)
			{
				_tk2dSprite.color = value;
			}
		}
	}

	private void Awake()
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();
		if (_spriteRenderer != null)
		{
			// When both components exist, the tk2d colour read later replaces this one.
			_color = _prevColor = _spriteRenderer.color;
		}

		_tk2dSprite = GetComponent<tk2dSprite>();
		if (_tk2dSprite != null)
		{
			_color = _prevColor = _tk2dSprite.color;
		}
	}

	private void Update()
	{
		// _prevColor never changes after Awake, so once _color differs from it the colour is set
		// again on every frame.
		if (_color != _prevColor)
		{
			color = _color;
		}
	}

	// this is used when the component is added in the Inspector. make sure we reset 
	// the renderer so that the correct one will be found
	private void Reset()
	{
		// Clearing these references makes Awake look the components up again.
		_spriteRenderer = null;
		_tk2dSprite = null;
	}
}

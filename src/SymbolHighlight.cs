using System.Collections;
using UnityEngine;

/// <summary>
/// The highlight drawn over a symbol of a winning line: placed on the symbol while the line shows,
/// with an animated sprite (the theme's symbol highlight animation), and a colour flash per pulse.
/// </summary>
public class SymbolHighlight : MonoBehaviour
{
	public tk2dSpriteAnimator _animSprite;
	public Color _flashColor = Color.white;
	public Color _restColor = new Color(1f, 1f, 1f, 0f);
	public float _flashTime = 0.4f;

	[System.NonSerialized]
	public Transform _t;

	protected virtual void Awake()
	{
		_t = transform;
	}

	/// <summary>
	/// Puts the highlight over a symbol at this position (x and y; the highlight keeps its depth).
	/// </summary>
	public void Show(Vector3 position)
	{
		gameObject.SetActive(true);
		enabled = true;
		_t.position = new Vector3(position.x, position.y, _t.position.z);
		SetColor(_restColor);
	}

	public void Hide()
	{
		StopAllCoroutines();
		enabled = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Flashes the highlight's colour, fading back to rest.
	/// </summary>
	public void FlashColor()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		StopAllCoroutines();
		StartCoroutine(FlashColorCor());
	}

	IEnumerator FlashColorCor()
	{
		for (float t = 0f; t < _flashTime; t += Time.deltaTime)
		{
			SetColor(Color.Lerp(_flashColor, _restColor, t / _flashTime));
			yield return null;
		}
		SetColor(_restColor);
	}

	protected virtual void SetColor(Color color)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			if (r.sharedMaterial != null)
			{
				r.material.color = color;
			}
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a symbol's custom art and darkens its sprites on demand (for instance while the winning
/// lines are shown, so the symbols outside them recede); the colours come back when the machine
/// resets for the next spin.
/// </summary>
public class SymbolAnimationDarkWhileSpinning : MonoBehaviour
{
	public Color _darkColor = new Color(0.4f, 0.4f, 0.4f, 1f);

	List<KeyValuePair<SpriteRenderer, Color>> _darkened = new List<KeyValuePair<SpriteRenderer, Color>>();

	void OnEnable()
	{
		SlotMachine.instance.OnResetForSpin += Restore;
	}

	void OnDisable()
	{
		Restore();
		SlotMachine.instance.OnResetForSpin -= Restore;
	}

	/// <summary>
	/// Multiplies every sprite's colour by the dark colour (once until restored).
	/// </summary>
	public void Apply()
	{
		if (_darkened.Count > 0)
		{
			return;
		}
		foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
		{
			_darkened.Add(new KeyValuePair<SpriteRenderer, Color>(sr, sr.color));
			Color c = sr.color;
			sr.color = new Color(c.r * _darkColor.r, c.g * _darkColor.g, c.b * _darkColor.b, c.a * _darkColor.a);
			FC.Debug.Log("SymbolAnimationDarkWhileSpinning: " + sr.name + " on " + transform.parent.name + " darkened to " + sr.color);
		}
	}

	void Restore()
	{
		foreach (var kv in _darkened)
		{
			if (kv.Key != null)
			{
				kv.Key.color = kv.Value;
				FC.Debug.Log("SymbolAnimationDarkWhileSpinning: " + kv.Key.name + " restored to " + kv.Value);
			}
		}
		_darkened.Clear();
	}
}

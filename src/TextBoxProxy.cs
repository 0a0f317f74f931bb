using UnityEngine;
using TMPro;

/// <summary>
/// One text for the game to write to, whatever shows it: a TextMesh Pro text, a uGUI text or a
/// tk2d text mesh on the same object (looked up the first time the text is used). An object with
/// none of them gets a TextMesh Pro text.
/// </summary>
public class TextBoxProxy : MonoBehaviour
{
	private TextMeshProUGUI _tmPro;
	private UnityEngine.UI.Text _uiText;
	private tk2dTextMesh _tk2dText;
	private bool _found;

	/// <summary>
	/// The TextMesh Pro text shown, when that is what shows it.
	/// </summary>
	public TextMeshProUGUI _tmProUGUI
	{
		get
		{
			FindText();
			return _tmPro;
		}
	}

	public string text
	{
		get
		{
			FindText();
			if (_uiText != null)
			{
				return _uiText.text;
			}
			if (_tk2dText != null)
			{
				return _tk2dText.text;
			}
			return _tmPro.text;
		}
		set
		{
			FindText();
			if (_uiText != null)
			{
				_uiText.text = value;
			}
			else if (_tk2dText != null)
			{
				_tk2dText.text = value;
				_tk2dText.Commit();
			}
			else
			{
				_tmPro.text = value;
			}
		}
	}

	public Color color
	{
		get
		{
			FindText();
			if (_uiText != null)
			{
				return _uiText.color;
			}
			if (_tk2dText != null)
			{
				return _tk2dText.color;
			}
			return _tmPro.color;
		}
		set
		{
			FindText();
			if (_uiText != null)
			{
				_uiText.color = value;
			}
			else if (_tk2dText != null)
			{
				_tk2dText.color = value;
				_tk2dText.Commit();
			}
			else
			{
				_tmPro.color = value;
			}
		}
	}

	void Awake()
	{
		FindText();
	}

	private void FindText()
	{
		if (_found)
		{
			return;
		}
		_found = true;

		_tmPro = GetComponent<TextMeshProUGUI>();
		if (_tmPro != null)
		{
			return;
		}

		_uiText = GetComponent<UnityEngine.UI.Text>();
		if (_uiText != null)
		{
			return;
		}

		_tk2dText = GetComponent<tk2dTextMesh>();
		if (_tk2dText != null)
		{
			return;
		}

		_tmPro = gameObject.AddComponent<TextMeshProUGUI>();
	}
}

using UnityEngine;

/// <summary>
/// A button caption that the code rewrites (e.g. the options screen's contact button).
/// </summary>
[RequireComponent(typeof(TextBoxProxy))]
public class CCText : MonoBehaviour
{
	private TextBoxProxy _textBox;

	public string Text
	{
		get
		{
			return TextBox.text;
		}
		set
		{
			TextBox.text = value;
		}
	}

	private TextBoxProxy TextBox
	{
		get
		{
			if (_textBox == null)
			{
				_textBox = GetComponent<TextBoxProxy>();
			}
			return _textBox;
		}
	}
}

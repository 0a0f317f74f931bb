/*
 * Shows one symbol's sprite, upper-cased name and description as a pay table entry.
 */
using UnityEngine;

public class PaytableHighSymbol : MonoBehaviour
{
	public tk2dSprite	_symbol;
	public TextBoxProxy	_title;
	public TextBoxProxy	_desc;
	
	public void LoadSymbol( Symbol symbol )
	{
		Utils.CopyStyleSprite( symbol._sprite, _symbol, false );
		
		_title.text = symbol._name.ToUpper();
		_desc.text = symbol._desc;
	}
}

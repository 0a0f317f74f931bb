/*
 * Keeps a tk2d sprite and its button showing the on or off frame for a boolean checked state.
 * Start looks up both sprite ids, sets _setup, then replays the serialized _checked value through
 * the Checked setter so the sprite matches from the start.
 */
using UnityEngine;


public class CheckBox : MonoBehaviour {
	public string _offStateName;
	public string _onStateName;
	
	public tk2dSprite _sprite;
	public tk2dButton _button;
	public bool _checked;
	
	private bool _setup;
	private int _offSpriteId;
	private int _onSpriteId;
	
	// Use this for initialization
	void Start () {
		// ChangedCollection must run before any setter call that swaps frames, because it fills
		// the two ids the setter uses.
		ChangedCollection(_onStateName, _offStateName);
		_setup = true;
		Checked = _checked;
	}
	
	public void ChangedCollection(string onStateName, string offStateName)
	{
		_offStateName = offStateName;
		_onStateName = onStateName;
		
		_offSpriteId = _sprite.Collection.GetSpriteIdByName(_offStateName);
		_onSpriteId = _sprite.Collection.GetSpriteIdByName(_onStateName);
	}
	
	public bool Checked
	{
		get
		{
			return _checked;
		}
		set
		{
			_checked = value;
			
			// Before Start, only the flag is stored; the button is still told about whatever
			// sprite is showing.
			if(_setup)
			{
				if(_checked)
				{
					_sprite.spriteId = _onSpriteId;
				}
				else
				{
					_sprite.spriteId = _offSpriteId;
				}
			}
			
			_button.UpdateSpriteIds(_sprite.spriteId, _sprite.GetCurrentSpriteDef().name);
		}
	}
}

// Stand-in for 2D Toolkit's tk2dButton: a tap from the host (pointer down, up, click) fires its down and up
// events and sends its message (messageName) to its target object; while it is held down it fires its
// auto-fire event every frame. UpdateSpriteIds sets the sprite it shows.
using UnityEngine;
using UnityEngine.EventSystems;

public class tk2dButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
	public delegate void ButtonHandlerDelegate(tk2dButton source);

	/// <summary>The pointer that holds the button: how far it moved since the last event.</summary>
	public struct ButtonTouch
	{
		public Vector2 deltaPosition;
	}

	/// <summary>The object that gets the message when the button is pressed.</summary>
	public GameObject targetObject;

	/// <summary>The method called on targetObject (by SendMessage) when the button is pressed.</summary>
	public string messageName = "";

	public event ButtonHandlerDelegate ButtonDownEvent;
	public event ButtonHandlerDelegate ButtonUpEvent;
	public event ButtonHandlerDelegate ButtonAutoFireEvent;

	/// <summary>The pointer of the last down or up event (the handlers read its movement).</summary>
	[System.NonSerialized] public ButtonTouch _touch;

	bool _held;

	public void OnPointerDown(PointerEventData eventData)
	{
		_held = true;
		_touch.deltaPosition = eventData.delta;
		ButtonDownEvent?.Invoke(this);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!_held)
			return;
		_held = false;
		_touch.deltaPosition = eventData.delta;
		ButtonUpEvent?.Invoke(this);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (targetObject != null && !string.IsNullOrEmpty(messageName))
			targetObject.SendMessage(messageName);
	}

	void Update()
	{
		if (_held)
			ButtonAutoFireEvent?.Invoke(this);
	}

	/// <summary>Shows that sprite (of the button's sprite's collection) in every state of the button.</summary>
	public void UpdateSpriteIds(int spriteId, string spriteName)
	{
		tk2dBaseSprite sprite = GetComponentInChildren<tk2dBaseSprite>(true);
		if (sprite != null)
			sprite.spriteId = spriteId;
	}
}

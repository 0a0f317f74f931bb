/*
 * Swaps a button's image between normal, pressed, disabled and disabled-pressed sprites, and can
 * blink it between the normal and disabled sprites on a timer. Awake takes the image's starting
 * sprite as the normal one, forwards the Button's click to the OnClick event, and hooks pointer
 * down and up through an EventTrigger, adding one if none is present. The _pressed flag holds back
 * sprite changes from highlighting and blinking, so a held button keeps its pressed look until
 * release. SetHighlighted also stops any blinking.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CustomSlotMachineButton : MonoBehaviour
{
	public Image _targetGraphic;
	public Sprite _pressedSprite;
	public Sprite _disabledSprite;
	public Sprite _disabledPressedSprite;
	public FCSoundClip[] _clickSounds;

	public Button _button { get; private set; }

	private Sprite _normalSprite;
	private EventTrigger _eventTrigger;
	/// <summary>
	/// Starts true, so a press before any SetHighlighted call shows the pressed sprite rather than
	/// the disabled-pressed one.
	/// </summary>
	private bool _highlighted = true;
	private bool _pressed = false;

	private int _blinkStep = 0;
	private float _blinkTime = 0.0f;
	private float _onTime;
	private float _offTime;
	public bool _blinking { get; private set; }

	public event Action<CustomSlotMachineButton> OnClick;

	void Awake()
	{
		if (_targetGraphic != null)	{
			_normalSprite = _targetGraphic.sprite;
		}

		_button = this.GetComponent<Button>();
		if (_button != null) {
			_button.onClick.AddListener(delegate()	{
				if (OnClick != null) OnClick(this);
			});
		}

		_eventTrigger = (this.GetComponent<EventTrigger>()) as EventTrigger;
		if (_eventTrigger == null) {
			_eventTrigger = this.gameObject.AddComponent<EventTrigger>() as EventTrigger;
		}

		AddEventTrigger(OnPointerDown, EventTriggerType.PointerDown);
		AddEventTrigger(OnPointerUp, EventTriggerType.PointerUp);
	}

	void Update()
	{
		if (_blinking) { 
			_blinkTime += Time.deltaTime;
			// Step 1 is the normal-sprite phase lasting _onTime and step 0 the disabled phase
			// lasting _offTime; StartBlinking(0.4, 0.6) shows normal for 0.4s, then disabled for
			// 0.6s.
			float thresh = (_blinkStep == 1 ? _onTime : _offTime);

			if (_blinkTime >= thresh) {
				// Time past the threshold is dropped rather than carried over, so each phase can
				// run up to one frame longer than set.
				_blinkTime = 0.0f;
				_blinkStep = (_blinkStep == 1 ? 0 : 1);
				if (!_pressed)
					SetSprite(_blinkStep == 1 ? _normalSprite : _disabledSprite);
			}
		}
	}

	private void OnPointerDown(PointerEventData eventData)
	{
		_pressed = true;
		if (_highlighted) {
			SetSprite(_pressedSprite);
		} else {
			SetSprite(_disabledPressedSprite);
		}

		if (_clickSounds.Length > 0) {
			AudioPlayer.instance.PlayRandomSoundEffect(_clickSounds);
		}
	}

	private void OnPointerUp(PointerEventData eventData)
	{
		_pressed = false;
		// Release restores the sprite from _highlighted, not from the blink phase; the blink look
		// returns at the next phase flip in Update.
		SetSprite(_highlighted ? _normalSprite : _disabledSprite);
	}

	private void AddEventTrigger(UnityEngine.Events.UnityAction<PointerEventData> action, EventTriggerType triggerType)
	{
		EventTrigger.TriggerEvent trigger = new EventTrigger.TriggerEvent();
		// The trigger hands over BaseEventData, which is cast here because only pointer events are
		// registered.
		trigger.AddListener( (eventData) => action((PointerEventData)eventData) );
		EventTrigger.Entry entry = new EventTrigger.Entry() { callback = trigger, eventID = triggerType };
		_eventTrigger.triggers.Add(entry);
	}

	public void SetHighlighted(bool val)
	{
		_highlighted = val;
		_blinking = false;

		if (!_pressed)
			SetSprite(val? _normalSprite : _disabledSprite);
	}

	/// <summary>
	/// Does not set _pressed, so a later highlight, blink or release call overwrites this sprite.
	/// </summary>
	public void SetPressed()
	{
		SetSprite(_pressedSprite);
	}

	public void StartBlinking(float on, float off)
	{
		_onTime = on;
		_offTime = off;

		_blinking = true;
		_blinkStep = 1;

		if (!_pressed)
			SetSprite(_normalSprite);
	}

	public void StopBlinking()
	{
		_blinking = false;

		if (!_pressed)
			SetSprite(_highlighted ? _normalSprite : _disabledSprite);
	}

	private void SetSprite(Sprite newSprite)
	{
		if (_targetGraphic != null)
			_targetGraphic.sprite = newSprite;
	}
}

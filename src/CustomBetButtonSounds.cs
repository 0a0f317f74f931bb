/*
 * Plays a click sound when a bet button is pressed, choosing the clip from the bet index the press
 * will move to. Awake adds an EventTrigger if the button has none and registers OnPointerDown for
 * pointer-down events. The clips map onto the top of the bet list, and surplus lower bets share
 * the first clip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(UnityEngine.UI.Button))]
public class CustomBetButtonSounds : MonoBehaviour {

    public FCSoundClip[] _clickSounds;

    private SlotMachine _sm;

	void Awake () 
	{
        _sm = SlotMachine.instance;

        // setup event trigger
        EventTrigger evT = GetComponent<EventTrigger>();
        if (evT == null)
			evT = gameObject.AddComponent<EventTrigger>();
       
        AddEventTrigger(evT, OnPointerDown, EventTriggerType.PointerDown);
    }

    void OnPointerDown(PointerEventData eventData)
    {
        if (_clickSounds.Length == 0)
            return;

        // No sound plays while the reels spin or during free spins.
        if (_sm._isSpinning)
            return;

        if(_sm._model._isFreeSpinning)
            return;

        int index = _sm._model._currentBetAmountIndex;

        // Predicts the next index; from the maximum bet it wraps to 0.
        if(_sm._model.IsMaxBetIndex())
        {
            index = 0;
        }
        else
        {
           index++;
        }

        // With 8 bets and 5 clips the offset is 3, so next index 2 plays clip 0 and next index 6
        // plays clip 3.
        if(_sm._model._betAmounts.Length > _clickSounds.Length)
        {
            int offset = _sm._model._betAmounts.Length - _clickSounds.Length;

            if(index < offset)
            {
                index = 0;
            }
            else
            {
                index -= offset;
            }
        }

        // Clamps to the last clip.
        if(index >= _clickSounds.Length)
        {
            index = _clickSounds.Length - 1;
        }

        if(index >= 0 && index < _clickSounds.Length)
			AudioPlayer.instance.PlaySoundEffect(_clickSounds[index], 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
    }

    private void AddEventTrigger(EventTrigger evT, UnityAction<PointerEventData> action, EventTriggerType triggerType)
    {
        EventTrigger.TriggerEvent trigger = new EventTrigger.TriggerEvent();
        // The trigger passes a BaseEventData, which is cast back to PointerEventData for the typed
        // action.
        trigger.AddListener((eventData) => action((PointerEventData)eventData));

        EventTrigger.Entry entry = new EventTrigger.Entry
        {
            callback = trigger,
            eventID = triggerType
        };

       evT.triggers.Add(entry);
    }
}

/*
 * Lobby gift box button. A click opens the gift box window, and the icon swaps between a static
 * gift and an animated gift as FreeGiftManager reports list updates and removals.
 */
using UnityEngine;

public class DailyGiftBoxButton : MonoBehaviour {

	Transform _displayButton;
	public Transform _giftStatic;
	public Transform _giftAnim;

	private void Start() {
		_displayButton = transform;

		FreeGiftManager.instance._onFreeGiftsListUpdated += OnGiftListUpdated;
		FreeGiftManager.instance._onFreeGiftRemoved += OnGiftRemoved;
	}

	public void ClickGiftBoxButton () {
        // Clicks during a UI state transition are ignored, with no sound.
        if (!UiManager.instance._inStateTransition) {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick, 0, 1, null, null, 0, 1, 0, null,
                AudioPlayer.SoundGroup.Important);
            UiManager.instance.ShowGiftBoxWindow(_displayButton);
        }
	}
	private void OnGiftListUpdated() {
		// A null or empty list leaves the icons as they are, so a non-empty update is the only
		// thing that turns the animation on.
		if (FreeGiftManager.instance._freeGifts == null || FreeGiftManager.instance._freeGifts.Count == 0)	return;
			_giftAnim.gameObject.SetActive(true);
			_giftStatic.gameObject.SetActive(false);
	}
	private void OnGiftRemoved (  string guid ) {
		// The icon returns to static only once the removal leaves no gifts at all.
		if (FreeGiftManager.instance._freeGifts == null || FreeGiftManager.instance._freeGifts.Count == 0)	{
			_giftAnim.gameObject.SetActive(false);
			_giftStatic.gameObject.SetActive(true);
		}
	}
}

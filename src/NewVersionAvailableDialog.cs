/*
 * Shows the upgrade prompt. _required decides whether the close and no-thanks buttons appear, what
 * Advance returns, and which remote version is reported to tracking. Every button handler uploads
 * a download_update tracking event; the upgrade and no-thanks paths also store the optional
 * version plus one in the persisted log. While the dialog is active, Update calls
 * RemoteSaves.CheckConnection about every 4.1 seconds. ShowMore tweens the header into a compact
 * layout and then reveals the hidden section.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
	
public class NewVersionAvailableDialog : FullScreenWindow {
	public static NewVersionAvailableDialog instance;
	public GameObject _hiddenSectionIos;
	public GameObject _hiddenSectionAndroid;
	/// <summary>
	/// Awake always points this at the Android section; only ShowMoreCor activates it.
	/// </summary>
	GameObject _hiddenSection;
	public GameObject _bottomSection;
	public GameObject _closeButton;
	public Transform _topText;
	public Transform _upgradeButton;

	public GameObject _noThanksButton;

	public bool _required;
	public float _nextCheckTime;
	
	public override void Awake() {
		instance = this;
		_hiddenSectionAndroid.SetActive(false);
		_hiddenSectionIos.SetActive(false);
		// Both platform sections start hidden, and the bottom section is shown, before the base
		// Awake runs.
		_hiddenSection = _hiddenSectionAndroid;
		_bottomSection.SetActive(true);
		base.Awake();
	}

	public override void Start() {
		base.Start();
		DoneLoading();

		// A required update hides both ways to dismiss the dialog.
		if (!_required) {
			_noThanksButton.gameObject.SetActive(true);
			_closeButton.gameObject.SetActive(true);
		}
		else {
			_noThanksButton.gameObject.SetActive(false);
			_closeButton.gameObject.SetActive(false);
		}
	}

	private void Update() {
		// _nextCheckTime starts from its serialized value, so the first check happens as soon as
		// Time.time reaches it. Each check re-sets the static instance and schedules the next one
		// 4.1 s later.
		if (Time.time >= _nextCheckTime) {
			instance = this;
			RemoteSaves.instance.CheckConnection();
			_nextCheckTime = Time.time + 4.1f;
		}
	}

	/// <summary>
	/// Returns false only when the update is optional and no state transition is running; otherwise
	/// it returns true.
	/// </summary>
	protected override bool Advance() {
		if (_inStateTransition) {
			return true;
		}

		if (!_required) {
			return false;
		}

		return true;
	}

	private void QuitClicked() {
		UiManager.instance.QuitButtonPressed();
	}

	private void FeedbackClicked() {
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) {
			sub1 = TrackingEventSub1.download_update,
			sub2 = _required ? TrackingEventSub2.required : TrackingEventSub2.optional,
			sub3 = _required ? RemoteSaves.instance._versionRequired.ToString() : RemoteSaves.instance._versionOptional.ToString(),
			sub6 = TrackingEventSub6.feedback_click.ToString(),
			val = AppVersion.buildDateInt,
			txt_val = string.Format("req {0} vs {1}, opt {2}. {3}", RemoteSaves.instance._versionRequired, 59, RemoteSaves.instance._versionOptional, SystemInfo.deviceModel),
			cnt = 1
		});
		// Feedback goes out with an empty first argument and a text holding the required version,
		// the constant 59 and the optional version.
		OptionsScreen.SendFeedback(string.Empty, string.Format("Upgrade Dialog: req {0} vs {1}, opt {2}", 
			RemoteSaves.instance._versionRequired, 59, RemoteSaves.instance._versionOptional)
		);
	}
	
	private void NoThanksButtonClicked() {
		Hide(true);
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) {
			sub1 = TrackingEventSub1.download_update,
			sub2 = _required ? TrackingEventSub2.required : TrackingEventSub2.optional,
			sub3 = _required ? RemoteSaves.instance._versionRequired.ToString() : RemoteSaves.instance._versionOptional.ToString(),
			sub6 = TrackingEventSub6.close.ToString(),
			val = AppVersion.buildDateInt,
			cnt = 1
		});
		
		// Example: with optional version 12, the log stores 13. Hide(true) runs before this, but
		// the values are still read from the instance fields.
		DataPersister.instance._log.nextOptionalVersionForDialog = RemoteSaves.instance._versionOptional + 1;
	}
	
	private void UpgradeClicked() {
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) {
			sub1 = TrackingEventSub1.download_update,
			sub2 = _required ? TrackingEventSub2.required : TrackingEventSub2.optional,
			sub3 = _required ? RemoteSaves.instance._versionRequired.ToString() : RemoteSaves.instance._versionOptional.ToString(),
			sub6 = TrackingEventSub6.click.ToString(),
			val = AppVersion.buildDateInt,
			txt_val = string.Format("req {0} vs {1}, opt {2}. {3}", RemoteSaves.instance._versionRequired, 59, RemoteSaves.instance._versionOptional, SystemInfo.deviceModel),
			cnt = 1
		});
		
		GoToAppStore();
	}
	
	/// <summary>
	/// Static, so it works without a dialog instance. It stores the same version bump, clears
	/// _forceUpdate and opens the Android store URL with "&amp;what=upgradeDialog" appended, on
	/// every platform.
	/// </summary>
	public static void GoToAppStore() {
		DataPersister.instance._log.nextOptionalVersionForDialog = RemoteSaves.instance._versionOptional + 1;

		//for now, don't allow forced version to block user unless we need it
		RemoteSaves._forceUpdate = false;

		ZENLANIX.Debug.Log("NewVersionAvailable: upgrade clicked");
		string linkUrl = string.Empty;

		linkUrl = RemoteSaves.ANDROID_STORE_URL;

		linkUrl += "&what=upgradeDialog";

		Application.OpenURL(linkUrl);
	}

	private void AlternateDownload() {
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) {
			sub1 = TrackingEventSub1.download_update,
			sub2 = _required ? TrackingEventSub2.required : TrackingEventSub2.optional,
			sub3 = _required ? RemoteSaves.instance._versionRequired.ToString() : RemoteSaves.instance._versionOptional.ToString(),
			sub6 = TrackingEventSub6.alternate_download.ToString(),
			val = AppVersion.buildDateInt,
			txt_val = string.Format("req {0} vs {1}, opt {2}. {3}", RemoteSaves.instance._versionRequired, 59, RemoteSaves.instance._versionOptional, SystemInfo.deviceModel),
			cnt = 1
		});

		// Unlike GoToAppStore, this clears _forceUpdate but does not store a new
		// nextOptionalVersionForDialog.
		RemoteSaves._forceUpdate = false;
		ZENLANIX.Debug.Log("NewVersionAvailable: trying alternate link");
		Application.OpenURL(RemoteSaves.ANDROID_STORE_URL_ALTERNATE);
	}

	private void ShowMore() {
		StartCoroutine(ShowMoreCor());
	}

	/// <summary>
	/// The four tweens run at the same time for 0.5 s. The section swap happens after 0.4 s, so it
	/// happens before the tweens finish, and no-thanks is hidden even for an optional update.
	/// </summary>
	private IEnumerator ShowMoreCor() {
		HOTween.To(_upgradeButton, 0.5f, new TweenParms().Prop("localPosition", new Vector3(317, 264, -2)).Ease(EaseType.EaseInOutQuad));
		HOTween.To(_upgradeButton, 0.5f, new TweenParms().Prop("localScale", new Vector3(0.55f, 0.6f, 1f)).Ease(EaseType.EaseInOutQuad));
		HOTween.To(_topText, 0.5f, new TweenParms().Prop("localPosition", new Vector3(-447, 264, -3)).Ease(EaseType.EaseInOutQuad));
		HOTween.To(_topText, 0.5f, new TweenParms().Prop("localScale", new Vector3(40, 40, 1f)).Ease(EaseType.EaseInOutQuad));
		yield return new WaitForSeconds(0.4f);
		_noThanksButton.gameObject.SetActive(false);
		_hiddenSection.SetActive(true);
		_bottomSection.SetActive(false);
	}
}

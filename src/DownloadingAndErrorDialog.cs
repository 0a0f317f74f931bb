/*
 * Shared full-screen dialog for downloads, lost connections and errors, with one live instance per
 * group of states held in static fields. ShowDialog looks up the instance for a state, creating
 * the prefab asynchronously if there is none. SetDialogState then registers that instance, stores
 * the callbacks and turns on the buttons, progress bar and texts for the state. While the progress
 * bar is visible, Update fills it over thirty seconds and then shows the buttons and a timeout
 * message. The tuning state closes itself once tuning data arrives, and the no-internet state
 * rechecks the connection every ten seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DownloadingAndErrorDialog : FullScreenWindow
{
/// <summary>
/// Seconds the progress bar takes to fill before the buttons and the timeout error appear.
/// </summary>
private const float TIMEOUT_TIME = 30.0f;
private const string buttonLeftText = "Get Help";
private const string buttonRightText = "Retry";

public TextBoxProxy _title;
public TextBoxProxy _mainText;
public GameObject _twoButtons;
public GameObject _oneButtons;
public GameObject _allButtons;
public Image _progressBar;
public TextBoxProxy _errorText;
public TextBoxProxy _oneButtonText;
public TextBoxProxy _twoButtonText1;
public TextBoxProxy _twoButtonText2;
public float _defaultWidth = 194;
public float _longWidth = 310;
public float _rightDefaultX = 130;
public float _rightLongX = 140;
public float _default2ButtonX;
public float _long2ButtonX = 24f;
public Color _defaultTextColor;
public Color _disabledTextColor;
/// <summary>
/// Set by OnPress_Retry; it drives the progress fill and the duration sent in the closed event.
/// </summary>
private float _dialogStartedTime;
/// <summary>
/// The first no-internet recheck comes five seconds after a retry, and later ones every ten
/// seconds.
/// </summary>
private float _nextCheckTime;
/// <summary>
/// Set just before a button hides the dialog; Advance returns its negation outside transitions and
/// the Info state.
/// </summary>
private bool _readyToClose;
private DialogState _dialogState;
/// <summary>
/// Sent with tracking events and the feedback screen, while _errorMsg is the text shown again for
/// generic errors on timeout.
/// </summary>
private string _internalError;
private string _errorMsg;
public Action _onOneButtonPressed;
private Action _onTwoButtonPressed1;
private Action _onTwoButtonPressed2;
/// <summary>
/// One slot per state group; GetInstance and SetInstance map states to these fields.
/// </summary>
public static DownloadingAndErrorDialog instanceSave;
public static DownloadingAndErrorDialog instanceNoInternet;
public static DownloadingAndErrorDialog instanceGeneric;
public static DownloadingAndErrorDialog instanceTuning;

public enum DialogState
{
None,
Info,
GenericErrorTwoButtons,
GenericError,
DownloadingTuningData,
DownloadingSave,
DownloadedSaveReadyToLoad,
DownloadingSaveReloadAutomatically,
NoInternet // when trying to download remote saves but can't connect to server
}

/// <summary>
/// The three save-download states share one slot, and Info and both generic error states share
/// another.
/// </summary>
public static DownloadingAndErrorDialog GetInstance(DialogState dialogState)
{
switch (dialogState)
{
case DialogState.DownloadingSave:
case DialogState.DownloadedSaveReadyToLoad:
case DialogState.DownloadingSaveReloadAutomatically:
return instanceSave;
case DialogState.NoInternet:
return instanceNoInternet;
case DialogState.DownloadingTuningData:
return instanceTuning;
case DialogState.Info:
case DialogState.GenericErrorTwoButtons:
case DialogState.GenericError:
return instanceGeneric;
}
// Reached for None or any state that no case lists.
return instanceGeneric;
}

/// <summary>
/// Unlike GetInstance, None matches no case here, so a dialog still in None is stored nowhere, and
/// clearing it on destroy changes nothing.
/// </summary>
public static void SetInstance(DialogState dialogState, DownloadingAndErrorDialog instance)
{
switch (dialogState)
{
case DialogState.DownloadingSave:
case DialogState.DownloadedSaveReadyToLoad:
case DialogState.DownloadingSaveReloadAutomatically:
instanceSave = instance;
break;
case DialogState.NoInternet:
instanceNoInternet = instance;
break;
case DialogState.DownloadingTuningData:
instanceTuning = instance;
break;
case DialogState.Info:
case DialogState.GenericErrorTwoButtons:
case DialogState.GenericError:
instanceGeneric = instance;
break;
}
}

/// <summary>
/// OnPress_Retry has no callbacks yet, so it stamps the start time and lays out the None state,
/// which hides every button and the progress bar.
/// </summary>
public override void Awake()
{
base.Awake();	
_dialogState = DialogState.None;
OnPress_Retry();
}

/// <summary>
/// The raw message is stored as given, but a null message is shown as an empty string.
/// </summary>
internal void SetError(string internalError, string errorMsg)
{
_internalError = internalError;
_errorMsg = errorMsg;

if (errorMsg == null)
{
errorMsg = string.Empty;
}

_errorText.text = errorMsg;
}

/// <summary>
/// Runs on timeout: download and connection states show a fixed timeout message, generic errors
/// show their stored message again, and Info changes nothing.
/// </summary>
void SetErrorState()
{
switch (_dialogState)
{
case DialogState.DownloadingTuningData:
case DialogState.DownloadingSave:
case DialogState.DownloadedSaveReadyToLoad:
case DialogState.DownloadingSaveReloadAutomatically:
case DialogState.NoInternet:
SetError(_internalError, "Error: Server connection timeout. Please connect to the internet.");
break;
case DialogState.GenericErrorTwoButtons:
case DialogState.GenericError:
SetError(_internalError, _errorMsg);
break;
case DialogState.Info:
break;
}
}

/// <summary>
/// When no instance exists for the state, the prefab is created asynchronously and set up in the
/// callback, so the dialog may not be ready when this returns.
/// </summary>
public static void ShowDialog(DialogState dialogState, string internalError, 
Action onOneButtonCb = null, 
string oneButtonText = null, 
string genericError = null, 
string customTitle = null, 
bool stillShowTopBar = false,
bool closeFromBlack = false,
string twoButtonsText1 = null,
string twoButtonsText2 = null,
Action onTwoButton1 = null,
Action onTwoButton2 = null)
{
DownloadingAndErrorDialog dialog = GetInstance(dialogState);

if (dialog==null)
{
UiManager.instance.AsyncInstantiate<DownloadingAndErrorDialog>(GameSettings.instance._footprint.downloadingAndError, delegate(DownloadingAndErrorDialog dialog2) {
dialog = dialog2;
dialog.SetDialogState(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, twoButtonsText1, twoButtonsText2, onTwoButton1, onTwoButton2);
}, false);
} 
else
{
dialog.SetDialogState(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, twoButtonsText1, twoButtonsText2, onTwoButton1, onTwoButton2);
}
}

private void SetDialogState(DialogState dialogState, string internalError, 
Action onOneButtonCb = null, 
string oneButtonText = null,
string genericError = null, 
string customTitle = null, 
bool stillShowTopBar = false,
string twoButtonsText1 = null,
string twoButtonsText2 = null,
Action onTwoButton1 = null,
Action onTwoButton2 = null)
{
// Registering here lets a newly created dialog be found by later ShowDialog calls for the same
// group of states.
SetInstance(dialogState, this);

_dialogState = dialogState;
_internalError = internalError;
_onOneButtonPressed = onOneButtonCb;
_onTwoButtonPressed1 = onTwoButton1;
_onTwoButtonPressed2 = onTwoButton2;
// Null labels fall back to the Get Help and Retry texts.
_twoButtonText1.text = twoButtonsText1 ?? buttonLeftText;
_twoButtonText2.text = twoButtonsText2 ?? buttonRightText;

EnableLeftButton();

// Everything is hidden first, so each state turns on only its own parts.
DisableAll();

switch (_dialogState)
{
// Of the save states, only this one shows an OK button instead of the progress bar.
case DialogState.DownloadedSaveReadyToLoad:
_title.text = "Cloud Sync";
_mainText.text = "We found your existing game on our servers. Press \"OK\" to load your saved game.";
_oneButtonText.text = "OK";
_oneButtons.gameObject.SetActive(true);
_allButtons.gameObject.SetActive(true);
break;
case DialogState.DownloadingSave:
case DialogState.DownloadingSaveReloadAutomatically:
// These progress states leave _allButtons inactive; Update activates it when the timeout is
// reached.
_twoButtons.gameObject.SetActive(true);
_progressBar.gameObject.SetActive(true);
_title.text = "Cloud Sync";
_mainText.text = "Now syncing your game with the Cloud...";
break;
case DialogState.DownloadingTuningData:
_twoButtons.gameObject.SetActive(true);
_progressBar.gameObject.SetActive(true);
_title.text = "Hold on, finding the magic...";
_mainText.text = "Trying to connect to the internet.";		
break;
case DialogState.NoInternet:
_twoButtons.gameObject.SetActive(true);
_progressBar.gameObject.SetActive(true);
_title.text = "Internet Connection Required";
_mainText.text = "Cannot connect to server. Please check your internet connection.";
break;
case DialogState.GenericError:
_oneButtons.gameObject.SetActive(true);
_allButtons.gameObject.SetActive(true);
_title.text = "Error";
_oneButtonText.text = oneButtonText;
_mainText.text = genericError;
break;
case DialogState.GenericErrorTwoButtons:
_allButtons.gameObject.SetActive(true);
_twoButtons.gameObject.SetActive(true);
// With no custom title the title is left empty.
_title.text = customTitle ?? string.Empty;
_mainText.text = genericError;
break;
case DialogState.Info:
_oneButtons.gameObject.SetActive(true);
_allButtons.gameObject.SetActive(true);
// A null or empty custom title falls back to the fixed default title.
_title.text = string.IsNullOrEmpty(customTitle) ? "Double Diamond Casino" : customTitle;
_oneButtonText.text = oneButtonText;
_mainText.text = genericError;
break;
}

_stillShowTopBar = stillShowTopBar;
// Top-bar greying is allowed only when StillShowTopBar reports false.
UiManager.instance.SetTopBarCanGreyOut(!StillShowTopBar());

// track when the dialog is opened so we can see how often it happens in the wild
TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
{
sub1 = TrackingEventSub1.error_dialog,
sub3 = _dialogState.ToString(),
sub6 = "opened",
cnt = 1,
txt_val = _internalError
}, true);

// Runs on every state change, including each retry.
DoneLoading();
}

/// <summary>
/// Clears the slot for the current state and uploads a closed event with the time since the last
/// retry or Awake.
/// </summary>
private void OnDestroy()
{
SetInstance(_dialogState, null);

// track when the dialog is closed so we can see relative punch dialog durations
float duration = Time.time - _dialogStartedTime;

TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
{
sub1 = TrackingEventSub1.error_dialog,
sub3 = _dialogState.ToString(),
sub6 = "closed",
val = duration,
cnt = 1,
txt_val = _internalError
}, true);
}

void DisableAll()
{
_allButtons.gameObject.SetActive(false);
_twoButtons.gameObject.SetActive(false);
_oneButtons.gameObject.SetActive(false);
_progressBar.gameObject.SetActive(false);

// The error text box is cleared only when one is assigned.
if (_errorText != null)
{
_errorText.text = string.Empty;
}
}

/// <summary>
/// With a right-button callback, Retry works as a close button: it runs the callback and hides.
/// Otherwise it restarts the timeout clock and rebuilds the current state from the texts and
/// callbacks already shown, so the progress bar refills from zero.
/// </summary>
private void OnPress_Retry()
{
if (_onTwoButtonPressed2 != null)
{
_readyToClose = true;
_onTwoButtonPressed2();
Hide();
}
else
{
_dialogStartedTime = Time.time;
_nextCheckTime = Time.time + 5.0f;

// Passes the current texts and callbacks, so the layout is rebuilt with the same callbacks.
SetDialogState(_dialogState, _internalError, _onOneButtonPressed, _oneButtonText.text, _mainText == null ? string.Empty : _mainText.text, _title.text, _stillShowTopBar, _twoButtonText1.text, _twoButtonText2.text, _onTwoButtonPressed1, _onTwoButtonPressed2);
}
}

/// <summary>
/// Without a left-button callback, Get Help opens feedback tagged with the state and internal
/// error, and the dialog stays open.
/// </summary>
private void OnPress_GetHelp()
{
if (_onTwoButtonPressed1 != null)
{
_readyToClose = true;
_onTwoButtonPressed1();
Hide();
}
else
{
OptionsScreen.FeedbackButtonPressed(_dialogState.ToString(), _internalError);
}
}

/// <summary>
/// Only GenericError and Info close on OK; in any other state the dialog stays open after the
/// callback runs.
/// </summary>
private void OnPress_Ok()
{
if (_onOneButtonPressed != null)
{
_onOneButtonPressed();
// Clearing it first keeps Hide from calling it a second time.
_onOneButtonPressed = null;
}

if (_dialogState == DialogState.GenericError ||
_dialogState == DialogState.Info)
{
_readyToClose = true;
Hide();
}
}

/// <summary>
/// Unlike OnPress_Ok, this closes the dialog in every state.
/// </summary>
public void OnPress1Button()
{
if (_onOneButtonPressed != null)
{
_onOneButtonPressed();
_onOneButtonPressed = null;
}

_readyToClose = true;
Hide();
}

public void OnPress2Button1()
{
if (_onTwoButtonPressed1 != null)
{
_onTwoButtonPressed1();
_onTwoButtonPressed1 = null;
}

_readyToClose = true;
Hide();
}

/// <summary>
/// Unlike OnPress_Retry, this always closes, whether or not a callback is set.
/// </summary>
public void OnPress2Button2()
{
if (_onTwoButtonPressed2 != null)
{
_onTwoButtonPressed2();
_onTwoButtonPressed2 = null;
}

_readyToClose = true;
Hide();
}

void Update()
{
if (_progressBar.gameObject.activeInHierarchy)
{
// Example: 15 seconds after the start the bar is half full, because 15 / 30 gives 0.5.
float timeElapsed = Time.time - _dialogStartedTime;
_progressBar.fillAmount = timeElapsed / TIMEOUT_TIME;

// When the buttons are already visible, as in the error states, the timeout path is skipped.
if (_allButtons.activeInHierarchy == false)
{
// At 30 seconds the buttons appear, the bar hides, and SetErrorState picks the message to show.
if (timeElapsed >= TIMEOUT_TIME)
{
_allButtons.gameObject.SetActive(true);
_progressBar.gameObject.SetActive(false);

SetErrorState();
}
}
}
// Checked every frame while shown, so the tuning dialog closes as soon as the download flag is
// set.
if (_shown && _dialogState == DialogState.DownloadingTuningData && TuningDataManager.instance._tuningDataDownloaded)
{
HideOrHideImmediately(true);
}

if (_dialogState == DialogState.NoInternet &&
Time.time >= _nextCheckTime)
{
// Registering again on each check puts this instance back in its slot if the slot was cleared.
SetInstance(_dialogState, this);

// No callback is passed, so the result is not seen here.
RemoteSaves.instance.CheckConnection(null);
_nextCheckTime = Time.time + 10;
}
}

public void HideGenericErrorDialog()
{
// Other states ignore this call.
if (_dialogState == DialogState.GenericError)
{
HideImmediately();
}
}

public override void Hide(bool overrideAdvance = false, bool runPendingActions = true)
{
// A pending OK callback fires on any hide that runs pending actions, so closing by another path
// still reports the dialog as done.
if (runPendingActions && _onOneButtonPressed != null)
{
_onOneButtonPressed();
_onOneButtonPressed = null;
}

base.Hide(overrideAdvance, runPendingActions);
}

private void BlackClicked()
{
// Closes only when the inherited _closeFromBlackClick flag is set.
if (_closeFromBlackClick)
{
Hide(true);
}
}

/// <summary>
/// Returns true during a state transition and false for Info; every other state returns true until
/// a button marks the dialog ready to close.
/// </summary>
protected override bool Advance()
{
if (_inStateTransition)
{
return true;
}

// can never advance if we are just an Info Window
if (_dialogState == DialogState.Info)
{
return false;
}
return !_readyToClose;
}

public void DisableLeftButton()
{
}

public void EnableLeftButton()
{
}
}

/*
 * Runs the top bar shared by the lobby and slot screens. It moves the credit balance between
 * lobby, game and tournament spots, shows or hides buttons for each mode, and shifts the bar in z
 * to sit in front of a black fade. It also sometimes plays a buy-button Spine animation after a
 * spin that paid nothing. Awake sets the static instance and starts DelayedStart, which waits for
 * DataPersister's loaded data before destroying the debug buttons and starting the key manager.
 * Payout handling only begins once AddSlotMachineCallbacks has been called. After that,
 * OnMachinePayout, StartNextAnimationCor and StopButtonAnimation share
 * _buyButtonAnimationIsPlaying to swap between the default skeleton and one other skeleton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Holoville.HOTween;

public class LobbyTopBar : MonoBehaviour {
	public UIComponent _mainScreenTop;
	public tk2dFcButtonWrapper[] _buttons;
	public tk2dFcButtonWrapper _backButton;
	public tk2dFcButtonWrapper  _quitButton;
	public Transform _coinBankFlyTarget; //fly target of coins for collect coin bank
	public Transform _addCreditsButton;
	public Transform _optionsButton;
	public Transform _infoButton;
	public Transform _paytableButton;
	public Transform _collectionButton;
	public Transform _vipButton;
	public NotificationBadge _notifBadge;

	public tk2dSlicedSprite _background;
	public RelativePosition _bgRP;
	public SizedObject _bgSO;
	public Transform _creditBalanceLobbyPos;
	public Transform _creditBalanceGamePos;
	public Transform _creditBalanceTournamentPos;
	public CreditBalance _creditBalance;
	public Canvas _creditBalanceCanvas; // overridden by this script to display from top when doing Win counting celebration for coinhit
	public Transform _coinHitFxPos; //used for placing Coinhit win fx

	//debug
	public GameObject _debugPrizeWheelButton;
	public GameObject _debugTournamentButton;
	public tk2dTextMesh _devModeText;

	public Transform[] _uiSlots;
	public KeyManager _keyManager;
	public KeyManagerUI _keyManagerUI;

	/// <summary>
	/// Index 0 is the default animation and stays visible while idle; entries from index 1 on are
	/// alternates, and at most one of them is shown in its place at a time.
	/// </summary>
	public SkeletonAnimation[] _buyButtonAnimations;
	private bool _buyButtonAnimationIsPlaying;
	/// <summary>
	/// Time of the last alternate start; OnMachinePayout only starts another one after more than
	/// one second has passed since then.
	/// </summary>
	private float _buyButtonAnimationLastPlayTime;

	public float _animDelay;
	private int _animIndex = 0;

	public static LobbyTopBar instance;
	/// <summary>
	/// Records whether the bar is currently offset by -950 in z, so MoveAboveBlack applies the
	/// offset only when the state actually changes.
	/// </summary>
	public bool _aboveBlack = false;

	private void Awake() {
		instance = this;
		if (_debugPrizeWheelButton != null) {
			_debugPrizeWheelButton.SetActive(false);
		}
		if (_debugTournamentButton != null) {
			_debugTournamentButton.SetActive(false);
		}

		if (_bgSO != null) {
			_bgSO._customModifiers = new Vector2(1, 0);
		}

		if (_bgRP != null) {
			_bgRP.UpdateValues();
		}

		// _devModeText is used without a null check, so it must be assigned in the inspector or
		// Awake throws before DelayedStart is started.
		_devModeText.gameObject.SetActive(false);
		Destroy(_devModeText.gameObject);
		_devModeText = null;

		StartCoroutine(DelayedStart());
	}

	IEnumerator DelayedStart() {
		// Polls once per frame with no timeout until DataPersister exists and reports _loadedData.
		while(DataPersister.instance == null || !DataPersister.instance._loadedData) { 
			yield return null;
		}
		// Once destroyed, Unity's overloaded null comparison makes these fields test as null, so
		// the null checks in EnableDebugButtons skip them.
		Destroy(_debugPrizeWheelButton);
		Destroy(_debugTournamentButton);
		if(_keyManager != null) {
			_keyManager.DelayedStart();
		}
	}

	private void Start() {
		_backButton.Show(false, 0);
		if(_quitButton != null)
			_quitButton.Show(false, 0);

		MoveCreditBalanceToLobbyPos(true);
		if(_notifBadge != null) {
			_notifBadge.gameObject.SetActive(true);
			// Subscribing here lets later notification counts from FCHelpshift update the badge;
			// the call that follows sets an initial value.
			FCHelpshift.instance._onGetNotificationCount += _notifBadge.SetBadgeNumber;
			UpdateCustomerSupportBadgeCount();
		}

		InitBuyButtonAnimations();
	}

	private void InitBuyButtonAnimations() {
		if(_buyButtonAnimations.Length == 0) return;

		//first skeleton animation is the main/default animation that always plays, we'll hide all others
		for (int i = 1, count = _buyButtonAnimations.Length; i < count; i++) {
			SkeletonAnimation nextAnimation = _buyButtonAnimations[i];
			nextAnimation.gameObject.SetActive(false);

			//on animation complete restore default animation
			_buyButtonAnimations[i].state.Complete += StopButtonAnimation;
		}
	}

    /// <summary>
    /// Each call adds another OnPayout subscription, so calling it twice runs OnMachinePayout twice
    /// per payout.
    /// </summary>
    public void AddSlotMachineCallbacks() {
		SlotMachine sm = SlotMachine.instance;
		sm.OnPayout += OnMachinePayout;
    }

	private void OnMachinePayout() {
		SlotMachine sm = SlotMachine.instance;
		SpinResultSummary s = sm._model._currentSpinResultSummary;	
		// Only spins with no payout can trigger the buy-button animation.
		if (Mathf.Approximately((float)s._totalPayout, 0)) {
			double credits = CreditBalance.instanceTotalCredits._actualCredits;  
			double totalBet = sm._model.GetBetAmount();
			// Balance measured in spins at the current bet. Example: 5,000 credits at a bet of 100
			// gives 50, which falls in the 10% tier.
			double creditsInSpins = credits / totalBet;
			float randomBuyButton = 0;
			if (creditsInSpins >= 100) {   //5% chance to play buy button animation
				randomBuyButton = 0.05f;
			} else if (creditsInSpins >= 50) {        //10% chance to play button animation
				randomBuyButton = 0.1f;
		   	} else if (creditsInSpins >= 10) {    //25% chance to play buy button animation
				randomBuyButton = 0.25f;
			} else {			//50% chance to play buy button animation
				randomBuyButton = 0.5f;
			}
			float winCount = UnityEngine.Random.value;
			// Random.value lies in [0, 1], so with a 0.25 threshold about a quarter of eligible
			// spins pass, and only if more than a second has passed since the last start.
			if (winCount <= randomBuyButton && Time.time - _buyButtonAnimationLastPlayTime > 1) {
				StartNextAnimation();
			}
		}
	}

	void StartNextAnimation() {
		StartCoroutine(StartNextAnimationCor());
	}

	IEnumerator StartNextAnimationCor() {
		// If an alternate is already playing, the coroutine ends and does nothing.
		if(!_buyButtonAnimationIsPlaying) { 
			yield return new WaitForSeconds(1);        //show buy button animation after main reel spins stop spinning
			if (_buyButtonAnimations.Length > 0) {
				// Random.Range with ints excludes the upper bound, so the pick comes from indices
				// 1 to Length-1 and never from the default.
				_animIndex = UnityEngine.Random.Range(1, _buyButtonAnimations.Length);
				_buyButtonAnimations[_animIndex].gameObject.SetActive(true);
				_buyButtonAnimations[0].gameObject.SetActive(false);
				_buyButtonAnimationIsPlaying = true;
				_buyButtonAnimationLastPlayTime = Time.time;
			}
		}
	}

	void StopButtonAnimation(Spine.AnimationState state, int trackIndex, int loopCount) {
		//restore default animation
		for(int i=0; i<_buyButtonAnimations.Length; i++) { 
			// Only the default skeleton is left active; every alternate is hidden.
			_buyButtonAnimations[i].gameObject.SetActive(i == 0 ? true : false);
		}
		_buyButtonAnimationIsPlaying = false;
	}

	//HELPSHIFT
	public void UpdateCustomerSupportBadgeCount() {
		if(_notifBadge != null) {
			// The call with false gives a value right away; the call with true has its return
			// value ignored, so any later update comes through the _onGetNotificationCount event
			// subscribed in Start.
			_notifBadge.SetBadgeNumber(FCHelpshift.instance._support.getNotificationCount(false));

			// Ask helpshift for value
			FCHelpshift.instance._support.getNotificationCount(true);
		}
	}
	
	//HELPSHIFT

	public void SetupForSlots(bool immediately = true) {
		_backButton.Show(false, 0);
		_paytableButton.gameObject.SetActive(true);
		MoveCreditBalanceToGamePos(immediately);
	}
	public void SetupForLobby(bool immediately = true) {
		_backButton.Show(false, 0);
		_paytableButton.gameObject.SetActive(false);
		MoveCreditBalanceToLobbyPos(true);
	}
	public void SetupTournamentMode() {
		// Tournament mode tweens the balance's scale, not its position, to the tournament
		// transform's localScale over 0.4 s; EndTournamentMode tweens it back to (1, 1, 1) over
		// 0.2 s.
		HOTween.To(_creditBalance.transform, 0.4f, new TweenParms().Prop("localScale", _creditBalanceTournamentPos.localScale).Ease(EaseType.Linear));
		if(_collectionButton != null) {
			_collectionButton.gameObject.SetActive(false);
		}
	}
	public void EndTournamentMode() {
		HOTween.To(_creditBalance.transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.Linear));
		if(_collectionButton != null) {
			_collectionButton.gameObject.SetActive(true);
		}
	}

	public void MoveAboveBlack(bool aboveBlack, bool moveXp = true) {
		// The guard stops repeated calls from stacking the 950 offset. Passing a different moveXp
		// when lowering than when raising leaves ExpManager offset from the bar.
		if(aboveBlack != _aboveBlack) {
			_aboveBlack = aboveBlack;
			transform.Translate(0,0, aboveBlack ? -950 : 950);
			
			//make the options button invisible under the fade so people don't see it move, but also don't allow accidental presses
			_optionsButton.gameObject.SetActive(!_aboveBlack);

			if(moveXp) {
				ExpManager.instance.transform.Translate(0, 0, (aboveBlack ? -950 : 950));
			}
			// The stored relative position gets the same z offset so it stays in line with the
			// translated transform.
			_bgRP._position += new Vector3(0, 0, (aboveBlack ? -950 : 950));
		}
	}
	
	public void MoveCreditBalanceToGamePos(bool immediately = true) {
		MoveGameObjectToPos(_creditBalance.transform, _creditBalanceGamePos, immediately);
	}

	public void MoveCreditBalanceToLobbyPos(bool immediately = true) {
		MoveGameObjectToPos(_creditBalance.transform, _creditBalanceLobbyPos, immediately);
	}

	public void MoveCreditBalanceToTop() {
		//just for the coin hits, make the credit balance draw above the winnings box
		if ( _creditBalanceCanvas != null) {
			// While overriding, the canvas sorts by its own layer and order instead of its
			// parent's. RestoreCreditBalance only clears the override, which leaves the layer and
			// order set but unused.
			_creditBalanceCanvas.overrideSorting = true;
			_creditBalanceCanvas.sortingLayerName = "FSW"; //LayerSorting is currently set to 200
			_creditBalanceCanvas.sortingOrder = 200;
		}
	}
	
	public void RestoreCreditBalance() {
		//just for the coin hits, make the credit balance draw above the winnings box
		if ( _creditBalanceCanvas != null) {
			_creditBalanceCanvas.overrideSorting = false; 
		}
	}
	
	private void MoveGameObjectToPos(Transform button, Transform desiredPos, bool immediately = true, float animationTime = 0.4f) {
		// A null target does nothing. Otherwise the transform snaps to the target's world
		// position, or tweens there linearly over animationTime; the tween uses the position at
		// call time and does not follow a target that moves later.
		if(desiredPos != null) { 
			if(immediately) {
				button.position = desiredPos.position;
			} else {
				HOTween.To(button, animationTime, new TweenParms().Prop("position", desiredPos.position).Ease(EaseType.Linear));
			}
		}
	}

	private void ShowPaytable() {
		// The static expand origin is set before the paytable opens so the window grows from the
		// paytable button.
		FullScreenWindow._sExpandFromPosition = _paytableButton.transform;
		UiManager.instance.ShowPaytable();
	}
	
	private void ShowVIPMainWindow() {
		UiManager.instance.ShowVIPMainWindow();
	}

	public void BackButtonPressed() {
		UiManager.instance.BackButtonPressed();
	}
	
	public void AddCreditsButton() {
		UiManager.instance.AddCreditsButton(_addCreditsButton, false);
	}
	
	public void OptionsButtonPressed() {
		UiManager.instance.OptionsButtonPressed();
	}
	
	public void VipButtonPressed(UnityEngine.UI.Button button) {
		UiManager.instance.ShowVIPMainWindow(button.transform);
	}
	
	public void QuitButtonPressed() {
		UiManager.instance.QuitButtonPressed();
	}

	public void EnableDebugButtons(bool status) {
		// Non-admins always get false, whatever status is passed in.
		if (!DataPersister.IsAdmin) {
			status = false;
		}

		if (_debugPrizeWheelButton != null) {
			_debugPrizeWheelButton.SetActive(status);
		}
		if (_debugTournamentButton != null) {
			_debugTournamentButton.SetActive(status);
		}

		ToggleDevModeText(status);
	}

	public void ToggleDevModeText(bool status) {
	}

	public void DebugTournamentButtonPressed() {
		TournamentDataManager.instance.LoadTournaments(false);
	}

	//PRIZE WHEEL ANIMATIONS
	public void RunExpandAnimation(float duration = 0.5f) {
	}

	//PRIZE WHEEL ANIMATIONS
	public void RunCollapseAnimation(float duration = 0.5f) {
	}
}

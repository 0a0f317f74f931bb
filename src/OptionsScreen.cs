/*
 * Drives the options window. Once saved data loads, it wires the music, sound and notification
 * toggles to it, writes each change back and reports it as a tracking event. It also routes help,
 * review, invite, quit and purchase-restore buttons to other managers. For admin users Awake
 * builds a debug panel from a prefab and points the debug text fields at it. The many small debug
 * methods set forced outcomes on the slot machine model, switch the save server, or adjust keys,
 * levels, promos and bonuses, and each forcing helper closes the window. Start registers the
 * data-loaded callback and BeforeClose removes it, so the two must stay paired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Debug = ZENLANIX.Debug;

public class OptionsScreen : FullScreenWindow
{
	/// <summary>
	/// Only DisableAdmin writes this in the shown code; being static, the value outlives any one
	/// screen instance.
	/// </summary>
	public static bool _allowAdmin = true;
	
	public SlideToggleControl _musicToggle;
	public SlideToggleControl _soundEffectToggle;
	
	public ToggleButton _notificationsToggle;
	
	/// <summary>
	/// Counts presses of the hidden guid button; Start resets it to zero and SuperSecretGuidButton
	/// acts once it passes 30.
	/// </summary>
	int _superSecretGuidButtonCounter;
	
	public TextBoxProxy	_version;

	public Transform _feedbackButton;
	public GameObject _closeGameButton;
	public GameObject _restorePurchasesButton;
	public GameObject _reviewGameButton;
	public CCText _contactUsButtonText;
	
	/// <summary>
	/// For admins Awake repoints these to the instantiated debug panel; otherwise they keep
	/// whatever the inspector assigned, which may be null.
	/// </summary>
	public TextBoxProxy _cudlrIP;
	public TextBoxProxy _server;
	public TextBoxProxy _reelEditText;
	public GameObject _paytableButton;
	public TextBoxProxy _pdcvButtonText;

	public GameObject _debugButtons;
	public GameObject _debugButtonsPrefab;
	
	/// <summary>
	/// Set by each Awake to the newest screen; the new modifier hides the base class's static of
	/// the same name.
	/// </summary>
	new public static OptionsScreen instance;

	public static ForcedWinType _forceWinType;
    //flag for that special case, ignore autofreespin, stick on the current game
    public static bool _nonAutoFreeSpin;
	
	//Help Shift
	public NotificationBadge _supportBadge;
	
	//DEBUGGING FOR HUGE WINS
    public TextBoxProxy _latestBoard;
	
	public static bool _sendingFeedback;
	
	public override void Awake()
	{
		base.Awake();
		
		instance = this;

		// The window expands from the lobby top bar's options button, so LobbyTopBar.instance must
		// already exist when this Awake runs.
		_expandFromPosition = LobbyTopBar.instance._optionsButton;
		
		if(_debugButtons != null)
		{
			// The debug container is visible only while the user is admin.
			_debugButtons.SetActive(DataPersister.IsAdmin);
		}
		
		if(DataPersister.IsAdmin == true)
		{
			// The prefab's OptionsScreenDebugButtons component supplies the debug labels;
			// SetParent with false keeps the prefab's local layout under the container.
			OptionsScreenDebugButtons debugButtons = (Instantiate(_debugButtonsPrefab) as GameObject).GetComponent<OptionsScreenDebugButtons>();
			debugButtons.transform.SetParent(_debugButtons.transform, false);
			
			// Repointing these fields makes later updates to server, CUDLR, reel edit, PDCV and
			// board text land on the visible debug labels.
			_cudlrIP = debugButtons._cudlr;
			_reelEditText = debugButtons._reelEdit;
			_server = debugButtons._server;
			_pdcvButtonText = debugButtons._pdcv;
			_latestBoard = debugButtons._latestBoard;

			if( _server != null)
			{
				_server.text = RemoteSaves.SAVE_HOST;
			}
		}
		
		// The paytable shortcut is shown only when the window opens over a slot machine.
		if(UiManager.instance._parentState == UiState.SlotMachine)
		{
			if(_paytableButton != null)
			{
				_paytableButton.gameObject.SetActive(true);
			}
		}
		else if(_paytableButton != null)
		{
			_paytableButton.gameObject.SetActive(false);
		}
	}
	
	public override void Start()
	{
		base.Start();
		
		// LoadFromSavedData fills the toggles once persisted data is available; BeforeClose
		// unregisters it.
		DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);
		
		_superSecretGuidButtonCounter = 0;
		
		if(_version != null)
		{
			_version.text = string.Format("v{0}", AppVersion.fullVersion);
		}
		
		if(_contactUsButtonText != null)
		{
			// The label depends on Brain.IsPayer.
			_contactUsButtonText.Text = Brain.instance.IsPayer() ? "Get Help" : "F A Q";
		}
		
		// update badge count
		LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();

		if(_pdcvButtonText != null)
		{
			_pdcvButtonText.text = "PDCV OFF";
		}
		
		DoneLoading();
	}
	
	protected override void AfterShow ()
	{
		base.AfterShow ();
		
		// The CUDLR address is refreshed on every show, but only while the CUDLR server runs and
		// the user is admin.
		if(CUDLR.Server.Enabled && DataPersister.IsAdmin)
		{
			SetCUDLRText();
		}
	}
	
	protected override void BeforeShow ()
	{
		if(_supportBadge != null)
		{
			_supportBadge.gameObject.SetActive(true);
			// The badge shows the count Helpshift returns for getNotificationCount(false).
			_supportBadge.SetBadgeNumber(FCHelpshift.instance._support.getNotificationCount(false));
		}
	}
	
	protected override void BeforeClose ()
	{
		base.BeforeClose();
		
		// Pairs with the registration in Start so a closed window stops receiving data-loaded
		// callbacks.
		DataPersister.instance.RemoveOnDataLoadedCallback(LoadFromSavedData);

		// update badge count
		LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();
	}
	
	void LoadFromSavedData(PersistedData d)
	{
		if(_notificationsToggle != null)
		{
			_notificationsToggle._onPressEvent += NotificationsTogglePressed;
		}
		// The toggles take the saved music and sound flags before the handlers below are attached,
		// so those handlers do not see this initial assignment.
		_musicToggle.SetState(d.music, true, true);
		_soundEffectToggle.SetState(d.sounds, true, true);
		
		_musicToggle._onToggle += MusicTogglePressed;
		_soundEffectToggle._onToggle += SoundTogglePressed;
		
		PersistedDataLog persistedDataLog = PersistedDataLog.GetLog();
		// Notifications default to on when no persisted log exists yet.
		bool notificationsState = true;
		if(persistedDataLog != null)
		{
			notificationsState = persistedDataLog.notifications;
		}
		if(_notificationsToggle != null)
		{
			// UpdateState only animates the button and raises no press event, so loading neither
			// rewrites nor tracks the setting.
			_notificationsToggle.UpdateState(notificationsState);
		}
	}
	
	public void DisableAdmin()
	{
		// Turns admin off for the session and hides the debug container; Awake reads
		// DataPersister.IsAdmin, so a window built later gets no debug panel.
		_allowAdmin = false;
		DataPersister.IsAdmin = false;
		
		_debugButtons.SetActive(DataPersister.IsAdmin);
	}
	
	/// <summary>
	/// Each of the four SetServer methods picks a server type and stores it as an int override in
	/// the persisted log. It then shows the resulting SAVE_HOST and resets the promo check time, so
	/// the next CheckForPromos fetches at once instead of after up to 15 minutes, and requests a
	/// fresh tuning download. Only the local switch bumps the counter.
	/// </summary>
	public void SetServerLocal()
	{
		RemoteSaves._localServerCounter++;
		RemoteSaves._server = RemoteSaves.ServerType.Local;
		DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;
		_server.text = RemoteSaves.SAVE_HOST;
		PromoManager.ResetCheckTime();
		TuningDataManager.instance.DownloadTuningData(true);
	}
	
	public void SetServerProd()
	{
		RemoteSaves._server = RemoteSaves.ServerType.Prod;
		DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;
		_server.text = RemoteSaves.SAVE_HOST;
		PromoManager.ResetCheckTime();
		TuningDataManager.instance.DownloadTuningData(true);
	}
	
	public void SetServerDev()
	{
		RemoteSaves._server = RemoteSaves.ServerType.Dev;
		DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;
		_server.text = RemoteSaves.SAVE_HOST;
		PromoManager.ResetCheckTime();
		TuningDataManager.instance.DownloadTuningData(true);
	}
	
	public void SetServerStage()
	{
		RemoteSaves._server = RemoteSaves.ServerType.Stage;
		DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;
		_server.text = RemoteSaves.SAVE_HOST;
		PromoManager.ResetCheckTime();
		TuningDataManager.instance.DownloadTuningData(true);
	}
	
	public void ForceUpdate()
	{
		RemoteSaves._forceUpdate = true;
	}
	
	public void SetupCUDLR()
	{
		// The CUDLR setup coroutine runs on Brain with zero delay; the label is written right
		// away, whether or not that coroutine has finished.
		Brain.instance.StartCoroutine(Brain.instance.SetupCudlr(0.0f));
		SetCUDLRText();
	}
	
	void SetCUDLRText()
	{
		if(_cudlrIP != null)
		{
			// Shows the device IP address and the CUDLR port on the line after the heading.
			_cudlrIP.text = string.Format("CUDLR:\n{0}:{1}", Network.player.ipAddress, CUDLR.Server.Port);
		}
	}
	
	public void ShowPaytable()
	{
		// The tournament layout is requested only when a tournament can be played and no
		// progressive tournament is active; the window closes afterwards.
		UiManager.instance.ShowPaytable((TournamentDataManager.instance.CanPlayInTournament() && !TournamentDataManager.instance.ProgressiveTournamentActive()) ? PaytablePage.Layout.Tournament : PaytablePage.Layout.None, 0, false);
		CloseButtonOnClick();
	}
	
	public void ForceCrash()
	{
		GameObject dummy = null;
		// Reading transform through a null reference throws NullReferenceException, producing a
		// crash on demand.
		dummy.transform.localPosition = transform.localPosition;
	}

	/// <summary>
	/// Allocates without bound: each pass appends a line to one StringBuilder and stores a full
	/// copy of it, so memory grows with the square of the count. It yields a frame whenever i is a
	/// multiple of 10, starting at 0, and logs any exception instead of stopping.
	/// </summary>
	IEnumerator ForceCrashOOM()
	{
		Debug.Log("ForceCrashOOM");
		
		var sb = new StringBuilder();
		var ls = new List<string>();
		for(int i = 0; i < int.MaxValue; ++i)
		{
			Debug.Log(i);
			if(i % 10 == 0)
			{
				yield return 1;
			}

			try
			{
				sb.AppendFormat("!! {0},{1},{2},{3} !!\n", i, i*2, Mathf.Pow(i, 2), int.MaxValue-i);
				ls.Add(sb.ToString());
			}
			catch
			{
				Debug.Log("ForceCrashOOM .... BOOOM!!");
			}
		}
	}
	
	public void ForceCrashWorker(int i)
	{
		// Calls itself with no exit condition, so the stack grows until it overflows.
		ForceCrashWorker(i++);
	}

	public void OnPDCVButtonPressed()
	{
		Debug.LogWarning("OptionsScreen.OnPDCVButtonPressed: PDCV flow is disabled, so nothing to do.");
	}

	void IncreaseLevel()
	{
		// Adds, as raw experience, the amount the XP view shows for the next level, then closes.
		Brain.instance._xp.AddExperienceRaw(ExpManager.instance._nextExpAmountView);
		Hide();
	}

	public void IncreaseVipLevel()
	{
		// Without VipManagerView the method returns before touching the VIP model.
		if (VipManagerView.instance == null) {
			Debug.LogWarning("VipManagerView is null. Most probably that user is on no-vip experiment. So nothing will happen.");
			return;
		}
		
		VipManagerModel model = Brain.instance._vipManagerModel;

		int currentPoints     = model.GetCurrentPointsForLevel();
		int pointsForNextLvl  = model.GetPointsForNextLevel();
		// Example: 40 points into the level with 100 needed for the next gives 60 points, added
		// without multiplier and stamped with the model's _now.
		int pointsNeededToUp  = (pointsForNextLvl - currentPoints); 

		DateTime time = model._now;
		model.AddPointsNoMult(pointsNeededToUp, TrackingEventSub2.options, time);
	}
	
	public void BuyCoinPack()
	{
        // Uses the last entry of the package data, so the array must not be empty, and buys it
        // without consuming.
        IAPManager.Package pkg = IAPManager.instance._packageData[IAPManager.instance._packageData.Length - 1];
        IAPManager.instance.PurchaseWithoutConsume(pkg.sku);
	}

	public void ForceCloudSync()
	{
		StartCoroutine(ForceCloudSyncCor());
	}

	IEnumerator ForceCloudSyncCor()
	{
		// Asks the admin service to force a cloud sync for this user's guid; the save below runs
		// after the request ends, whatever its result.
		string url = string.Format("http://admin.server.example/admin/forceCloudSync?guid={0}", DataPersister.instance._data.guid);
		WWW req = new WWW(url);
		
		yield return req;
		
		Debug.Log("ForceCloudSync: " + url + ", " + req.text + ", " + req.error);

		DataPersister.instance.SaveData(true);
	}

	void BuyPromoSku()
	{
		IAPManager.instance.PurchaseWithoutConsume("promo_34");
	}
	
	public void RestorePurchasesButtonPressed()
	{
		IAPManager.instance.RestorePurchases();
	}
	
	public void QuitButtonPressed()
	{
		TrackingEngine.UploadEvent(
			new TrackingEvent (TrackingEventCategory.dialog)
			{
				sub2 = TrackingEventSub2.options,
				sub5 = TrackingEventSub5.close.ToString(),
				cnt = 1,
			},
			true);
		UiManager.instance.QuitButtonPressed();
	}
	
	public void FeedbackButtonPressed()
	{
		// Passes no first context and the screen name as the second; the static overload only
		// forwards to ShowFaq, so feedback opens the FAQ, not a conversation.
		FeedbackButtonPressed(null, "Options Screen");
	}
	
	public static void FeedbackButtonPressed(string context1, string context2)
	{	
		ShowFaq(context1, context2);
	}

	public void FaqButtonPressed()
	{
		ShowFaq("OptionsScreen", "Button");
	}	
	
	public static void ShowFaq(string context1, string context2)
	{
		Debug.Log("OptionsScreen.ShowFaq");
		FCHelpshift.instance.onShowFAQsClick(context1, context2);
	}	
	
	public void ReviewButtonPressed()
	{
		TrackingEngine.UploadEvent(
			new TrackingEvent (TrackingEventCategory.dialog)
			{
				sub2 = TrackingEventSub2.options,
				sub5 = TrackingEventSub5.rate.ToString(),
				cnt = 1,
			},
			true);
		
		// The window hides without animation before the review screen is requested.
		HideImmediately();
		UiManager.instance.ShowReviewScreen(false);
	}
	
	void ResetReview()
	{
		// Clears the last review time, review interval and already-seen flag kept in the persisted
		// log.
		PersistedDataLog log = DataPersister.instance._log;
		log.lastReviewAppTime = DateTime.MinValue;
		log.currentReviewAppInterval = 0;
		log.alreadySeenThisVersionReviewScreen = false;
	}
	
	static void ShowAlert(string title, string message)
	{
		// Android alert with a single OK button.
		EtceteraAndroid.showAlert(title, message, "OK");
	}

	/// <summary>
	/// Unlike FeedbackButtonPressed, this opens a Helpshift conversation, passing both texts
	/// through.
	/// </summary>
	public static void SendFeedback(string errorText = null, string extraText = null)
	{
		Debug.Log("OptionsScreen.SendFeedback (ask for help)");
		
		//Do HelpShift
		FCHelpshift.instance.ShowConversation(errorText, extraText);
	}
	
	void ResetData()
	{
		// Hides first, resets data through UiManager, then runs ResetKeys, which calls Hide a
		// second time.
		HideOrHideImmediately();
		
		UiManager.instance.ResetData();
		
		ResetKeys();
	}
	
	void FrenzyDev()
	{
	}
	
	void UpdateReelEditText()
	{
		// The label reads on only when a slot machine exists and its _editReelMode is set; with no
		// machine it reads off.
		if((SlotMachine.instance != null) && (SlotMachine.instance._editReelMode))
		{
			_reelEditText.text = "Reel Edit: ON!";
		}
		else
		{
			_reelEditText.text = "Reel Edit: Off";
		}
	}
	
	void ReelEditDev()
	{
		if(SlotMachine.instance != null)
		{
			// The mode change is left to the slot machine; the label is then refreshed from its
			// resulting flag.
			SlotMachine.instance.SetReelEditMode();
			UpdateReelEditText();
		}
	}
	
	void RunSimulator()
	{
	}
	
	void ForceBonusGame()
	{
		if((SlotMachine.instance != null) && (SlotMachine.instance._model != null))
		{
			// Sets the slot model's next-spin override; with no slot machine or model, only Hide
			// runs.
			SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride{_toWin = ForcedWinType.Bonus};
		}
		//quit options screen
		Hide();
	}
    void ForceBonusGameFullPath()
    {
        if((SlotMachine.instance != null) && (SlotMachine.instance._model != null))
        {
            // Same as ForceBonusGame except that _argInt is set to 1.
            SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride{_toWin = ForcedWinType.Bonus
                                                                                            ,_argInt=1};
        }
        //quit options screen
        Hide();
    }
	void ForceScatters()
	{
		if((SlotMachine.instance != null) && (SlotMachine.instance._model != null))
		{
			SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride{_toWin = ForcedWinType.Scatter};
		}
		//quit options screen
		Hide();
	}

	void ResetPromoViewTimes()
	{
		PersistedDataLog cdl = PersistedDataLog.GetLog();
		// Replacing the seen-promo log makes every promo count as never seen in PromoManager's
		// display checks.
		cdl.seenPromoLog = new Dictionary<string, DateTime>();
	}
	
	void AllowDailyBonus()
	{
		// Sets the next collection time to the current local server time and moves lastDayPlayed
		// back one day.
		DailyGiftController.instance._nextCollectionTime = ServerTimeManager.instance.GetServerTimeLocal(false);
		DataPersister.instance._data.lastDayPlayed = DataPersister.instance._data.lastDayPlayed.AddDays(-1);
	}

	void StickFreeSpins()
	{
		_nonAutoFreeSpin = true;
	}

	void SuperSecretGuidButton()
	{
		_superSecretGuidButtonCounter++;
		
		// Acts on the 31st press and on every later one, as nothing here resets the counter.
		if (_superSecretGuidButtonCounter > 30)
		{
			string to = "player.support@mail.example";
			string subject = "guid: " + DataPersister.instance._data.guid;
			string message = "9876554321.  ALL HAIL MAGIC BONUS CASINO!  EVEN MORE SLOTTIER THAN SLOTS VACATION!";
			
			// hack to orient email composer window to portrait (so that guid is more visibly displayed)
			SocialNetworkFacebook.SetPortraitEnabled();
			EtceteraAndroid.showEmailComposer(to, subject, message, false);
		}
	}
	
	void ReplayLatestBoard()
	{
		// Requires SlotMachine.instance, its symbol collection manager and that manager's model to
		// exist.
		SlotMachine.instance._symbolCollectionManager._model._replayTrigger = true;
		Hide();
	}
	
	void ForceBonusSymbolOn3rdReel()
	{
		if((SlotMachine.instance != null) && (SlotMachine.instance._symbolCollectionManager != null))
		{
			SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride{_toWin = ForcedWinType.BonusSymbolOnMidReel};
		}
		Hide();
	}
	
	void PeterPanChests()
	{
		if(PeterPanMiniGame.instance != null)
		{
			// Each Peter Pan helper sets the minigame's debug option when the minigame exists,
			// then forces a bonus game, which also closes the window.
			PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.TREASURE_BONUS;
		}
		ForceBonusGame();
	}
	
	void PeterPanExtraMove()
	{
		if(PeterPanMiniGame.instance != null)
		{
			PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.EXTRA_MOVE;
		}
		ForceBonusGame();
	}
	
	void PeterPanWheel()
	{
		if(PeterPanMiniGame.instance != null)
		{
			PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.COLLECT_CANNON_BALLS;
		}
		ForceBonusGame();
	}
	
	void PeterPanPachinko()
	{
		if(PeterPanMiniGame.instance != null)
		{
			PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.FREE_SPINS;
		}
		ForceBonusGame();
	}
	
	void PeterPanPickX()
	{
		if(PeterPanMiniGame.instance != null)
		{
			PeterPanMiniGame.instance._testJackpotGame = true;
		}
		ForceBonusGame();
	}

	void ZeusMidWin()
	{
		// The three Zeus helpers differ only in the tier: BigWinOver10, BigWinOver25 or
		// BigWinOver50.
		ForceWin(new ForcedWinOverride { _toWin = ForcedWinType.BigWinOver10 });
	}
	
	void ZeusBigWin()
	{
		ForceWin(new ForcedWinOverride { _toWin = ForcedWinType.BigWinOver25 });
	}

	void ZeusHugeWin()
	{
		ForceWin(new ForcedWinOverride { _toWin = ForcedWinType.BigWinOver50 });
	}
	
	void AllMidReelWild()
	{
		// Passes reel argument 2 with Hi_Wild; AllReelWithMid7 passes -1 with Mid7.
		AllReelIs(2, SymbolValue.Hi_Wild);
	}

	void AllReelWithMid7()
	{
		AllReelIs(-1, SymbolValue.Mid7);
	}

	void AllReelIs(int reelId, SymbolValue symbol)
	{
		// The reel argument travels in _argInt and the symbol in _argSymbolValue of a single
		// override.
		ForceWin(
			new ForcedWinOverride {
				_toWin = ForcedWinType.AllSymbolsOnReelAre,
				_argSymbolValue = symbol,
				_argInt = reelId
			});
	}
	
	/// <summary>
	/// The Arthur helpers reuse the Mid3 and Mid2 symbols through WinWithSymbol.
	/// </summary>
	void ArthurWinWithArthur() {
		WinWithSymbol(SymbolValue.Mid3);
	}

	void ArthurWinWithLady() {
		WinWithSymbol(SymbolValue.Mid2);
	}
	
	void WinWithMid7()
	{
		WinWithSymbol(SymbolValue.Mid7);
	}

	void WinWithMid6()
	{
		WinWithSymbol(SymbolValue.Mid6);
	}
	
	void WinWithMid5()
	{
		WinWithSymbol(SymbolValue.Mid5);
	}
	
	void WinWithMid4()
	{
		WinWithSymbol(SymbolValue.Mid4);
	}
	
	void WinWithMid3()
	{
		WinWithSymbol(SymbolValue.Mid3);
	}
	
	void WinWithMid2()
	{
		WinWithSymbol(SymbolValue.Mid2);
	}
	
	void WinWithMid1()
	{
		WinWithSymbol(SymbolValue.Mid1);
	}
	
	void WinWithLow7()
	{
		WinWithSymbol(SymbolValue.Low7);
	}

	void WinWithLow6()
	{
		WinWithSymbol(SymbolValue.Low6);
	}
	
	void WinWithLow5()
	{
		WinWithSymbol(SymbolValue.Low5);
	}
	
	void WinWithLow4()
	{
		WinWithSymbol(SymbolValue.Low4);
	}
	
	void WinWithLow3()
	{
		WinWithSymbol(SymbolValue.Low3);
	}
	
	void WinWithLow2()
	{
		WinWithSymbol(SymbolValue.Low2);
	}
	
	void WinWithLow1()
	{
		WinWithSymbol(SymbolValue.Low1);
	}

	/// <summary>
	/// Every WinWith helper above funnels into this one override type, differing only in the
	/// symbol.
	/// </summary>
	void WinWithSymbol(SymbolValue sym)
	{
		ForceWin(
			new ForcedWinOverride {
				_toWin = ForcedWinType.WinWithSymbol,
				_argSymbolValue = sym
			});
	}
	
	void ScatterWinWithMid7()
	{
		ScatterWinWithSymbol(SymbolValue.Mid7);
	}

	void ScatterWinWithMid6()
	{
		ScatterWinWithSymbol(SymbolValue.Mid6);
	}

	void ScatterWinWithMid5()
	{
		ScatterWinWithSymbol(SymbolValue.Mid5);
	}
	
	void ScatterWinWithMid4()
	{
		ScatterWinWithSymbol(SymbolValue.Mid4);
	}
	
	void ScatterWinWithMid3()
	{
		ScatterWinWithSymbol(SymbolValue.Mid3);
	}
	
	void ScatterWinWithMid2()
	{
		ScatterWinWithSymbol(SymbolValue.Mid2);
	}
	
	void ScatterWinWithMid1()
	{
		ScatterWinWithSymbol(SymbolValue.Mid1);
	}	
	
	void ScatterWinWithLow7()
	{
		ScatterWinWithSymbol(SymbolValue.Low7);
	}

	void ScatterWinWithLow6()
	{
		ScatterWinWithSymbol(SymbolValue.Low6);
	}
	
	void ScatterWinWithLow5()
	{
		ScatterWinWithSymbol(SymbolValue.Low5);
	}
	
	void ScatterWinWithLow4()
	{
		ScatterWinWithSymbol(SymbolValue.Low4);
	}
	
	void ScatterWinWithLow3()
	{
		ScatterWinWithSymbol(SymbolValue.Low3);
	}
	
	void ScatterWinWithLow2()
	{
		ScatterWinWithSymbol(SymbolValue.Low2);
	}
	
	void ScatterWinWithLow1()
	{
		ScatterWinWithSymbol(SymbolValue.Low1);
	}
	
	/// <summary>
	/// Same as WinWithSymbol but with the ScatterWinWithSymbol type.
	/// </summary>
	void ScatterWinWithSymbol(SymbolValue sym)
	{
		ForceWin(
			new ForcedWinOverride {
				_toWin = ForcedWinType.ScatterWinWithSymbol,
				_argSymbolValue = sym
			});
	}

	void WinWithScatter2X()
	{
		// _argInt carries the scatter count, here 2.
		ForceWin(new ForcedWinOverride { _toWin = ForcedWinType.ScattersCount, _argInt = 2 });
	}
	
	void WinOver2()
	{
		WinOverX(2);
	}

	void WinOverX(int winWager)
	{
		// The winWager value goes straight into _argInt; WinOver2 passes 2.
		ForceWin(new ForcedWinOverride { _toWin = ForcedWinType.WinOverX, _argInt = winWager });
	}	
	
	void WinWithWildsCount1()
	{
		WinWithWildsCount(1);
	}
	
	void WinWithWildsCount2()
	{
		WinWithWildsCount(2);
	}
	
	void WinWithWildsCount3()
	{
		WinWithWildsCount(3);
	}
	
	void WinWithWildsCount(int count)
	{
		// _argInt carries the wild count, 1 to 3 from the helpers above.
		ForceWin(new ForcedWinOverride { _toWin = ForcedWinType.WinWithWildsCount, _argInt = count });
	}

	/// <summary>
	/// Shared setter for the forcing helpers. A new call replaces any override still pending on the
	/// model, so only the last choice before a spin applies, and the window closes in every case.
	/// </summary>
	void ForceWin(ForcedWinOverride win)
	{
		if((SlotMachine.instance != null) && (SlotMachine.instance._model != null))
		{
			SlotMachine.instance._model._nextSpinForcedWinOverride = win;
		}

		//quit options screen
		Hide();
	}
	
	void AddKeys()
	{
		if(Brain.instance._keyManager != null)
		{
			// Adds five keys, passing true as the second argument, then closes.
			int numOfKeys = 5;
			Brain.instance._keyManager.AddKeys(numOfKeys, true);
		}
		Hide();
	}

	void ResetKeys()
	{
		if(Brain.instance._keyManager != null)
		{
			Brain.instance._keyManager.ResetKeys();
		}
		Hide();
	}

	public void FacebookButtonPressed()
	{
		// Does nothing when already logged in; otherwise it tracks the click, starts the connect
		// flow tagged with options, then hides.
		if (!SocialNetworkFacebook._loggedIn)
		{
			TrackingEngine.UploadEvent(
			new TrackingEvent (TrackingEventCategory.dialog)
			{
				sub2 = TrackingEventSub2.options,
				sub5 = TrackingEventSub5.facebook.ToString(),
				sub6 = TrackingEventSub6.click.ToString(),
				cnt = 1,
			},
			true);
			
			LobbyBottomBar.instance.ConnectToFB("options");
			HideOrHideImmediately();
		}
	}
	
	public void EmailFriendButtonPressed()
	{
		// Both invite buttons hide the window, upload their tracking event, then start the invite.
		HideOrHideImmediately();
		
		TrackingEngine.UploadEvent(
			new TrackingEvent (TrackingEventCategory.dialog)
			{
				sub2 = TrackingEventSub2.options,
				sub5 = TrackingEventSub5.email.ToString(),
				cnt = 1,
			},
			true);
		
		InviteFriends.EmailFriendButtonPressed();
	}
	
	public void TextFriendButtonPressed()
	{
		HideOrHideImmediately();

		TrackingEngine.UploadEvent(
			new TrackingEvent (TrackingEventCategory.dialog)
			{
				sub2 = TrackingEventSub2.options,
				sub5 = TrackingEventSub5.sms.ToString(),
				cnt = 1,
			},
			true);

		InviteFriends.TextFriendButtonPressed();
	}
	
	void MusicTogglePressed(bool status)
	{
		// The saved flag is written first; the music then fades down to 0 before its group is
		// switched.
		DataPersister.instance._data.music = status;
		
		//special case, fade down the music, switch the levels, fade it up again.  It just sounds better.
		MusicController.instance.FadeMusic(0, false);
		AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, status);
		
		// On enable with a slot machine present, the theme's music plays only if the theme config
		// has music and the machine object is active; otherwise the first UI music plays. With no
		// slot machine nothing starts here.
		if(status && (SlotMachine.instance != null)) 
		{
			if(SlotMachine.instance._themeConfig != null && SlotMachine.instance.gameObject.activeSelf &&
			    SlotMachine.instance._themeConfig._music != null) {
				MusicController.instance.PlayMusic(0);
			}
			else {
				UiManager.instance.PlayFirstMusic();
			}
		}
		
		// The fade back up runs in every case, matching the fade down above.
		MusicController.instance.FadeMusic(0, true);
		
		TrackingEngine.UploadEvent(
			new TrackingEvent (TrackingEventCategory.settings)
			{
		    sub2 = TrackingEventSub2.music,
			sub6 = status ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString(),
			cnt = 1,
			},
			true);
	}
	
	void SoundTogglePressed(bool status)
	{
		DataPersister.instance._data.sounds = status;
		// Enabling the Important group plays a button click as feedback and, on the splash screen,
		// also starts the first music.
		AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Important, status);
		
		if(status)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick, 0, 1, null, null, 0, 1, 0, null, AudioPlayer.SoundGroup.Important);
			
			if(UiManager.instance._state == UiState.Splash)
			{
				UiManager.instance.PlayFirstMusic();
			}
		}
		
		TrackingEngine.UploadEvent(
		    new TrackingEvent (TrackingEventCategory.settings)
			{
                sub2 = TrackingEventSub2.sound,
			    sub6 = status ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString(),
			    cnt = 1,
			},
			true);
	}
	
	void NotificationsTogglePressed(bool status)
	{
		// With no log the choice is not stored, but the tracking event is still sent.
		PersistedDataLog persistsedDataLog = PersistedDataLog.GetLog();
		if(persistsedDataLog != null)
		{
			persistsedDataLog.notifications = status;
		}
		
		TrackingEngine.UploadEvent(
			new TrackingEvent (TrackingEventCategory.settings)
			{
				sub2 = TrackingEventSub2.notification,
				sub6 = status ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString(),
				cnt = 1,
			},
			true);
	}
}

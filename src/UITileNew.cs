/*
 * Drives one slot-machine theme tile in the lobby, from loading its card art to starting the game.
 * SetTileInitial marks the tile empty so SetThemeTileArt will load "lobbycard-<id>"
 * asynchronously; SetTileArt then builds the border, card, rotator and tags under _animationRoot,
 * and ClearTile tears them down again. Lock state from ResetLockedStatus feeds ResetTag and the
 * click path. A click either opens the key-purchase window, hands off to promo handling, or starts
 * a download whose callbacks lead to PlayButtonClickedDownloadCor and the machine load. SetTileArt
 * and ClearTile adjust the lobby's _tilesLoaded counter, and the tile also reads and writes its
 * _locked and _themeIsDownloading flags.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// OnDrop is implemented so that a short press the scroll rect reports as a drag can still count as
/// a click.
/// </summary>
public class UITileNew : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerDownHandler, IDropHandler
{
	public Button _button;
	public TextBoxProxy _placeholderText;
	public Image _placeholderCard;
	public Transform _animationRoot;

	private GameObject _themeTagGO;
	private GameObject _secondaryTagGO;

	public SlotMachineLobbyConfig _theme;
	private Transform _cardTransform;
	private ThemeSelectorCard _lobbyCard;
	private Transform _border;
	private ThemeSelectorCardRotator _rotator;

	/// <summary>
	/// Set to true in Awake and kept locked until ResetLockedStatus decides otherwise.
	/// </summary>
	public virtual bool _isLocked
	{
		get
		{
			return _locked;
		}
		set
		{
			_locked = value;
		}
	}

	/// <summary>
	/// Non-null while a card load is in flight; SetThemeTileArt refuses to start a second one and
	/// ClearTile takes its abort path while it is set.
	/// </summary>
	private ResourceRequest _goRequest;
	[HideInInspector]
	public bool _isPromo;
	/// <summary>
	/// ClearTile stops this coroutine when the lobby is hidden, and SetThemeTileArt nulls it when
	/// it finishes.
	/// </summary>
	public Coroutine _loadingCor;
	public int _siblingIndex;
	public bool _addToQueue = false;

	private bool _locked;
	/// <summary>
	/// Records that this tile raised UiManager's state-transition flag, so DownloadStatus or
	/// DownloadError lower it only once.
	/// </summary>
	private bool _inStateTransition;
	/// <summary>
	/// Set by OnPointerDown when the lobby was scrolling fast, making the following OnPointerClick
	/// do nothing.
	/// </summary>
	private bool _speedLocked = false;

	[HideInInspector]
	public DownloadAnimationControllerBase _downloadAnimation;

	/// <summary>
	/// True from the start of a download until success or error; it blocks the play path, and a
	/// click during it shows the status animation.
	/// </summary>
	private bool _waitingForDownload = false;

	/// <summary>
	/// Created once and reused; the three handlers are reassigned on every download start.
	/// </summary>
	private DownloadRequestCallbackGroup _callbacks;

	/// <summary>
	/// True when no card art is instantiated; SetThemeTileArt only loads in this state and
	/// ClearTile returns early in it.
	/// </summary>
	private bool _cleared;
	/// <summary>
	/// Set by ClearTile during an in-flight load so the coroutine throws away the loaded asset
	/// instead of building art.
	/// </summary>
	private bool _loadingAborted = false;
	private float _lastClickTime; 
	/// <summary>
	/// Only its value modulo 4 is used, as the rotator index.
	/// </summary>
	private int _order = 0;
	//used to make sure special tile names aren't overtaken by another tile when releasing scroll
	private List<ThemeSelectorTags.TagType> _nonClickableTags = new List<ThemeSelectorTags.TagType>{ThemeSelectorTags.TagType.ComingSoon, ThemeSelectorTags.TagType.UnlockLevel};

	private UILobby _lobby;

	/// <summary>
	/// The tile starts locked. The scale depends on aspect ratio: 1.6 or wider (e.g. 16:9 ≈ 1.78)
	/// takes the wide custom scale, narrower (e.g. 4:3 ≈ 1.33) the tablet scale, each only if its
	/// flag is on.
	/// </summary>
	void Awake()
	{
		_locked = true;

		_lobby = UILobby.instance;

		_lobby.OnPromoTileAdded += OnPromoTileAdded;

		if (Brain._aspectRatio >= 1.6f)
		{
			if (GameSettings.instance._useTiledLobbyCustomScale)
			{
				this.transform.localScale = GameSettings.instance._tiledLobbyCustomScale;
			}
		}
		else
		{
			if(GameSettings.instance._useTiledLobbyCustomScaleTablet)
			{
				this.transform.localScale = GameSettings.instance._tiledLobbyCustomScaleTablet;
			}
		}
	}

    void Start()
    {
        TournamentDataManager.instance.TournamentsUpdated += TournamentsUpdated;
    }

	/// <summary>
	/// Only refreshes the progressive display once card art exists, since _lobbyCard is null before
	/// SetTileArt.
	/// </summary>
	void TournamentsUpdated(Tournament[] tournaments)
	{
		if (_theme != null && _lobbyCard != null)
		{
			_lobbyCard.SetProgressive(TournamentDataManager.instance.TryGetProgressiveTournament(_theme._id));
		}
		// The handler stays subscribed so later tournament changes reach this tile; OnDestroy
		// removes it.
	}

	/// <summary>
	/// Setting _cleared here is what lets the first SetThemeTileArt run; the GameObject is named
	/// after the theme id.
	/// </summary>
	public void SetTileInitial(SlotMachineLobbyConfig theme, int order)
	{
		_theme = theme;
		_cleared = true;
		_order = order;

		gameObject.name = _theme._id;
	}

	/// <summary>
	/// Polls the Resources.LoadAsync request once per frame. It exits early if art is already built
	/// or a request is pending, so repeated starts don't double-load. A theme id "Reels" would
	/// request "lobbycard-reels".
	/// </summary>
	public IEnumerator SetThemeTileArt()
	{
		_addToQueue = false;

		if (!_cleared)
		{
			yield break;
		}

		_loadingAborted = false;
		string requestFile = string.Format("lobbycard-{0}", _theme._id.ToLower());

		if (_goRequest == null)
		{
			_goRequest = Resources.LoadAsync(requestFile);
		}
		else
		{
			yield break;
		}

		while (!_goRequest.isDone)
		{
			yield return 1;
		}

		// On abort the asset has loaded but no children are built; the flag is reset so the next
		// load proceeds normally.
		if (!_loadingAborted)
		{
			GameObject go = _goRequest.asset as GameObject;
			if (go != null)
			{
				ThemeSelectorCard prefab = go.GetComponent<ThemeSelectorCard>();
				SetTileArt(prefab);
				prefab = null;
			}
			else
			{
				FC.Debug.LogError("Bad Resources request: " + requestFile);
			}
		}
		else
		{
			_loadingAborted = false;
		}

		// Clearing both lets a later SetThemeTileArt start fresh and ClearTile see the tile as
		// idle.
		_goRequest = null;
		_loadingCor = null;
	}

	/// <summary>
	/// Unlike the theme path, the name is not lowercased. _isPromo makes SetTileArt skip the
	/// progressive setup and tile counting, and makes ResetLockedStatus unlock the tile.
	/// </summary>
	public IEnumerator SetPromoTileArt(string name, int order)
	{
		_isPromo = true;

		_goRequest = Resources.LoadAsync(string.Format("lobbycard-{0}",name));

		while (!_goRequest.isDone)
		{
			yield return 1;
		}

		GameObject go = _goRequest.asset as GameObject;

		ThemeSelectorCard prefab = go.GetComponent<ThemeSelectorCard>();

		SetTileArt(prefab);
		this.gameObject.name = "PromoTile";

		_goRequest = null;
	}

	/// <summary>
	/// The border, or the generic border when _isSlotsVacation is set, is instantiated before the
	/// card, both under _animationRoot. The rotator and mask setup is skipped when _isSlotsVacation
	/// is set.
	/// </summary>
	private void SetTileArt(ThemeSelectorCard prefab)
	{
		var borderTransform = prefab._border;

		//SV hack
		if (GameSettings.instance._isSlotsVacation)
		{
			borderTransform = Resources.Load("sv-generic-border", typeof(Transform)) as Transform;
		}

		if (borderTransform != null)
		{
			_border = Utils.InstantiateAsChild(borderTransform.transform, _animationRoot);
		}

		_lobbyCard = Utils.InstantiateAsChild(prefab.transform, _animationRoot).GetComponent<ThemeSelectorCard>();

		if (!_isPromo)
		{
			_lobbyCard.SetProgressive(TournamentDataManager.instance.TryGetProgressiveTournament(_theme._id));
		}

		_siblingIndex = transform.GetSiblingIndex();

		if (!GameSettings.instance._isSlotsVacation)
		{
			ThemeSelectorCard lobbyCard = _lobbyCard.GetComponent<ThemeSelectorCard>();
			if (lobbyCard != null)
			{
				if(lobbyCard._mask != null)
				{
					// Sibling index modulo 8, raised as a power of two, gives one of 1, 2, 4 …
					// 128; e.g. index 11 → 3 → 8. So any eight consecutive siblings get distinct
					// mask bits.
					int value = _siblingIndex % 8;
					value = (int)Mathf.Pow(2, value);

					lobbyCard._mask.SetUniqueId(value);
				}

				_rotator = lobbyCard._animationRoot.gameObject.AddComponent<ThemeSelectorCardRotator>();
				// The tile order picks one of four rotator slots; e.g. order 6 → index 2.
				_rotator._index = _order % 4;
				_rotator._total = 4;
				_rotator.FillArrays(lobbyCard.gameObject);
				_rotator.tile = this;
				_rotator.ResetState();
			}
		}

		// The art is now present. Only non-promo tiles add to the lobby's loaded count, which
		// ClearTile decrements.
		_cleared = false;
		_addToQueue = false;

		//this should really not be here, but this is the first place we know where a tile doesn't return after a long async operation (ie, ready for more doing), so this is probably ok
		if (!_isPromo)
		{
			_lobby._tilesLoaded++;
		}

		// The lock state must be computed first because ResetTag reads _locked.
		ResetLockedStatus();
		ResetTag();
	}

	/// <summary>
	/// Inserting a promo tile shifts sibling order, so the cached index is refreshed.
	/// </summary>
	void OnPromoTileAdded()
	{
		_siblingIndex = transform.GetSiblingIndex();
	}

	/// <summary>
	/// Only the prefab's Button onClick event is taken over; no art is instantiated.
	/// </summary>
	public void ReplacePromoTileArt(GameObject promoArtPrefab)
	{
		var newButton = promoArtPrefab.GetComponent<Button>();
		_button.onClick = newButton.onClick;
	}

	/// <summary>
	/// During an in-flight load it either stops the coroutine outright (hidingLobby) or flags an
	/// abort, and returns without teardown in both cases. Otherwise it destroys the card, tags and
	/// border once; later calls are no-ops while _cleared.
	/// </summary>
	public void ClearTile(bool hidingLobby = false)
	{
		if (_goRequest != null)
		{
			if (hidingLobby)
			{
				_goRequest = null;
				this.StopCoroutine(_loadingCor);
				_loadingCor = null;
			}
			else
			{
				_loadingAborted = true;
			}

			return;
		}

		if (_cleared == true)
		{
			return;
		}

		if (_lobbyCard != null)
		{
			Destroy(_lobbyCard.gameObject);
			_lobbyCard = null;
		}

		if (_themeTagGO != null)
		{
			Destroy(_themeTagGO);
			_themeTagGO = null;
		}

		if(_secondaryTagGO != null)
		{
			Destroy(_secondaryTagGO);
			_secondaryTagGO = null;
		}

		if (_border != null)
		{
			Destroy(_border.gameObject);
			_border = null;
		}

		HideStatus();

		_cleared = true;
		_rotator = null;
		_loadingAborted = false;
		_addToQueue = false;
		// For theme tiles this undoes the increment made in SetTileArt.
		_lobby._tilesLoaded--;
		UiManager.instance.UnloadAssets();
	}

	/// <summary>
	/// TournamentDataManager.instance is checked for null before unsubscribing; the lobby is not.
	/// </summary>
	void OnDestroy()
	{
		_lobby.OnPromoTileAdded -= OnPromoTileAdded;
		if (TournamentDataManager.instance != null)
		{
			TournamentDataManager.instance.TournamentsUpdated -= TournamentsUpdated;
		}
	}

	public void HidePlaceholder()
	{
		// A clear colour hides the placeholder image without deactivating it.
		_placeholderCard.color = Color.clear;
		_placeholderText.gameObject.SetActive(false);
	}

	public void ShowPlaceholder()
	{
		_placeholderCard.color = Color.white;
		_placeholderText.gameObject.SetActive(true);
	}

	/// <summary>
	/// Promo tiles are always unlocked and ComingSoon themes always locked. Any other theme unlocks
	/// when the persisted unlocked list holds its id, PromoManager reports it unlocked, or the VIP
	/// model has all themes unlocked.
	/// </summary>
	public void ResetLockedStatus()
	{
		 if (_isPromo)
        {
            _locked = false;
            return;
        }

		if(_theme._TagType == ThemeSelectorTags.TagType.ComingSoon)
		{
			_locked = true;
			return;
		}
		if (
            ((DataPersister.instance._data.unlockedMachines != null && DataPersister.instance._data.unlockedMachines.Contains(_theme._id)) ||
			PromoManager.instance.IsThemeUnlocked(_theme._id) ||
			Brain.instance._vipManagerModel._allThemesUnlocked ))
		{
			_locked = false;
		}
        else
        {	
			_locked = true;
		}
    }

	/// <summary>
	/// Resets the tag per locked/unlocked for key/vip purchase
	/// </summary>
	public void ResetTag()
	{
		// Secondary tag first. An unlocked tile gets no primary tag and a clickable button; a
		// locked ComingSoon tile is disabled. Otherwise the level check runs before the key check,
		// so a key shortfall overwrites an UnlockLevel tag type. The "Unlock at Level N" text is
		// still passed in that case.
		if (_isPromo || _cleared)
		{
			return;
		}

		//set the secondary tag before returning early for ComingSoon
		SetSecondaryTag(_theme._SecondaryTagType);

		//theme is unlocked
		if (!_locked)
		{
			_button.interactable = true;
            SetTag(ThemeSelectorTags.TagType.None);
            return;
        }
        else
        {
            if (_theme._TagType == ThemeSelectorTags.TagType.ComingSoon)
            {
                _button.interactable = false;
                SetTag(ThemeSelectorTags.TagType.ComingSoon);
                return;
            }
        }

		GameSettings.ThemeSpecificSettings themeSettings = GameSettings.instance.GetThemeSettings(_theme._id);

		if(themeSettings != null)
		{
            ThemeSelectorTags.TagType tagType = ThemeSelectorTags.TagType.None;
            string tagText = string.Empty;

			var nextMachineUnlockKeyCost = Brain.instance._keyManager.NextMachineUnlockKeyCost(_theme._id);
			var currentKeyCount = Brain.instance._keyManager._keys;

			// -1 when no data is persisted, so any positive required level counts as unmet.
			var currentLevel = -1;

			if(DataPersister.instance._data != null)
			{
				currentLevel = DataPersister.instance._data.xpLevel;
			}

			var requiredLevel = themeSettings._unlockLevel;

			bool canUnlockWithKeys = false;
			bool canUnlockWithLevel = false;

            if (themeSettings.RequiresLevel())
            {
                // A required level of 0 counts as met whatever the current level.
                if (requiredLevel == 0)
                {
                    canUnlockWithLevel = true;
                }
                else if (currentLevel >= requiredLevel)
                {
                    canUnlockWithLevel = true;
                }
                else
                {
                    canUnlockWithLevel = false;
                    tagType = ThemeSelectorTags.TagType.UnlockLevel;
                    tagText = "Unlock at Level " + requiredLevel;
                }
            }
            else
            {
                canUnlockWithLevel = true;
            }


            if (themeSettings.RequiresKeys())
            {
                if (currentKeyCount >= nextMachineUnlockKeyCost)
                {
                    canUnlockWithKeys = true;
                }
                else
                {
                    canUnlockWithKeys = false;
                    tagType = ThemeSelectorTags.TagType.NeedsMoreKeys;
                }
            }
            else
            {
                canUnlockWithKeys = true;
            }


            // Only when both requirements are met does the tile show UnlockNow with no text and
            // stay clickable; any shortfall disables the button.
            if (canUnlockWithKeys && canUnlockWithLevel)
			{
				tagType = ThemeSelectorTags.TagType.UnlockNow;
				tagText = string.Empty;
				_button.interactable = true;
			}
			else
			{
				_button.interactable = false;
			} 

			SetTag(tagType, tagText);
		}else
		{
			// Without theme-specific settings the button stays clickable and the tag only reflects
			// whether the key count covers the next unlock cost.
			_button.interactable = true;

			var keyManager = Brain.instance._keyManager;
			var keysFor50kDazzler = keyManager.NextMachineUnlockKeyCost(_theme._id);
			if (keyManager._keys < keysFor50kDazzler)
			{
				SetTag(ThemeSelectorTags.TagType.NeedsMoreKeys, string.Empty);
			}
			else
			{
				SetTag(ThemeSelectorTags.TagType.UnlockNow, string.Empty);
			}
		}
	}

	//sets the theme specific tag on the tile
	private void SetTag(ThemeSelectorTags.TagType tag, string text = "")
	{
		if (tag == ThemeSelectorTags.TagType.None)
		{
			if(_themeTagGO != null)
			{
				Destroy(_themeTagGO);
			}
			return;
		}
		if (ThemeTagsArtProvider.instance == null)
		{
			return;
		}
		var themeSelectorTagArt = ThemeTagsArtProvider.instance.GetTag(tag);
		if (themeSelectorTagArt != null && themeSelectorTagArt._tagPrefab != null)
		{
			if (_themeTagGO != null)
			{
				Destroy(_themeTagGO);
			}
			Transform tag_ = Utils.InstantiateAsChild(themeSelectorTagArt._tagPrefab, _animationRoot.transform);
			tag_.localPosition = GameSettings.instance._tagPos;

			if (GameSettings.instance._usingUguiTags)
			{
			    tag_.GetComponentInChildren<Image>().enabled = true;
			} else
			{
			    tag_.GetComponentInChildren<SpriteRenderer>().enabled = true;
			}

			_themeTagGO = tag_.gameObject;
		}

		if(_themeTagGO != null)
		{
			TextBoxProxy monitor = _themeTagGO.GetComponentInChildren<TextBoxProxy>();
			if (monitor != null && text != string.Empty)
			{
				monitor.text = text;
			}
		}
	}

	//set the secondary tag - "NEW" or "PROMO"
	private void SetSecondaryTag(ThemeSelectorTags.TagType tag)
	{
		if (tag == ThemeSelectorTags.TagType.None && _secondaryTagGO != null)
		{
			Destroy(_secondaryTagGO);
			return;
		}
		if (ThemeTagsArtProvider.instance == null)
		{
			return;
		}
		var themeSelectorTagArt = ThemeTagsArtProvider.instance.GetTag(tag);
		if (themeSelectorTagArt != null && themeSelectorTagArt._tagPrefab != null)
		{
			if (_secondaryTagGO != null)
			{
				Destroy(_secondaryTagGO);
			}
			Transform tag_ = Utils.InstantiateAsChild(themeSelectorTagArt._tagPrefab, _animationRoot.transform);
			tag_.localPosition = GameSettings.instance._secondaryTagPos;

			tag_.GetComponentInChildren<Image>().enabled = true;

			_secondaryTagGO = tag_.gameObject;
		}
	}

	/// <summary>
	/// Guards run in order: right button, speed lock, missing tuning data (which shows a dialog). A
	/// locked, purchasable tile then opens the key window, but still returns at the blocking check
	/// below. eventData is null when OnUnlock calls this.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		//ignore right clicks
		if (eventData != null && eventData.button == PointerEventData.InputButton.Right)
		{
			return;
		}

		if (_speedLocked)
		{
             return;
        }

		if (TuningDataManager.instance == null || TuningDataManager.instance._tuningDataDownloaded == false)
        {
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "clicked a lobby tile without tuning data");
            return;
        }

		if (_waitingForDownload)
		{
			this.ShowStatus();
		}

		// The key window needs a locked tile, a lobby that is not seeking, a tag outside
		// _nonClickableTags, and a KeyManagerUI. Theme settings that don't require keys (e.g.
		// level-only) suppress the window.
		if (_isLocked && !_lobby._locked && !_nonClickableTags.Contains(_theme._TagType) && KeyManagerUI.instance != null)
		{
			//attempt a buy of the machine

			var nextMachineUnlockKeyCost = Brain.instance._keyManager.NextMachineUnlockKeyCost(_theme._id);
			var currentKeyCount = Brain.instance._keyManager._keys;

			bool canUnlockWithKeys = false;
			bool canPullWindow = true;

			GameSettings.ThemeSpecificSettings themeSettings = GameSettings.instance.GetThemeSettings(_theme._id);
			if (themeSettings != null)
			{
				if (themeSettings.RequiresKeys())
				{
					canUnlockWithKeys = nextMachineUnlockKeyCost <= currentKeyCount;
				}
				else
				{
					canPullWindow = false;
				}
			}
            else
            {
                canUnlockWithKeys = nextMachineUnlockKeyCost <= currentKeyCount;
            }

			if (canPullWindow)
			{
                KeyManagerUI.instance.ShowWindow(_theme._id, nextMachineUnlockKeyCost, canUnlockWithKeys, this);
            }
		}

		//do not continue if we are locked and waiting for a download or coming soon etc
		if (_waitingForDownload 
			|| _isLocked 
			|| !UiManager.instance.CanLeaveLobby() 
			|| !this.gameObject.activeInHierarchy 
			|| _lobby._locked  
			|| UiManager.instance._currentFullScreenWindow != null
			|| UiManager.instance._inStateTransition
			|| _lobby._themeIsDownloading
			)
		{
			FC.Debug.Log(
				"--------- " + gameObject.name + "clicked, waiting: " + _waitingForDownload
				+ " / leave: " + UiManager.instance.CanLeaveLobby()
				+ " / isLocked " + _isLocked
				+ " / in trans: " + UiManager.instance._inStateTransition
				+ " / seeking: " + _lobby._locked
				+ " / _currentFullScreenWindow: " + (UiManager.instance._currentFullScreenWindow != null)
				+ " / another theme downloading: " + _lobby._themeIsDownloading);
			return;
		}

		if (_isPromo)
		{
			PromoTileClicked();
			return;
		}

		// Raised once per tile; DownloadStatus and DownloadError lower it.
		if (!_inStateTransition)
		{
			UiManager.instance.SetInStateTransition(true);
			_inStateTransition = true;
		}

		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick,0f,1,null,null,0f,1, 0f, null, AudioPlayer.SoundGroup.Important);
		
		// Themes already downloaded or not flagged for download load straight away.
		if (DownloadManager.instance.IsThemeDownloaded(_theme._id) || !_theme._Download )
		{
			PlayButtonClickedDownload();	
		}
		else //need to download
		{   
            // The tile and the lobby are both marked as downloading until the success or error
            // callback clears them.
            _lobby._startPlayingAfterJump = false;
			this._waitingForDownload = true;
			if (_callbacks == null)
			{
				_callbacks = new DownloadRequestCallbackGroup();
			}
			
			_callbacks._successCb = DownloadSuccess;
			_callbacks._statusCb = DownloadStatus;
			_callbacks._errorCb = DownloadError;
			DownloadManager.instance.DownloadTheme(_theme._id, DownloadRequestSource.ThemeSelector, _callbacks);
            _lobby._themeIsDownloading = true;
		}
	}
	
	/// <summary>
	/// Plays the click sound. If PromoManager reports the click unhandled, a credits button is
	/// added at this tile. The IAP referrer is set either way.
	/// </summary>
	void PromoTileClicked()
	{
		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick,0f,1,null,null,0f,1, 0f, null, AudioPlayer.SoundGroup.Important);
        
        if (!PromoManager.instance.PromoTileClicked())
        {
			UiManager.instance.AddCreditsButton(transform);
		}
        IAPScreen._refer = "dummy_promo";
    }
	
	//workaround for clicks being labeled as drags in scroll rect
	public void OnDrop(PointerEventData eventData)
	{
		// Holds the current time; subtracting _lastClickTime gives time since the press. E.g.
		// press at x 100, release at x 104, threshold 10, 0.2 s elapsed → counted as a click.
		var timeSinceLastClick = Time.time;

		if (Math.Abs(eventData.pressPosition.x - eventData.position.x) < (_lobby.thresholdForLowSpeedClicks)
		    && timeSinceLastClick - _lastClickTime > 0.05f)
		{
			OnPointerClick(eventData);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Non-promo tiles with ComingSoon or UnlockLevel tags ignore the press, leaving
		// _lastClickTime unchanged.
		if (!_isPromo && _nonClickableTags.Contains(_theme._TagType))
		{
			return;
		}

		_lastClickTime = Time.time;

		// A press while the lobby scrolls faster than the high threshold disables the button and
		// sets the speed lock; a slower press clears both.
		if (_lobby._speed > _lobby.thresholdForHighSpeedClicks) 
		{
			_button.interactable = false;
			_speedLocked = true;
		} 
		else 
		{
			_button.interactable = true;
			_speedLocked = false;
		}
	}

    /// <summary>
    /// Non-null while the play coroutine runs, so repeated clicks or callbacks start only one.
    /// </summary>
    IEnumerator _playButtonClickedDownloadCor;
    void PlayButtonClickedDownload()
    {
        if (_playButtonClickedDownloadCor != null) return;

        _playButtonClickedDownloadCor = PlayButtonClickedDownloadCor();
        this.StartCoroutine(_playButtonClickedDownloadCor);
    }

	/// <summary>
	/// If the UI refuses to load a machine, it releases the guard, hides status, unlocks scrolling
	/// and stops. Otherwise it plays the short animation and unlock sound when present, waits a
	/// frame, locks the lobby, then waits 1 s (classic) or 0.5 s. It loads only if the tile is
	/// still enabled and active.
	/// </summary>
	IEnumerator PlayButtonClickedDownloadCor()
	{
		_waitingForDownload = false;

		//if we are playing something, we can't load a new game
		if (!UiManager.instance.ShouldLoadSlotMachine())
		{
            _playButtonClickedDownloadCor = null;
            HideStatus();
			_lobby.LockScrolling(false);
			yield break;
		}

		ThemeSelectorObjectAnimator anim = this.GetComponent<ThemeSelectorObjectAnimator>();
		
		if (anim != null)
		{
			anim.PlayShortAnimation();
            if (AudioPlayer.instance._globalAudio._unlockUnlock._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockUnlock,0f,1,null,null,0f,1, 0f, null, AudioPlayer.SoundGroup.Important);
            }

			yield return 1;
		}else
		{
			yield return 1;
		}

		_lobby._locked = true;

        if (GameSettings.instance._isClassic)
        {
            yield return new WaitForSeconds(1.0f);
        }
        else
        {
			yield return new WaitForSeconds(0.5f);
        }

        // The guard is cleared before the final check, so a later click can retry even if this one
        // is dropped.
        _playButtonClickedDownloadCor = null;

        if (enabled && gameObject.activeInHierarchy)
		{
			HideStatus();
			UiManager.instance.HideLobbyAndLoadSlotMachine(_theme);
		}
	}

	public bool IsTileOffScreen()
	{
		// The tile counts as off-screen when its world x is more than three cell widths from 384;
		// e.g. cell width 200 → limit 600, tile at x 1000 → 616 → off-screen.
		if (Math.Abs(384f - this.transform.position.x) > _lobby._tilesGrid.cellSize.x * 3.0f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The animation comes from the footprint's resource path and is created only once while it
	/// exists. When _isSlotsVacation is set, the card and border are greyed; the secondary tag is
	/// always hidden.
	/// </summary>
	public void ShowStatus()
	{
		if (_downloadAnimation == null)
		{
			GameObject prog = Resources.Load(GameSettings.instance._footprint.downloadingAnimation) as GameObject;
			Transform downLoadAnim = Utils.InstantiateAsChild(prog.transform, transform);
			_downloadAnimation = downLoadAnim.GetComponent<DownloadAnimationControllerBase>();

			if (GameSettings.instance._isSlotsVacation)
			{
				_lobbyCard.GetComponent<Image>().color = Color.grey;
				_border.GetComponentInChildren<Image>().color = Color.grey;
			}

			if (_secondaryTagGO != null) 
			{
            	_secondaryTagGO.gameObject.SetActive(false);
			}
		}
	}

	public void HideStatus()
	{
		if (_downloadAnimation != null)
		{
			Destroy(_downloadAnimation.gameObject);

			// The colours are restored only while art is present, since ClearTile destroys the
			// card and border.
			if (GameSettings.instance._isSlotsVacation && !_cleared)
			{
				_lobbyCard.GetComponent<Image>().color = Color.white;
				_border.GetComponentInChildren<Image>().color = Color.white;
			}

			if(_secondaryTagGO != null)
			{
            	_secondaryTagGO.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Acts only while a download animation exists: it plays the unlock animation, then replays the
	/// click with null event data.
	/// </summary>
	public void OnUnlock()
	{
		if (_downloadAnimation != null)
		{
			_downloadAnimation.AnimateOnUnlock();
			OnPointerClick(null);
		}       
	}

	/// <summary>
	/// The Unity null check covers a tile destroyed mid-download; it returns true on every path.
	/// Scrolling is locked, then an off-screen tile has the lobby select its theme instead of
	/// loading directly.
	/// </summary>
	bool DownloadSuccess(DownloadRequest req)
	{
		if (this == null || this.gameObject == null)
		{
			return true;
		}
		
		_waitingForDownload = false;
        _lobby._themeIsDownloading = false;
		_lobby.LockScrolling(true);
		
		if (this.IsTileOffScreen())
		{
			_lobby.SelectTheme(_theme._id, true, 0.5f);
			return true;
		}

        PlayButtonClickedDownload();
        return true;
	}

	/// <summary>
	/// Any status below 100 lowers the transition flag at once, so the flag doesn't wait for the
	/// download to finish; the value is then forwarded as the animation's progress.
	/// </summary>
	protected virtual void DownloadStatus(int status)
	{
		if (this == null || this.gameObject == null)
		{
			return;
		}

		//we do not need to block and also if status is bigger then 1 there would be a delay
		//when turning off state transition so if we have any status use it so we wont have
		//any delay
		if(status < 100 && _inStateTransition)
		{
			_inStateTransition = false;
			UiManager.instance.SetInStateTransition(false);
		}
		
		this.ShowStatus();
		if (_downloadAnimation != null)
		{
			_downloadAnimation.progress = status;
		}
	}

	/// <summary>
	/// ShowStatus ensures an animation exists to display the error. The transition flag and the
	/// lobby's downloading flag are both released so other tiles can respond again.
	/// </summary>
	protected virtual void DownloadError(DownloadRequest req)
	{
		if (this == null || this.gameObject == null)
		{
			return;
		}
		
		_waitingForDownload = false;

		this.ShowStatus();

		if (_inStateTransition)
		{
			_inStateTransition = false;
			UiManager.instance.SetInStateTransition(false);
		}

		if (_downloadAnimation != null)
		{
			_downloadAnimation.ShowError("Download Error");
		}

        _lobby._themeIsDownloading = false;
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using ZENLANIX;
using Debug = ZENLANIX.Debug;

public class UILobby : MonoBehaviour 
{
	/// <summary>
	/// Screen-space x the chosen tile is moved to by JumpToTheme.
	/// </summary>
	private const float CENTER_X_POS = 512; //This is the x position the tile will jump to when selected. It's the center of the screen at design 1i scale
	/// <summary>
	/// Devices below this many MB get no secondary build; from here up to MED_SPEC_MEM_MAX they get
	/// a bounded window.
	/// </summary>
	private const int MIN_SPEC_MEM_MAX = 400;
	private const int MED_SPEC_MEM_MAX = 800;
	/// <summary>
	/// Also reused as the number of frames InstantiateTileQueue waits after breaking off during a
	/// scroll.
	/// </summary>
	private const int MED_SPEC_TILE_LIMIT = 15;

	public static UILobby instance;

	public event Action OnPromoTileAdded;

	public Image _backgroundImage;
	public ScrollRect _scrollRect;
	public GridLayoutGroup _tilesGrid;
	public UITileNew _tilePrefab;

	public TileLoadingTrigger _loadingTrigger;
	public TileLoadingTrigger _secondaryLoadingTrigger;
	public GameObject _tagsProviderPrefab;

	[HideInInspector]
	public RectTransform _scrollRectTransform;
	[HideInInspector]
	public Vector2 _scrollRectShownPos;

	[HideInInspector]
	public bool _loaded; //We don't want to build the lobby upon creation, do it after the user is profiled or unprofiled
	[HideInInspector]
	public bool _locked; //If this lobby is locked, you probably don't want to watch for changes to the unlocked status
	[HideInInspector]
	public bool _themeIsDownloading; //If the user selects one, it's downloading, you will see it until it's done, even if they choose another while it's downloading, so flag this appropriately!
	[HideInInspector]
	public bool _startPlayingAfterJump;

	public int _currentCenteredTheme;

	[Header("Config")]
	public float normalDecelerationRate = .05f;
	public float decelerationRateWhenMovingSlow = .0001f;
	public float thresholdSpeedForDecelerationRateChange = 80;
	public float thresholdForHighSpeedClicks = 300;
	public float thresholdForLowSpeedClicks = 10;
	public float lobbyTopSpeed = 2000; // 2 is the speed while dragging in the stock version, so basically can double the velocity

	public float loadingTriggerTabletWidth = 1422;
	public float loadingTriggerPhoneWidth = 1850;

	private SlotMachineLobbyConfig[] _themes;
	private UITileNew[] _tiles;

	[HideInInspector]
	public UITileNew _promoTile;

	public float _speed;
	public int _tilesLoaded;
	[HideInInspector]
	public Dictionary<string, ThemeTagData> _themeTagOverrides;
	[HideInInspector]
	public bool _instantiatingTiles;
	
	// Use this for initialization
	private void Awake() 
	{
		//first we instantiate our Tags Provider
		GameObject prefab = GameSettings.instance._tiledLobbyTagsProvider != null ? GameSettings.instance._tiledLobbyTagsProvider : _tagsProviderPrefab;
		// The tags provider is created before tiles so it already exists when they are built.
		Utils.InstantiateAsChild(prefab.transform, transform);

		_scrollRectTransform = _scrollRect.gameObject.GetComponent<RectTransform>();
		//Set the custom layout size


		if (GameSettings.instance._useTiledLobbyCustomCellSize)
		{
			_tilesGrid.cellSize = GameSettings.instance._tiledLobbyCustomCellSize;
		}

		// Aspect ratios of 1.6 and wider use the phone settings; narrower ones use the tablet
		// settings.
		if(Brain._aspectRatio >= 1.6f)
		{
			if (GameSettings.instance._useTiledLobbyYPos)
			{
				_scrollRectTransform.localPosition = new Vector2(_scrollRectTransform.localPosition.x, GameSettings.instance._tiledLobbyYPos);
				_scrollRectShownPos = _scrollRectTransform.localPosition;
			}
			if (GameSettings.instance._useTiledLobbyHeight)
			{
				_scrollRectTransform.sizeDelta = new Vector2(_scrollRectTransform.sizeDelta.x, GameSettings.instance._tiledLobbyHeight);
			}
			
			if (GameSettings.instance._useTiledLobbyCustomScale)
			{
				// The scale multiplies the cell size after any custom size, so the two settings
				// combine.
				_tilesGrid.cellSize = new Vector2(_tilesGrid.cellSize.x * GameSettings.instance._tiledLobbyCustomScale.x, _tilesGrid.cellSize.y * GameSettings.instance._tiledLobbyCustomScale.y);
			}
		}
		else
		{
			if (GameSettings.instance._useTiledLobbyTabletYPos)
			{
				_scrollRectTransform.localPosition = new Vector2(_scrollRectTransform.localPosition.x, GameSettings.instance._tiledLobbyTabletYPos);
				_scrollRectShownPos = _scrollRectTransform.localPosition;
			}
			if (GameSettings.instance._useTiledLobbyTabletHeight)
			{
				_scrollRectTransform.sizeDelta = new Vector2(_scrollRectTransform.sizeDelta.x, GameSettings.instance._tiledLobbyTabletHeight);
			}
			
			if (GameSettings.instance._useTiledLobbyCustomScaleTablet)
			{
				_tilesGrid.cellSize = new Vector2(_tilesGrid.cellSize.x * GameSettings.instance._tiledLobbyCustomScaleTablet.x, _tilesGrid.cellSize.y * GameSettings.instance._tiledLobbyCustomScaleTablet.y);
			}
		}

		if (GameSettings.instance._useTiledLobbyCustomPadding) {
			_tilesGrid.padding = GameSettings.instance._tiledLobbyCustomPadding;
		}

		instance = this;
		_tilesGrid.constraintCount = GameSettings.instance._itemsPerColumn;
		_tilesGrid.spacing = GameSettings.instance._tiledLobbySpacing;
		_themes =  GameSettings.instance._themes;
		int themesLength = _themes.Length;
		_tiles = new UITileNew[themesLength];
		
		for (int i = 0; i < themesLength; i++)
		{
			UITileNew tile = Instantiate(_tilePrefab);
			tile.gameObject.transform.SetParent(_tilesGrid.transform, false);
			tile.SetTileInitial(_themes[i], i);
			_tiles[i] = tile;
		}

		// Non-classic lobbies have one extra promo tile, so the trigger is made one cell wider.
		int offset = GameSettings.instance._isClassic || GameSettings.instance._isSlotsVacation ? 0 : 1;
		if (SystemInfo.systemMemorySize >= MED_SPEC_MEM_MAX) //good spec, just load all at once
		{
			// Wide enough to cover every tile twice over, so all art loads. For 20 themes with
			// offset 1 and cells plus spacing of 300, the width is 300 * 42 = 12600.
			_secondaryLoadingTrigger.SetWidth((_tilesGrid.cellSize.x + _tilesGrid.spacing.x) * ((themesLength + offset) * 2));
			// Only loads, so tiles that leave this trigger keep their art.
			_secondaryLoadingTrigger._onlyLoadTiles = true;
		}
		else if (SystemInfo.systemMemorySize >= MIN_SPEC_MEM_MAX)
		{
			// Covers about 15 tiles plus the promo offset, and unloads tiles that leave it.
			_secondaryLoadingTrigger.SetWidth((_tilesGrid.cellSize.x + _tilesGrid.spacing.x) * (MED_SPEC_TILE_LIMIT + offset));
			_secondaryLoadingTrigger._onlyLoadTiles = false;
		}

		if (GameSettings.instance._tagOverrides.Length > 0)
		{
			 ThemeTagOverride[] tagOverrides = GameSettings.instance._tagOverrides;
			_themeTagOverrides = new Dictionary<string, ThemeTagData>();
			
			for (int i = 0; i < tagOverrides.Length; i++)
			{
				// Dictionary.Add throws on a duplicate theme key, so each theme may appear in only
				// one override.
				_themeTagOverrides.Add(tagOverrides[i]._theme, new ThemeTagData((int)tagOverrides[i]._primaryTag, (int)tagOverrides[i]._secondaryTag)); //add each theme override to a dictionary for later
			}
		}

	}

	private void Start()
	{
		TuningDataManager.instance.AddOnGotTuningDataCallback(OnDataLoaded);
	}

	private void Update()
	{
		
		_speed = Math.Abs(_scrollRect.velocity.magnitude);

		if (_speed < thresholdSpeedForDecelerationRateChange)
		{
			_scrollRect.decelerationRate = decelerationRateWhenMovingSlow;
		}
		else
		{
			_scrollRect.decelerationRate = normalDecelerationRate;
		}
		
		if (!_instantiatingTiles && _secondaryLoadingTrigger.gameObject.activeInHierarchy)
		{
			// Keeps only one queue coroutine running, because the flag is set on its first step.
			StartCoroutine(InstantiateTileQueue());
		}
	}

	public void Build()
	{
		// The tile array is rebuilt from the grid because Hide destroys the promo tile.
		_tiles = _tilesGrid.GetComponentsInChildren<UITileNew>();
		_loadingTrigger.gameObject.SetActive(true);

		if (!GameSettings.instance._isClassic && !GameSettings.instance._isSlotsVacation)
		{
			GameObject promoOverride = null;

			if (PromoManager.instance != null)
			{
				List<Promo> promos = PromoManager.instance._promos;

				for (int i = 0; i < promos.Count; i++)
				{
					for (int j = 0; j < promos[i]._promoActions.Length; j++)
					{
						if (promos[i]._promoActions[j] == PromoActionType.LobbyPromo)
						{
							promoOverride = promos[i]._lobbyPromo;
							break;
						}
					}

					if (promoOverride != null)
						break;
				}
			}
		
			if (promoOverride != null)
			{
				CreatePromoTile(0, promoOverride);
			}
			else
			{
				CreatePromoTile(0, "promos2");
			}
		}

		_loaded = true;
		_locked = false; //When we build it, let's say the lobby is unlocked until told otherwise through the ResetLockedStatus function

		// Selects the theme after the promo tile is inserted, since insertion shifts tile
		// positions.
		SelectTheme(HelperMethods.GetLastMachineOrHighestPlayable(), false); //boiler plate overrides

		if (SystemInfo.systemMemorySize > MIN_SPEC_MEM_MAX)
		{
			StartCoroutine(CheckReadyForSecondaryBuild());
		}
	}

	private IEnumerator CheckReadyForSecondaryBuild()
	{
		// Waits until the scroll rect is back at its shown y position and Brain reports that
		// loading is complete.
		while (_scrollRectTransform.localPosition.y != _scrollRectShownPos.y || !Brain.FullyLoaded) //This means the personalization screen has closed and all the tiles are loaded
		{
			yield return 1;
		}

		SecondaryBuild();
	}

	private void SecondaryBuild()
	{
		// The primary trigger is turned off so the two triggers do not load and clear the same
		// tiles.
		_loadingTrigger._active = false;
		_loadingTrigger.gameObject.SetActive(false);

		_secondaryLoadingTrigger.gameObject.SetActive(true);
	}

	public void CreatePromoTile(int index, string name = "promos")
	{
		_promoTile = Instantiate(_tilePrefab);
		_promoTile.transform.SetParent(_tilesGrid.transform, false);
		_promoTile.transform.SetSiblingIndex(index);
		StartCoroutine(_promoTile.SetPromoTileArt(name, index));
		// Refreshed so that indices include the new promo tile at its sibling index.
		_tiles = _tilesGrid.GetComponentsInChildren<UITileNew>();
		// Forces the layout to update now so tile positions are current before listeners or jumps
		// read them.
		Canvas.ForceUpdateCanvases();

		if (OnPromoTileAdded != null)
		{
			OnPromoTileAdded();
		}
	}

	public void CreatePromoTile(int index, GameObject promo)
	{
		CreatePromoTile(index, "promos2");
		// Builds the default promo tile first, then replaces its art with the supplied promo
		// object.
		_promoTile.ReplacePromoTileArt(promo);
	}

	/// <summary>
	/// Starts queued loads outward from the centred tile, alternating right then left. One load
	/// runs per frame while the view is slow. A load during scrolling ends the pass, which then
	/// waits before a later Update restarts it.
	/// </summary>
	IEnumerator InstantiateTileQueue()
	{	
		_instantiatingTiles = true;
		
		int i = 0;
		bool atEnd = false;
		bool atStart = false;
		bool moving = false;

		while (!atEnd || !atStart)
		{
			int next = _currentCenteredTheme + i;
			// The search is done once both directions run past the array bounds.
			if (next < _tiles.Length)
			{
				if(_tiles[next]._addToQueue && _tiles[next]._loadingCor == null)
				{
					_tiles[next]._loadingCor = _tiles[next].StartCoroutine(_tiles[next].SetThemeTileArt());
				
					if (_speed >= 5)
					{
						moving = true; 
						break;
					}
					else
					{
						yield return 1;
					}
				}
			}
			else
			{
				atEnd = true;
			}

			int prev = _currentCenteredTheme - i;
			if (prev >= 0)
			{
				if(_tiles[prev]._addToQueue && _tiles[prev]._loadingCor == null)
				{
					_tiles[prev]._loadingCor = _tiles[prev].StartCoroutine(_tiles[prev].SetThemeTileArt());
				
					if (_speed >= 5)
					{
						moving = true; 
						break;
					}
					else
					{
						yield return 1;
					}
				}				
			}
			else
			{
				atStart = true;
			}

			i++;
		}

		if (moving)
		{
			int frames = MED_SPEC_TILE_LIMIT;
			while (frames > 0)
			{
				frames--;
				yield return 1;
			}
		}

		moving = false;

		// Once every theme has loaded on a high-memory device, the secondary trigger is no longer
		// needed.
		if (_tilesLoaded == _themes.Length) //This should only be able to happen on good spec
		{
			if (SystemInfo.systemMemorySize >= MED_SPEC_MEM_MAX)
			{
				_secondaryLoadingTrigger.gameObject.SetActive(false);
			}
		}

		_instantiatingTiles = false;
	}
	
	public void SelectTheme(string theme, bool startPlaying = false, float time = 0)
	{
		//the order of the themes sent to the UILobby don't change. This means that if we found the
		//theme we are looking for, we can use its index to directly access the tile and sibling.
		//This works if we change the order of the themes away from the index position,
		//but also load them by the profile order.
		for (int i = 0; i < _tiles.Length; i++)
		{
			// Promo tiles have no theme, so they are skipped before _theme is read.
			if (!_tiles[i]._isPromo)
			{
				if (_tiles[i]._theme._id == theme)
				{
					_startPlayingAfterJump = startPlaying;

					// An already-centred theme is not moved. It is clicked if play was requested;
					// otherwise nothing happens.
					if (_currentCenteredTheme == i)
					{
						if (_startPlayingAfterJump)
						{
							_tiles[i].OnPointerClick(null);
						}
						else
						{
							//if the theme is already selected then don't need to pass time etc. 
							return;
						}	
					}
					else
					{
						//call the actual method
						JumpToTheme(i, startPlaying, time);
						Debug.Log(string.Format("*********** UILobby: SelectTheme: theme({0}) startPlaying({1})", theme, startPlaying));
						return;
					}
				}
			}
		}
		
		// Also reached after clicking an already-centred tile, so this message can appear even
		// when the theme was found.
		Debug.Log(string.Format("*********** UILobby: SelectTheme: Couldn't find theme({0}), not doing anything.", theme ));
	}

	//This moves our scroll rect to the selected theme then starts playing after its there on user input
	private void JumpToTheme(int index, bool startPlaying = false, float time = 0)
	{
		//find the difference between the center of the screen and the centered machine
		float displacement = CENTER_X_POS - _tiles[index].gameObject.transform.position.x;

		//have the machine move TO the spot gameobject, but only on the x axis
		float endX = _tilesGrid.transform.position.x + displacement;

		//because the scrollrect can hide a lot of this, the method we use to talk to the music player
		//and start playing needs to be delayed
		_tilesGrid.transform.DOMove(new Vector3(endX, _tilesGrid.transform.position.y, _tilesGrid.transform.position.z), time)
		.SetEase(Ease.OutCubic).OnComplete(()=>
		{
			// Play starts only after the tween finishes, so the tile is in place before play.
			if (startPlaying)
			{
				_tiles[index].OnPointerClick(null);
			}
		});
	}

	//We want to check the status of all our tiles, so we can let the user
	//see what themes they have unlocked, and what they will unlock when they sign up/login.
	public void ResetLockedStatus()
	{
		//if this lobby is not showing, don't do anything
		if (!gameObject.activeSelf)
		{
			return;
		}
		
		for (int i = 0; i < _tiles.Length; i++)
		{
			_tiles[i].ResetLockedStatus();
			_tiles[i].ResetTag();
		}
	}

	public void SetThemeUnlockPromo()
	{
		ResetLockedStatus();
	}

	public void OnDataLoaded(TuningData data)
	{
		ResetLockedStatus();
		SelectTheme(HelperMethods.GetLastMachineOrHighestPlayable(), false);
	}

	public void SetLockStatus(bool locked)
	{
		_locked = locked;
	}

	public void Reset()
	{
		ResetLockedStatus();
		SelectTheme(UiManager.GetFirstTheme(), false);
	}

	public void LockScrolling(bool lockScrolling)
	{
		CanvasGroup scrollRectGroup = _scrollRect.GetComponent<CanvasGroup>();

		if (scrollRectGroup == null)
		{
			Debug.LogError("There's no canvas group on the scroll rect! Something is VERY WRONG!");
			return;
		}

		scrollRectGroup.blocksRaycasts = !lockScrolling;
	}

	public void Hide()
	{
		//well! Don't do anything if we are hiding. Let's be proper citizens
		if (!gameObject.activeSelf)
		{
			return;
		}

		// Re-arms the primary trigger for the next Show, since SecondaryBuild disabled it.
		_loadingTrigger._active = true;
		_secondaryLoadingTrigger.gameObject.SetActive(false);

		DOTween.ToAlpha(()=>  _backgroundImage.color, x => _backgroundImage.color = x, 0, 0.1f);


		for (int i = 0; i < _tiles.Length; i++)
		{
			if (!_tiles[i]._isPromo)
			{
				_tiles[i].ClearTile(true);
			}
		}

		if (_promoTile != null)
		{
			// The promo tile is destroyed here, and Build creates a new one on the next Show.
			Destroy(_promoTile.gameObject);
		}
		
		gameObject.SetActive(false);
		// Reset after deactivation because the running queue coroutine stops with the object and
		// would otherwise leave the flag set.
		_instantiatingTiles = false;
		
		UiManager.instance.UnloadAssets(0.5f, true);
		
	}

	public void Show()
	{
		gameObject.SetActive(true);
		DOTween.ToAlpha(() => _backgroundImage.color, x => _backgroundImage.color = x, 1, 0.1f);
		
		LockScrolling(false);
		// Build runs after activation so its coroutines can start.
		Build();
	}
}

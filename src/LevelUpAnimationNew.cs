/*
 * Runs the level-up reward screen, in which the player opens treasure chests to reveal prizes.
 * Awake has the model generate its prizes and Start wires the chest clicks; after that,
 * StartAnimation is called to start the music, build the prize objects and pop the chests in. Each
 * pick reveals the next prize in order and grants it a second later. After the last pick,
 * ShowAllPrizes waits for a tap and for every grant to finish, then shrinks the screen and sets
 * PrizeResult. Outside code can wait on WaitForShowingResult and then call AssignPrizes and
 * FinalizeAnim. The `_state` property keeps the previous state so that the wait can test both.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class LevelUpAnimationNew : MonoBehaviour
{
    private const string TEXT_OPEN = "Open!";
    private const string TEXT_OPENED = "Play on!";
    public List<TreasurePrizeAnimator> _prizeViewPrefabs;
    public TextBoxProxy _levelLabel;
    public TextBoxProxy _acceptButtonLabel;
    public GameObject _chestsRoot;
    public GameObject _userInputListener;
    public Transform _chestsArt;
    public Transform[] _chestsPositions;
    public TreasureChestButton[] _chests;

    public Transform _burstPrefab;
    public GameObject[] _enabledGameObjects;
    public GameObject _acceptButtonHighlight;

    protected LevelUpModel _model;
    Transform _t;
    SpewManager _spewManager;
    List<TreasurePrizeAnimator> _prizeViews = new List<TreasurePrizeAnimator>();
    List<TreasurePrize> _winningPrizes;
    List<Transform> _animLevelUpStars = new List<Transform>();

    /// <summary>
    /// Backing field for `_state`. Writing through the property first copies the old value into
    /// `_prevState`.
    /// </summary>
    State __state;
    State _state
    {
        get { return __state; }

        set
        {
            _prevState = __state;
            __state = value;
        }
    }

    State _prevState;

    void Awake()
    {
        _instance = this;

        // The model must generate its prizes here, in Awake, before StartAnimation reads
        // `_prizesToGive` and `_numOfPrizesToPick`.
        _model = Brain.instance._levelUpModel;
        _model.GeneratePrizes();
    }

    // Use this for initialization
    void Start()
    {
        _t = transform;
        _spewManager = SpewManager.instance;

        InitChests();
    }

    /// <summary>
    /// Set by a tap on the input listener or by the accept button. ShowAllPrizes clears it when it
    /// starts listening, so a tap made earlier does not count.
    /// </summary>
    bool _userClicked;
    int _numChestsPicked;

    AudioSource _secondaryMusicSource;
    /// <summary>
    /// Prizes are handed out in pick order, not by chest: the n-th chest opened gets
    /// `_prizesToGive[n]`, whichever chest it is. For example, with two picks, the first chest
    /// tapped shows prize 0 and the second shows prize 1.
    /// </summary>
    void ChestButtonClicked(TreasureChestButton chestButton)
    {
        // Ignores the click if the prize slot for this pick is already taken or the chest was
        // opened before. This keeps repeated taps and forced picks from granting a slot twice.
        if (_model._prizesToGive[_numChestsPicked]._wasPicked)
            return;

        if (chestButton._wasPicked)
            return;

        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._levelUpReward);
        
        MusicController.instance.FadeMusic(1, false);
        HideChest(chestButton);
        StartCoroutine(ShowAndGivePrize(_numChestsPicked, chestButton));
        chestButton._wasPicked = true;
        // The pick count is raised only after the coroutine has been given the old value, so the
        // prize index matches the pick order.
        _numChestsPicked++;

        // if the user has used all his chances don't let him touch the chests any more
        if (_numChestsPicked >= _model._numOfPrizesToPick)
        {
            foreach (TreasureChestButton chest in _chests)
            {
                chest.MakeDisabled();
                chest.StopHighlight();
            }

            if (_acceptButtonHighlight != null)
            {
                _acceptButtonHighlight.SetActive(false);
            }

            if (_acceptButtonLabel != null)
            {
                _acceptButtonLabel.text = TEXT_OPENED;
            }

            // Calling StartCoroutine runs ShowAllPrizes up to its first wait, so `_state` changes
            // to PrizeShowAll right away.
            StartCoroutine(ShowAllPrizes());
        }
    }

    public void StartAnimation()
    {
        // brace yourself
        _state = State.WaitingToStart;
        // Reset so that a repeat run starts at prize index 0 again.
        _numChestsPicked = 0;

        // make some noise
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._levelUpTrigger, 0f, 1.5f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
        MusicController.instance.Play(AudioPlayer.instance._globalAudio._levelUpMainMusic);
        if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
        {
            // The secondary track plays only when the music group is on. The callback stores its
            // AudioSource so that FinalizeAnim can fade it out later.
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._levelUpSecondaryMusic, 0f, 0.5f, (AudioSource aSrc) => { _secondaryMusicSource = aSrc; }, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
        }

        CreatePrizeViews();
        UpdateText();

        if (_acceptButtonLabel != null)
        {
            _acceptButtonLabel.text = TEXT_OPEN;
        }

        StartCoroutine(ShowChestsCor());
        // Scales the whole screen up to full size. ShowAllPrizes later shrinks it back to zero.
        HOTween.To(transform, 0.32f,
            new TweenParms().Prop("localScale", new Vector3(1, 1, 1))
            .Ease(EaseType.EaseOutCubic));
    }

    int _prizesAwarded;
    /// <summary>
    /// Yields one frame at a time. The loop ends as soon as `_state` is PrizeResult or the previous
    /// state was PrizeShowAll, whichever happens first.
    /// </summary>
    public IEnumerator WaitForShowingResult()
    {
        // wait until the slot machine wants it all removed
        do
		{
            yield return 1;
		}
        while (_state != State.PrizeResult && _prevState != State.PrizeShowAll);
    }

    /// <summary>
    /// Grants each winning prize through the Model sync type, where ShowAndGivePrize used the View
    /// sync type for the same objects. It reads `_winningPrizes`, so it needs CreatePrizeViews to
    /// have run first.
    /// </summary>
    public void AssignPrizes()
    {
        // player at this moment is waiting for showing prize result
        // we need to assign player prizes first (right now) because he may want to spend them immediately
        for (int i = 0; i < _model._numOfPrizesToPick; i++)
        {
            TreasurePrize winningPrize = _winningPrizes[i];
            winningPrize.GivePrize(null, SyncType.Model);
        }
    }

    /// <summary>
    /// Restores the slot machine theme music only when the theme has a clip to play. Otherwise the
    /// music is faded out.
    /// </summary>
    public void FinalizeAnim()
    {
        DestroyPrizeViews();

        // going back to the main screen
        if (SlotMachine.instance != null && SlotMachine.instance._themeConfig._music != null && SlotMachine.instance._themeConfig._music._audioClip != null)
        {
            MusicController.instance.PlaySavedMusic();
            MusicController.instance.FadeMusic(1, true);
        }
        else
        {
            MusicController.instance.FadeMusic(0, false);
        }

        if (_secondaryMusicSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_secondaryMusicSource, 1, 0, 0, true);
        }
    }

    /// <summary>
    /// Builds one view for every prize the model offers, parented under the chests root and left
    /// inactive until revealed. It then copies the prize definitions for the first
    /// `_numOfPrizesToPick` entries only. Each copy sits next to its view and takes its quantity
    /// from the model.
    /// </summary>
    void CreatePrizeViews()
    {
        if (_prizeViews != null)
        {
            _prizeViews.Clear();
        }

        for (int i = 0; i < _model._prizesToGive.Count; i++)
        {
            TreasurePrizeWeight currPrize = _model._prizesToGive[i];
            TreasurePrizeAnimator view = CreateViewForPrize(currPrize);
            _prizeViews.Add(view);
        }

        // create the actual prize (they are created even before the player choses the chest)
        _winningPrizes = new List<TreasurePrize>();

        for (int i = 0; i < _model._numOfPrizesToPick; i++)
        {
            TreasurePrize treasurePrize = TreasurePrizeDefinitions.instance._prizeDict[_model._prizesToGive[i]._type];
            TreasurePrize copy = Instantiate(treasurePrize) as TreasurePrize;
            copy.transform.parent = _prizeViews[i].transform.parent;
            _winningPrizes.Add(copy);
            copy._quantity = _model._prizesToGive[i]._quantity;
        }
    }

    /// <summary>
    /// Instantiates the first prefab whose `_type` matches the prize. If no prefab matches, it logs
    /// an error and returns null.
    /// </summary>
    TreasurePrizeAnimator CreateViewForPrize(TreasurePrizeWeight prize)
    {
        TreasurePrizeAnimator existing = _prizeViewPrefabs.Find((TreasurePrizeAnimator pw) => { return pw._type == prize._type; });

        if (existing == null)
        {
            FC.Debug.LogError("Prize view not found for: " + prize._type);
            return null;
        }

        TreasurePrizeAnimator view = Instantiate(existing) as TreasurePrizeAnimator;
        view.transform.parent = _chestsRoot.transform;
        view.gameObject.SetActive(false);

        return view;
    }

    /// <summary>
    /// Destroys the view objects and empties the list. The `_winningPrizes` copies are left
    /// untouched.
    /// </summary>
    void DestroyPrizeViews()
    {
        if (_prizeViews != null)
        {
            foreach (TreasurePrizeAnimator view in _prizeViews)
            {
                Destroy(view.gameObject);
            }

            _prizeViews.Clear();
        }
    }

    /// <summary>
    /// The chest root pops up from zero over one second, and the level label grows from 0.4 to full
    /// size after 0.1 s. Chest scales are reset because HideChest flattened the chests opened on a
    /// previous run.
    /// </summary>
    IEnumerator ShowChestsCor()
    {
        _state = State.PrizeAnimation;

        // show the chests
        _chestsRoot.SetActive(true);

        Transform chestsT = _chestsRoot.transform;
        chestsT.localScale = Vector3.one;
        _chestsArt.localScale = Vector3.one;

        Tweener tween = HOTween.From(chestsT, 1f,
            new TweenParms().Prop("localScale", Vector3.zero)
            .Ease(EaseType.EaseOutBack));

        Transform labelT = _levelLabel.transform;
        labelT.localScale = new Vector3(0.4f, 0.4f, 1f);
        HOTween.To(labelT, 1f,
            new TweenParms().Delay(0.1f).Prop("localScale", Vector3.one)
            .Ease(EaseType.EaseOutBack));

        foreach (TreasureChestButton chest in _chests)
        {
            chest._t.localScale = Vector3.one;
        }

        // Waits one frame and then 0.4 s, so the chests become pickable partway through the
        // one-second pop-in.
        yield return 1;

        yield return new WaitForSeconds(0.4f);

        foreach (GameObject o in _enabledGameObjects)
        {
            o.SetActive(true);
        }

        foreach (TreasureChestButton chest in _chests)
        {
            chest.enabled = true;
            chest.SetForPicking();
            chest.Highlight();
        }

        // Only in this state does the accept button force picks instead of counting as a tap.
        _state = State.PrizePick;
    }

    IEnumerator ShowAllPrizes()
    {
        _state = State.PrizeShowAll;

        yield return new WaitForSeconds(0.5f);

        _userClicked = false;
        _userInputListener.SetActive(true);

        // Waits for both a tap and one finished award per pick. ShowAndGivePrize bumps
        // _prizesAwarded only after its 1.1 s delays.
        while (!_userClicked || _prizesAwarded < _model._numOfPrizesToPick)
            yield return 1;

        _userInputListener.SetActive(false);

        // Stops the highlight only on the views of winning prizes, the first
        // `_winningPrizes.Count` entries.
        for (int i = 0; i < _winningPrizes.Count; i++)
        {
            TreasurePrizeAnimator prizeView = _prizeViews[i];
            prizeView.StopHighlight();
        }

        foreach (GameObject o in _enabledGameObjects)
        {
            o.SetActive(false);
        }

        // The state becomes PrizeResult only when the 0.2 s shrink tween completes, after the
        // chest root has been hidden.
        HOTween.To(transform, 0.2f,
            new TweenParms().Prop("localScale", Vector3.zero)
            .Ease(EaseType.EaseOutCubic)
            .OnComplete(() =>
            {
                _chestsRoot.SetActive(false);
                _state = State.PrizeResult;
            }));
    }

    /// <summary>
    /// Subscribes to each chest once, in Start, and keeps it disabled until ShowChestsCor makes it
    /// pickable.
    /// </summary>
    void InitChests()
    {
        _chestsRoot.SetActive(false);
        foreach (TreasureChestButton chest in _chests)
        {
            chest.OnClick += ChestButtonClicked;
            chest.MakeDisabled();
        }
    }

    /// <summary>
    /// Squashes the chest's height to zero over 0.7 s, leaving its width and depth as they were.
    /// </summary>
    void HideChest(TreasureChestButton chest)
    {
        TweenParms parms = new TweenParms();
        parms.Prop("localScale", new Vector3(1f, 0f, 1f));
        parms.Ease(EaseType.Linear);

        HOTween.To(chest._t, 0.7f, parms);
    }

    /// <summary>
    /// Shows the prize view, and an optional burst effect, at the chest's position offset by -50 on
    /// z, growing the view from zero over 0.8 s. Indices below the pick count are highlighted and
    /// anything beyond is tinted grey.
    /// </summary>
    IEnumerator ShowPrize(int num, Transform parent)
    {
        if(_burstPrefab != null)
        {
            Transform fx = Instantiate(_burstPrefab) as Transform;
            fx.position = parent.position + new Vector3(0, 0, -50);
        }

        TreasurePrizeAnimator prizeView = _prizeViews[num];
        Transform prizeViewT = prizeView.transform;

        prizeViewT.gameObject.SetActive(true);

        prizeViewT.localScale = new Vector3(0f, 0f, 0f);
        prizeViewT.position = parent.position + new Vector3(0, 0, -50);

        HOTween.To(prizeViewT, 0.8f,
            new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f))
            .Ease(EaseType.EaseOutBack));

        if (num < _model._numOfPrizesToPick)
        {
            prizeView.Highlight();
        }
        else
        {
            prizeView._sprite.color = new Color(0.6f, 0.6f, 0.6f, 1);
        }

        if (num < _winningPrizes.Count)
        {
            TreasurePrize winningPrize = _winningPrizes[num];
            FCSoundClip sound = AudioPlayer.instance._globalAudio.GetSoundForPrize(winningPrize._type);

            if (sound._audioClip != null)
            {
                if (winningPrize._type != TreasurePrizeType.CoinVariableAmount) // this will be played by coin adding animation (CoinBurstAnim.cs)
                    AudioPlayer.instance.PlaySoundEffect(sound);
            }
        }

        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// Shows the next level number, one above `_expLevel`; a stored level of 4 shows "LEVEL 5".
    /// </summary>
    void UpdateText()
    {
        if (_levelLabel != null)
        {
            _levelLabel.text = "LEVEL " + (Brain.instance._xp._expLevel+1).ToString();
        }
    }

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static LevelUpAnimationNew _instance;

    /// <summary>
    /// Outside the picking state, the accept button acts as a tap. During picking, it opens
    /// unopened chests in array order until the pick count is reached, and the last forced pick
    /// starts ShowAllPrizes the same way a normal tap does.
    /// </summary>
    public void GUIAcceptButtonClicked()
    {
        if (_state != State.PrizePick)
        {
            _userClicked = true;
            return;
        }

        // force pick chests
        foreach (TreasureChestButton chest in _chests)
        {
            if (!chest._wasPicked && _numChestsPicked < _model._numOfPrizesToPick)
            {
                ChestButtonClicked(chest);
            }
        }
    }

    public void GUIUserClicked()
    {
        _userClicked = true;
    }

    enum State
    {
        Default,
        WaitingToStart,
        StarsMovingToCenter,
        LabelAnimation,
        PrizeAnimation,
        PrizePick,
        PrizeShowAll,
        PrizeResult
    }

    /// <summary>
    /// Marks the model slot as picked, starts the reveal, and moves the prize object onto its view.
    /// After one second the view is attached to the prize and the prize is granted. The award
    /// counter that ShowAllPrizes waits on is raised 0.1 s after that.
    /// </summary>
    IEnumerator ShowAndGivePrize(int i, TreasureChestButton chestButton)
    {
        TreasurePrizeWeight p = _model._prizesToGive[i];
        p._wasPicked = true;

        StartCoroutine(ShowPrize(i, chestButton._t));
        _winningPrizes[i].transform.position = _prizeViews[i].transform.position;

        yield return new WaitForSeconds(1f);

        TreasurePrize prize = _winningPrizes[i];
        TreasurePrizeAnimator prizeView = _prizeViews[i];

        prize._view = prizeView;

        prize.GivePrize(null, SyncType.View);

        yield return new WaitForSeconds(0.1f);
        _prizesAwarded++;
    }
}

/*
 * Full-screen leaderboard window that lists rows under two headings, "TOP PRIZES" and "ALL
 * PRIZES". After the window shows, it uses ranks given through SetData or polls
 * TournamentDataManager until leaderboard ranks appear. It then swaps the loading section for the
 * loaded one and adds one TournamentRankSlot per rank to the content panel. Closing clears the
 * manager's ranks, so the next opening waits for fresh data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TournamentRankingScreen : FullScreenWindow
{
    public static TournamentRankingScreen instance;

    public TextBoxProxy _myWinnings;
    public TextBoxProxy _myPoints;
    public TextBoxProxy _numSpins;
    public TextBoxProxy _avgBet;
    public TextBoxProxy _bonusGamesWon;
    public TextBoxProxy _nextPayout;

    public RectTransform _contentPanel;

    public TextBoxProxy _titleSlot;

    public TournamentRankSlot _rankSlot;

    [HideInInspector]
    public List<TournamentRankSlot> _topSlots;
    [HideInInspector]
    public List<TournamentRankSlot> _allSlots;

    public LeaderboardRank[] _playerData;

    public int _numTopSlots;
    public int _numAllSlots;

    public GameObject _loadingSection;
    public TextBoxProxy _loadingText;
    public GameObject _loadedSection;

    public override void Start()
    {
        instance = this;
        _topSlots = new List<TournamentRankSlot>();
        _allSlots = new List<TournamentRankSlot>();

        // The loading section stays visible until Initialize swaps it for the loaded section.
        _loadingSection.gameObject.SetActive(true);
        _loadedSection.gameObject.SetActive(false);

        // Need this so animations show.
        base.Start();
        DoneLoading();
    }

    protected override void AfterShow()
    {
        // Ranks supplied before showing skip the wait; otherwise a coroutine polls for them.
        if (_playerData == null)
        {
            StartCoroutine(SetDataCor());
        }
        else
        {
            Initialize();
        }
    }

    private void Initialize()
    {
        _loadingSection.gameObject.SetActive(false);
        _loadedSection.gameObject.SetActive(true);

        // The sections are swapped before this check, so with no ranks the loaded section shows
        // without rows.
        if (_playerData == null || _playerData.Length == 0)
        {
            FC.Debug.LogError("NO LEADERBOARD RANKING DATA IN TOURNAMENT RANKING SCREEN!");
            return;
        }

        CreateTitleSlot("TOP PRIZES");

        // Indices 0 to _numTopSlots - 1 go under the first heading and the next _numAllSlots under
        // the second, with bounds checks stopping early. Example: _numTopSlots 3, _numAllSlots 10
        // and 5 ranks give 3 top rows and 2 rows, indices 3 and 4, under the second heading.
        for (int i = 0; i < _numTopSlots; ++i)
        {
            if (i < _playerData.Length)
            {
                _topSlots.Add(CreateSlot(_playerData[i]));
            }
        }

        CreateTitleSlot("ALL PRIZES");

        for (int i = _numTopSlots; i < _numAllSlots + _numTopSlots; ++i)
        {
            if (i < _playerData.Length)
            {
                _allSlots.Add(CreateSlot(_playerData[i]));
            }
        }

    }

    public void SetData(LeaderboardRank[] ranks)
    {
        _playerData = ranks;
    }

    private IEnumerator SetDataCor()
    {
        System.DateTime startTime = System.DateTime.Now;
        bool changedText = false;

        // Checks once per frame; after the wait time passes only the loading text changes, once,
        // and polling goes on until ranks arrive.
        while (TournamentDataManager.instance._leaderboardRanks == null)
        {
            yield return 1;

            if (!changedText 
              && (startTime.AddSeconds(TournamentDataManager.NUM_SECONDS_WAIT_FOR_DATA) < System.DateTime.Now))
            {
                _loadingText.text = TournamentDataManager.REQUEST_TIMEOUT_TEXT;
                changedText = true;
            }
        }

        SetData(TournamentDataManager.instance._leaderboardRanks);
        Initialize();
    }

    TournamentRankSlot CreateSlot(LeaderboardRank data)
    {
        TournamentRankSlot temp = Instantiate(_rankSlot);
        temp.SetData(data);

        // Passing false keeps the prefab's local layout under the panel.
        temp.transform.SetParent(_contentPanel.transform, false);

        return temp;
    }

    void CreateTitleSlot(string title)
    {
        TextBoxProxy temp = Instantiate(_titleSlot);
        temp.text = title;

        temp.transform.SetParent(_contentPanel.transform, false);
    }

    protected override void BeforeClose()
    {
        // Clearing this makes the next SetDataCor wait for a new leaderboard.
        TournamentDataManager.instance._leaderboardRanks = null;
        base.BeforeClose();
    }
}

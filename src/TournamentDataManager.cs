/*
 * Tracks the player's part in slot tournaments. It loads the tournament list from the server and
 * joins a live one that fits the current theme. It gathers points and bets locally and sends them
 * to the server in batches. Update runs every fifth frame and drives all the timers: flushing
 * pending points after a short delay, forcing periodic resends, posting final scores for ended
 * tournaments, offering unclaimed results and refreshing the list. Score, bet, rank, end time and
 * statistics are kept in dictionaries keyed by tournament key, while the active tournament and its
 * leaderboard live in a model created in Awake. Server callbacks write back into these and first
 * check that the response key still matches the active tournament.
 */
using FC;
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = FC.Debug;


/// <summary>
/// Single scene component. Awake has to run before anything reads the static _data, because that
/// getter goes through instance.
/// </summary>
public class TournamentDataManager : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so if several copies exist the one that woke last is the one used.
    /// </summary>
    public static TournamentDataManager instance;
    public static string REQUEST_TIMEOUT_TEXT = "Your request is taking longer than expected.  \n\nYou can continue to wait or close this window and try again later.";
    public static int NUM_SECONDS_WAIT_FOR_DATA = 5;
    public static int LEVEL_TO_JOIN = 4;
    /// <summary>
    /// The active tournament, or null. The getter checks the whole instance/model chain, but the
    /// setter does not, so it needs instance and its model to exist.
    /// </summary>
    public static Tournament _data
    {
        get
        {
            if (TournamentDataManager.instance != null && TournamentDataManager.instance._model != null && TournamentDataManager.instance._model._data != null)
            {
                return TournamentDataManager.instance._model._data;
            }
            return null;
        }
        set
        {
            TournamentDataManager.instance._model._data = value;
        }
    }

    /// <summary>
    /// Tournaments left after the last successful GotTournaments filter. It stays null until the
    /// first load succeeds and is not replaced when a load finds nothing valid.
    /// </summary>
    public Tournament[] _tournaments;
    /// <summary>
    /// Invoked with the filtered array after every load that finds at least one valid tournament.
    /// </summary>
    public Action<Tournament[]> TournamentsUpdated;
    /// <summary>
    /// The player's own row from the latest accepted score response. TournamentScoreResponse and
    /// AddPointsToModel overwrite its score with the local total, and its rank is already 1-based.
    /// </summary>
    public LeaderboardRank _currentPlayerRank;
    /// <summary>
    /// Forwards to the model. ShowRankingScreen sets it to null before each request, so readers see
    /// null until the ranks arrive.
    /// </summary>
    public LeaderboardRank[] _leaderboardRanks
    {
        get
        {
            return this._model._leaderboardRanks;
        }
        set
        {
            this._model._leaderboardRanks = value;
        }
    }
    public LeaderboardResponse _response;
    /// <summary>
    /// Set when a load returns no tournament valid for this game. Update then reloads once the 15
    /// second gap has passed.
    /// </summary>
    public bool _needTournamentsRefresh;
    /// <summary>
    /// While true, regular score responses are discarded. PostFinalScore() sets it and
    /// FinalTournamentScoreResponse clears it.
    /// </summary>
    public bool _awaitingFinalResponse;
    public bool _endedTournament;
    public DateTime _lastTimeShownFacebookConnectDialog;
    /// <summary>
    /// Confirmed score per tournament key, without pending points. PostTournamentScore folds the
    /// pending points in and rounds the result.
    /// </summary>
    public Dictionary<string, double> _keyToScore = new Dictionary<string, double>();
    /// <summary>
    /// Three states: 1 means the next load is timed and treated as first, 0 means the first load is
    /// in flight and server values overwrite local ones, and -1 means a load has finished and local
    /// values overwrite server ones.
    /// </summary>
    private int _firstTournamentLoad = 1;
    public Dictionary<string, double> _keyToBetAmount = new Dictionary<string, double>();
    public Dictionary<string, long> _keyToRank = new Dictionary<string, long>();
    /// <summary>
    /// Local end time of each tournament the player has scored in. Update keeps posting final
    /// scores for these after they end and drops them four minutes later, and SecondsUntilNotif
    /// reads the nearest one.
    /// </summary>
    public Dictionary<string, DateTime> _keyToEndTime = new Dictionary<string, DateTime>();
    public Dictionary<string, TournamentStatistic> _keyToTournamentStatistic = new Dictionary<string, TournamentStatistic>();
    /// <summary>
    /// Final results waiting to be shown. Entries are only removed through
    /// RemoveTournamentFromCheckingList, so TryShowTournamentResults can offer the same result many
    /// times.
    /// </summary>
    private Dictionary<string, TournamentUserScore> _unclaimedTournamentResults = new Dictionary<string, TournamentUserScore>();
    /// <summary>
    /// Progressive gift responses per key. While an entry exists, later responses carrying a gift
    /// do not replace it.
    /// </summary>
    private Dictionary<string, ProgressiveTournamentResponse> _progressiveWins = new Dictionary<string, ProgressiveTournamentResponse>();
    /// <summary>
    /// Points earned since the last post. This is a single counter, not keyed, so it always counts
    /// toward whichever tournament is active when it is flushed.
    /// </summary>
    public double _pendingPoints;
    public double _pendingBet;
    /// <summary>
    /// Score shown in the UI. It changes through AddPointsToView and SetPointsInView, separately
    /// from the model totals.
    /// </summary>
    public double _displayedPoints;
    private float _firstTournamentLoadTime;
    private float _waitingTime;
    private bool _newResponse;
    private bool _downloadingRanks;
    private DateTime _lastRankRequestTime;
    private bool _waiting;
    private int _secondsBetweenScoreUpdates;
    /// <summary>
    /// Seconds between the first pending point and the flush, so several spins go out in one post.
    /// </summary>
    private float _waitTimeAfterFirstScore;
    private bool _sendingForTournamentScores;
    /// <summary>
    /// Time.time at which the next end-time scan may run. It starts at 0, so the first eligible
    /// Update scans.
    /// </summary>
    private float _checkTournamentEndForGiftsTime;

    //Tournament Data Manager knows for sure that a tournament is active
    private bool _tournamentActive;
    private float _lastUpdatedUiTime;
    /// <summary>
    /// When the last score went out. Update forces a resend once _forceUpdateTime seconds have
    /// passed since then.
    /// </summary>
    private double _lastSentScoreTime;
    /// <summary>
    /// Seconds between forced resends: 37 normally, and 5 once SetTournamentEndingMode finds the
    /// player in the top share.
    /// </summary>
    private float _forceUpdateTime;
    /// <summary>
    /// Armed by the first SetTournamentEndingMode call and evaluated on the next score response.
    /// </summary>
    private bool _tournamentEndingMode;
    private float _tryShowTournamentResultsScreenTime;

    private TournamentDataManagerModel _model;
    private Brain _brain;
    public bool _joinedFromTournamentLobby;
    public string _tournamentRankKey;
    public string _getPayoutsKey;
    /// <summary>
    /// 0 means payouts have not been requested yet, a positive value is the Unix time of the first
    /// request, and -1 means its load time has already been reported.
    /// </summary>
    private double _firstPayoutTime;

    public Action<TournamentPayoutLevel[]> OnPayoutsUpdated;
    /// <summary>
    /// Time.time when the final score was posted; 0 means there is no pending load-time report.
    /// </summary>
    private float _finalScoreTime;

    public TournamentUserScore[] _tournamentHistory
    {
        get
        {
            return this._model._tournamentHistory;
        }
    }

    public TournamentUserScore _finalUserScore
    {
        get
        {
            return this._model._finalUserScore;
        }
    }

    /// <summary>
    /// Resets the counters and creates a fresh model. _lastSentScore starts at -1 so the first real
    /// post always counts as changed.
    /// </summary>
    private void Init(Brain brain)
    {
        this._brain = brain;
        this._pendingPoints = 0;
        this._displayedPoints = 0;
        this._model = new TournamentDataManagerModel();
        this._newResponse = false;
        this._waiting = false;
        this._waitTimeAfterFirstScore = 2.5f;
        this._tryShowTournamentResultsScreenTime = 5;
        this._response = null;
        this._model._lastSentScore = -1;
        this._checkTournamentEndForGiftsTime = 0;
        this._forceUpdateTime = 37;
        this._tournamentEndingMode = false;
        this._lastTimeShownFacebookConnectDialog = DateTime.MinValue;
    }

    /// <summary>
    /// Registers the singleton before Init so the static _data can reach the model, then adds a
    /// JackpotCounterManager to the same GameObject.
    /// </summary>
    private void Awake()
    {
        instance = this;
        this.Init(Brain.instance);
        this._model.name = base.gameObject.name;
        base.gameObject.AddComponent<JackpotCounterManager>();
    }

    /// <summary>
    /// Frame-driven scheduler for posting scores, refreshing the UI, finalizing tournaments,
    /// showing results and reloading the list.
    /// </summary>
    void Update()
    {
        // Runs only every fifth frame, and only once the game is fully loaded and the gift manager
        // is ready, so every timer below is checked at that rate.
        if (Brain.FullyLoaded && Time.frameCount % 5 == 0 && FreeGiftManager.Ready)
        {
            if (this._tournamentActive)
            {
                // The first check that finds pending points or bet arms a timer; points keep
                // piling up and go out in one post when it expires. With a 2.5 s delay, spins at
                // t=10.0 and t=11.0 are posted together at the first check after t=12.5.
                if (this._pendingPoints > 0 || this._pendingBet > 0)
                {
                    if (!this._waiting)
                    {
                        this._waiting = true;
                        this._waitingTime = Time.time + this._waitTimeAfterFirstScore;
                    }
                    else
                    {
                        if (Time.time > this._waitingTime)
                        {
                            this.PostScore();
                            this._waiting = false;
                        }
                    }
                }
                else
                {
                    // With nothing pending, the same score is resent every _forceUpdateTime
                    // seconds, which brings back a fresh leaderboard response.
                    if (this._lastSentScoreTime + this._forceUpdateTime < Time.time)
                    {
                        this.PostScore(false, true);
                    }
                }

                // UI updates from a new response happen at most once every 1.5 seconds, and never
                // while SpewManager reports tournament points still flying.
                if (this._newResponse && this._lastUpdatedUiTime + 1.5f < Time.time && !SpewManager.instance.TournamentPointsFlying())
                {
                    this._newResponse = false;
                    this._lastUpdatedUiTime = Time.time;
                    if (TournamentGameUiFCE.instance != null)
                    {
                        TournamentGameUiFCE.instance.UpdateUi(this._response);
                    }
                }
            }
            else
            {
                // With no active tournament, each pass tries to join one.
                this.PotentiallyStartTournament();
            }

            // The 10 second timer only moves forward inside the Count > 0 branch, so with no
            // tracked tournaments this check passes on every run.
            if (Time.time >= this._checkTournamentEndForGiftsTime)
            {
                if (this._keyToEndTime.Count > 0)
                {
                    this._checkTournamentEndForGiftsTime = Time.time + 10;
                    DateTime now = DateTime.UtcNow.ToLocalTime();
                    HashSet<string> tournamentsToRemove = null;
                    foreach (KeyValuePair<string, DateTime> kvp in this._keyToEndTime)
                    {
                        // Minutes since the tournament ended; a negative value means it is still
                        // running. From 0 to 4 minutes after the end, a final score is posted on
                        // each 10 second scan, about 24 tries in total, until a final response
                        // removes the key.
                        double minutes = now.Subtract(kvp.Value).TotalMinutes;
                        if (minutes >= 4)
                        {
                            if (tournamentsToRemove == null)
                            {
                                tournamentsToRemove = new HashSet<string>();
                            }
                            tournamentsToRemove.Add(kvp.Key);
                        }
                        else if (minutes >= 0)
                        {
                            // Both indexers throw if the key has no score or bet entry.
                            // GotTournaments and PostTournamentScore create these entries.
                            this.PostFinalScore(this.FinalTournamentScoreReponseTournamentOver, kvp.Key, this._keyToScore[kvp.Key], this._keyToBetAmount[kvp.Key]);
                        }
                    }
                    // Keys are removed after the loop because changing a Dictionary while
                    // enumerating it throws.
                    if (tournamentsToRemove != null)
                    {
                        foreach (string key in tournamentsToRemove)
                        {
                            this._keyToEndTime.Remove(key);
                        }
                    }
                }
            }

            // Unclaimed results are offered again every 5 seconds.
            if (this._tryShowTournamentResultsScreenTime < Time.time)
            {
                this._tryShowTournamentResultsScreenTime = Time.time + 5;
                this.TryShowTournamentResults();
            }

            // Whichever branch matches, the list is reloaded only when the last refresh is more
            // than 15 seconds old. LoadTournaments stamps the time before the request goes out, so
            // reloads happen at most every 15 seconds.
            if (this._needTournamentsRefresh && this._model._timeLastTournamentRefresh.AddSeconds(15) < DateTime.Now)
            {
                this.LoadTournaments(false);
            }
            else if (this._model._timeLastTournamentRefresh.AddSeconds(15) < DateTime.Now && this._tournamentEndingMode)
            {
                this.LoadTournaments(false);
            }
            else if (this._model._timeLastTournamentRefresh.AddSeconds(15) < DateTime.Now)
            {
                this.LoadTournaments(false);
            }
        }
    }

    /// <summary>
    /// Confirmed score of the active tournament, or 0 when its key is unknown. It needs
    /// _model._data to be set.
    /// </summary>
    private double GetCurrentScore()
    {
        double currentScore = 0;
        this._keyToScore.TryGetValue(_model._data.key, out currentScore);
        return currentScore;
    }

    /// <summary>
    /// Confirmed plus pending points. For example, 1200 confirmed and 300 pending gives 1500.
    /// </summary>
    public double GetTournamentPointsModel()
    {
        return (this.GetCurrentScore() + this._pendingPoints);
    }

    /// <summary>
    /// Rank from the last accepted response, which is 1-based after TournamentScoreResponse
    /// increments it; 0 when there is none.
    /// </summary>
    public long GetCurrentPlayerRank()
    {
        if (this._currentPlayerRank != null)
        {
            return this._currentPlayerRank.r;
        }
        return 0;
    }

    /// <summary>
    /// Adds to the pending counter and copies the new total into the player's leaderboard row. For
    /// example, with 1200 confirmed, 300 pending and 50 added, the row score becomes 1550; with
    /// updateUI set, the view jumps straight to that total.
    /// </summary>
    public void AddPointsToModel(double points, bool updateUI = false)
    {
        if (this._model._data == null)
        {
            Debug.LogError("Not adding points to a tournament that doesn't exist!");
            return;
        }
        this._pendingPoints += points;
        double currentScore = this.GetCurrentScore() ;
        currentScore += this._pendingPoints;
        if (this._currentPlayerRank != null)
        {
            this._currentPlayerRank.s = currentScore;
        }
        if (updateUI)
        {
            this.SetPointsInView(currentScore);
        }
    }

    /// <summary>
    /// Moves only the displayed total, not the model, so the view can lag behind during animations;
    /// SetPointsInView brings it back in line.
    /// </summary>
    public void AddPointsToView(double points)
    {
        if (_data != null)
        {
            _displayedPoints += points;
            Debug.Log(string.Format("TV2: TDM.AddPointsToView added({0:N0}) total({1:N0}) " + _data.key, points, _displayedPoints));
            if (TournamentGameUiFCE.instance != null)
            {
                TournamentGameUiFCE.instance.UpdatePlayerScore(_displayedPoints);
            }
        }
    }

    public void SetPointsInView(double points)
    {
        Debug.Log("TV2: Set points in view: " + points.ToString("N0"));
        this._displayedPoints = points;
        if (TournamentGameUiFCE.instance != null)
        {
            TournamentGameUiFCE.instance.UpdatePlayerScore(_displayedPoints);
        }
    }

    /// <summary>
    /// Stored bet plus pending bet for the active tournament. It returns 0, ignoring the pending
    /// bet, when there is no active tournament or no bet entry.
    /// </summary>
    private double GetBetScore()
    {
        double score = 0;
        if (this._model._data != null && this._keyToBetAmount.ContainsKey(this._model._data.key))
        {
            score = this._keyToBetAmount[this._model._data.key] + this._pendingBet;
        }
        return score;
    }

    /// <summary>
    /// The pending bet is moved into _keyToBetAmount by the next PostTournamentScore.
    /// </summary>
    public void AddBetScore(double bet)
    {
        this._pendingBet += bet;
        Debug.Log("TV2: AddingBet: " + bet + " Total Pending: " + this._pendingBet);
    }

    /// <summary>
    /// Linear search of the loaded list; returns -1 when the key is absent. It needs _tournaments
    /// to be loaded.
    /// </summary>
    public double GetPrizePool(string key)
    {
        Tournament[] ts = this._tournaments;
        for (int i = 0; i < ts.Length; i++)
        {
            Tournament t = ts[i];
            if (t.key == key)
            {
                return t.prizePool;
            }
        }
        return -1;
    }

    /// <summary>
    /// Updates score and bet on the stored statistic object itself before returning it. The single
    /// pending-points counter is added whatever the key, and both score and bet entries must exist
    /// for the key.
    /// </summary>
    public TournamentStatistic GetTournamentStatistic(string key)
    {
        if (this._keyToTournamentStatistic.ContainsKey(key))
        {
            TournamentStatistic stats = this._keyToTournamentStatistic[key];
            stats.score = this._keyToScore[key] + this._pendingPoints;
            stats.totalBet = _keyToBetAmount[key];
            return stats;
        }
        return null;
    }

    /// <summary>
    /// These counters only move while there is an active tournament; CreateTournamentStatistic
    /// makes sure its entry exists.
    /// </summary>
    public void AddSpin()
    {
        if (this.CreateTournamentStatistic())
        {
            this._keyToTournamentStatistic[this._model._data.key].numSpins++;
        }
    }

    public void AddBigWin()
    {
        if (this.CreateTournamentStatistic())
        {
            this._keyToTournamentStatistic[this._model._data.key].numBigWins++;
        }
    }

    public void AddBonusGameDiamonds(double diamonds)
    {
        if (this.CreateTournamentStatistic())
        {
            this._keyToTournamentStatistic[this._model._data.key].bonusGameDiamonds += diamonds;
        }
    }

    /// <summary>
    /// Adds a zeroed statistic for the active key when it is missing. It returns false only when no
    /// tournament is active.
    /// </summary>
    public bool CreateTournamentStatistic()
    {
        if (this._model._data == null)
        {
            Debug.LogError("No data when trying to add a tournament statistic!");
            return false;
        }
        if (!this._keyToTournamentStatistic.ContainsKey(this._model._data.key))
        {
            TournamentStatistic tourneyStats = new TournamentStatistic();
            tourneyStats.bonusGameDiamonds = 0;
            tourneyStats.numBigWins = 0;
            tourneyStats.numSpins = 0;
            tourneyStats.totalBet = 0;
            tourneyStats.score = 0;
            this._keyToTournamentStatistic.Add(this._model._data.key, tourneyStats);
        }
        return true;
    }

    /// <summary>
    /// Merges server results, keeping any existing entry when a key appears twice.
    /// </summary>
    public void TournamentGiftsReceived(Dictionary<string, TournamentUserScore> dict)
    {
        foreach (KeyValuePair<string, TournamentUserScore> kvp in dict)
        {
            if (!this._unclaimedTournamentResults.ContainsKey(kvp.Key))
            {
                this._unclaimedTournamentResults.Add(kvp.Key, kvp.Value);
            }
        }
    }

    /// <summary>
    /// Drops a result after it has been handled. With the flag set, it also stops Update from
    /// posting final scores for that key.
    /// </summary>
    public void RemoveTournamentFromCheckingList(string key, bool removeKeyToEndDate = false)
    {
        if (removeKeyToEndDate && this._keyToEndTime.ContainsKey(key))
        {
            this._keyToEndTime.Remove(key);
        }
        if (this._unclaimedTournamentResults.ContainsKey(key))
        {
            this._unclaimedTournamentResults.Remove(key);
        }
    }

    /// <summary>
    /// Offers the first unclaimed result whose gifts pass the checks and returns true when a screen
    /// is shown. Shown entries stay in the dictionary.
    /// </summary>
    public bool TryShowTournamentResults()
    {
        if (this._unclaimedTournamentResults != null && this._unclaimedTournamentResults.Count > 0)
        {
            // The reason is not reset between entries, so once one result sets it to
            // free_gift_manager, later entries in the same pass carry that reason too.
            TrackingEventSub5 reason = TrackingEventSub5.background_update;
            foreach (KeyValuePair<string, TournamentUserScore> kvp in this._unclaimedTournamentResults)
            {
                List<FreeGifts> gifts = kvp.Value.giftList;
                bool allGiftsAreClaimable = true;
                // Non-final entries are logged and skipped but stay in the dictionary.
                if (!kvp.Value.final)
                {
                    Debug.LogError("Server sent back a tournament gift that isn't final! : " + kvp.Value.ToString());
                }
                else
                {
                    // A result with no XP or coin prize has its gifts completed at once, and the
                    // screen is still shown.
                    if (((kvp.Value.xpPrize == 0) && (kvp.Value.coinPrize == 0)))
                    {
                        if (gifts != null && gifts.Count > 0)
                        {
                            for (int i = 0; i < gifts.Count; i++)
                            {
                                FreeGifts gift = gifts[i];
                                if (gift != null)
                                {
                                    gift.ClaimGiftComplete(true);
                                }
                            }
                        }
                    }
                    else if (gifts != null && gifts.Count > 0)
                    {
                        reason = TrackingEventSub5.free_gift_manager;
                        for (int i = 0; i < gifts.Count; i++)
                        {
                            if (!FreeGiftManager.instance.IsGiftClaimable(gifts[i], true))
                            {
                                Debug.LogError("GIFT IS NOT CLAIMABLE");
                                allGiftsAreClaimable = false;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(kvp.Value.gifts))
                    {
                        // A serialized gift string has to hold exactly two gifts, and one
                        // claimable gift is enough to show the screen.
                        FreeGiftResponse freeGifts = kvp.Value.ParseGifts();
                        if (freeGifts.freeGifts.Count == 2)
                        {
                            allGiftsAreClaimable = false;
                            for (int i = 0; i < 2; i++)
                            {
                                if (freeGifts.freeGifts[i] != null && FreeGiftManager.instance.IsGiftClaimable(freeGifts.freeGifts[i], false))
                                {
                                    allGiftsAreClaimable = true;
                                }
                            }
                        }
                        else
                        {
                            allGiftsAreClaimable = false;
                            Debug.LogError("Gift response has incorrect length");
                        }
                    }
                    else
                    {
                        allGiftsAreClaimable = false;
                        Debug.LogError("GIFTS ARE BAD");
                    }
                    if (!allGiftsAreClaimable)
                    {
                        Debug.LogError("This should never, ever happen in TryShowTournamentResults!");
                    }
                    else
                    {
                        // When the screen refuses, the loop stops and the remaining results wait
                        // for the next 5 second try.
                        bool success = UiManager.instance.ShowTournamentResultsScreen(kvp.Value, reason);
                        if (success)
                        {
                            return true;
                        }
                        else
                        {
                            //exit out of the for loop
                            break;
                        }
                    }
                }
            }
            return false;
        }


        return false;
    }

    /// <summary>
    /// Null until payouts arrive for the active key, and again after EndTournament.
    /// </summary>
    public TournamentPayoutLevel[] GetPayouts()
    {
        return this._model._payouts;
    }

    /// <summary>
    /// Throttled to one request per 15 seconds. The requested key is recorded so PayoutsReturned
    /// can ignore answers for a tournament that is no longer active.
    /// </summary>
    public void GetPayoutForTournament()
    {
        if (this._model._data == null)
        {
            Debug.LogError("No data object in GetPayoutForTournament!");
            return;
        }
        if (this._model._timeLastPayoutsSent.AddSeconds(15) < DateTime.Now)
        {
            this._getPayoutsKey = this._model._data.key;
            this._model._timeLastPayoutsSent = DateTime.Now;
            if (_firstPayoutTime == 0)
            {
                _firstPayoutTime = HelperMethods.ConvertToUnixTimestamp(DateTime.Now);
            }
            RemoteSaves.instance.GetPayoutWithKeyForTournament(this.PayoutsReturned, this._model._data.key);
        }
    }

    /// <summary>
    /// The load time is reported once. Payouts are dropped if the active tournament changed while
    /// the request was in flight.
    /// </summary>
    private void PayoutsReturned(TournamentPayoutLevel[] payouts)
    {
        if (_firstPayoutTime > 0)
        {
            double loadTime = HelperMethods.ConvertToUnixTimestamp(DateTime.Now) - _firstPayoutTime;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.dialog,
                sub2 = TrackingEventSub2.top_bar,
                sub5 = TrackingEventSub5.tournament_load_time.ToString(),
                cnt = 1,
                val = loadTime
            }, true);
            _firstPayoutTime = -1;
        }
        if (this._model._data == null || this._model._data.key != this._getPayoutsKey)
        {
            Debug.Log("Payouts returned but not updating");
            return;
        }
        this._model._payouts = payouts;
        if (this.OnPayoutsUpdated != null)
        {
            this.OnPayoutsUpdated(payouts);
        }

    }

    /// <summary>
    /// A repeat call is ignored while a download started less than a minute ago; after that, a new
    /// request is allowed even if the earlier one never returned. An empty key or an unknown rank
    /// is taken from the active tournament, which must then exist.
    /// </summary>
    public void ShowRankingScreen(string key = "", bool avoidCache = false, int playerRank = -1)
    {
        if (this._downloadingRanks)
        {
            if (this._lastRankRequestTime > DateTime.Now.AddMinutes(-1))
            {
                return;
            }
        }
        this._leaderboardRanks = null;
        Debug.Log("SHOWING THE TOURNAMENT RANKING SCREEN");
        if (string.IsNullOrEmpty(key))
        {
            key = this._model._data.key;
        }
        if (playerRank == -1)
        {
            if (this._currentPlayerRank != null)
            {
                playerRank = (int)this._currentPlayerRank.r;
            }
            else
            {
                playerRank = (int)this._model._data.yourRank;
            }
        }
        UiManager.instance.ShowTournamentRankingScreen(avoidCache);
        this._tournamentRankKey = key;
        this._lastRankRequestTime = DateTime.Now;
        this._downloadingRanks = true;
        int num_above = 3;
        int num_below = 3;
        // Near the top, fewer rows exist above the player, so the rows below grow to fill ten rows
        // including the player. Rank 1 gives 1 above and 8 below; rank 5 keeps 3 and 3.
        if (playerRank < 3)
        {
            num_above = playerRank;
            num_below = 10 - num_above - 1;
        }
        // The callback gives the ranks to the model and clears the download flag so the next
        // request is not blocked.
        RemoteSaves.instance.GetResultsForTournament(delegate(LeaderboardRank[] ranks)
        {
            Debug.Log("TOURNAMENT RANKS RECEIVED");

            this._model.GotTournamentRanks(ranks);
            this._downloadingRanks = false;
            return;
        }, key, num_above, num_below);
    }

    /// <summary>
    /// Stores the history even when it is null or empty.
    /// </summary>
    private void TournamentScoresReturned(TournamentUserScore[] scores)
    {
        this._sendingForTournamentScores = false;
        if (scores == null || scores.Length <= 0)
        {
            Debug.LogWarning("No tournament scores returned!");
        }
        this._model._tournamentHistory = scores;
    }

    /// <summary>
    /// Sends the stored score and bet for the tournament just joined, which needs GotTournaments to
    /// have created its key. Storing _lastSentScore means an unchanged score is not sent again by
    /// the next regular post.
    /// </summary>
    public void PostFirstScore()
    {
        if (this._model == null || this._model._data == null || string.IsNullOrEmpty(this._model._data.key))
        {
            return;
        }
        if (this._keyToScore == null || !this._keyToScore.ContainsKey(this._model._data.key))
        {
            Debug.LogError("NO KEY FOUND IN TOURNAMENT DATA MANAGER! " + this._model._data.ToString());
            return;
        }
        Debug.Log("PostFirstScore: Sending first score");

        this.CreateTournamentStatistic();
        this._model._lastSentScore = this._keyToScore[this._model._data.key];
        this._lastSentScoreTime = HelperMethods.ConvertToUnixTimestamp(DateTime.Now);
        double bet = 0;
        this._keyToBetAmount.TryGetValue(this._model._data.key, out bet);
        RemoteSaves.instance.PostTournamentScore(this.TournamentScoreResponse, this._model._data.key, this._keyToScore[this._model._data.key], bet, null);
    }

    /// <summary>
    /// Same as PostTournamentScore.
    /// </summary>
    public void PostScore(bool postFinalScore = false, bool forceSendSameScore = false)
    {
        PostTournamentScore(postFinalScore, forceSendSameScore);
    }

    /// <summary>
    /// Folds pending points into the stored score, updates the bet, and posts only when something
    /// changed or the caller forces it.
    /// </summary>
    public void PostTournamentScore(bool postFinalScore = false, bool forceSendSameScore = false)
    {
        if (this._keyToScore == null || this._model._data == null)
        {
            Debug.LogError("SendTournamentScore: bad");
            return;
        }
        double score = 0;
        if (!_keyToScore.ContainsKey(this._model._data.key))
        {
            _keyToScore.Add(this._model._data.key, 0);
        }
        score = this._keyToScore[this._model._data.key] + this._pendingPoints;
        // Rounds to the nearest whole number through float; for example, 1200 plus 37.6 pending
        // becomes 1238.
        score = Mathf.Round((float)score);
        this._keyToScore[this._model._data.key] = score;
        this._pendingPoints = 0;
        double bet = 0;
        // The pending bet is folded in only when the key has a bet entry; otherwise it stays
        // pending for a later post.
        if (!_keyToBetAmount.TryGetValue(this._model._data.key, out bet))
        {
            Debug.Log("TOURNAMENT KEY NOT FOUND FOR BET AMOUNT!" + this._model._data.key.ToString());
        }
        else
        {
            bet = bet + this._pendingBet;
            this._keyToBetAmount[this._model._data.key] = bet;
            this._pendingBet = 0;
        }
        // A positive score registers the tournament in _keyToEndTime, so Update finalizes it once
        // it ends.
        if (score > 0)
        {
            DataPersister.instance._log.playedTournament = true;
            if (!this._keyToEndTime.ContainsKey(this._model._data.key))
            {
                this._keyToEndTime.Add(this._model._data.key, this._model._data.endTime);
            }
        }
        Debug.LogWarning("PostScore: " + score);
        // An unchanged score and bet are not sent again unless this is the final post or a forced
        // resend.
        if (this._model._lastSentScore != score || this._model._lastSentBet != bet || postFinalScore || forceSendSameScore)
        {
            this._model._lastSentScore = score;
            this._model._lastSentBet = bet;
            this._lastSentScoreTime = Time.time;
            if (postFinalScore)
            {
                Debug.Log("POSTING THE FINAL SCORE: " + score.ToString());
                this._finalScoreTime = Time.time;

                this.PostFinalScore(this.FinalTournamentScoreResponse, this._model._data.key,  score,  bet);
            }
            else
            {
                // Progressive tournaments also get a callback that can carry a gift.
                Action<ProgressiveTournamentResponse> cb = null;
                if (this.ProgressiveTournamentActive())
                {
                    cb = this.ProgressiveTournamentResponseReturned;
                }

                RemoteSaves.instance.PostTournamentScore(this.TournamentScoreResponse, this._model._data.key, score, bet, cb);
            }
        }
    }

    /// <summary>
    /// Shared by the end-of-tournament path and the Update retries; the callback decides what
    /// happens to the response.
    /// </summary>
    private void PostFinalScore(Action<TournamentUserScore> cb, string key, double score, double totalBetAmount)
    {
        RemoteSaves.instance.PostTournamentScoreFinal(cb, key, score, totalBetAmount);
    }

    /// <summary>
    /// A final response removes the key from _keyToEndTime, which stops the retries, and stores or
    /// replaces the result for TryShowTournamentResults. A non-final response changes nothing, so
    /// the next scan tries again.
    /// </summary>
    private void FinalTournamentScoreReponseTournamentOver(TournamentUserScore response)
    {
        if (response.final)
        {
            if (this._keyToEndTime.ContainsKey(response.key))
            {
                this._keyToEndTime.Remove(response.key);
            }
            if (this._unclaimedTournamentResults.ContainsKey(response.key))
            {
                this._unclaimedTournamentResults[response.key] = response;
            }
            else
            {
                this._unclaimedTournamentResults.Add(response.key, response);
            }
        }
        else
        {
            Debug.Log("FINAL TOURNAMENT RESPONSE RETURNED BUT THE SHIT AINT FINAL " + response.key);
        }
    }

    /// <summary>
    /// Stores the final score, clears the waiting flag so regular responses are accepted again, and
    /// reports the load time once before the shared bookkeeping.
    /// </summary>
    private void FinalTournamentScoreResponse(TournamentUserScore response)
    {
        this._model._finalUserScore = response;
        this._awaitingFinalResponse = false;
        if (this._finalScoreTime > 0)
        {
            float loadTime = Time.time - this._finalScoreTime;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.dialog,
                sub2 = TrackingEventSub2.result,
                sub5 = TrackingEventSub5.tournament_load_time.ToString(),
                cnt = 1,
                val = loadTime
            }, true);
            this._finalScoreTime = 0;
        }
        this.FinalTournamentScoreReponseTournamentOver(response);
    }

    /// <summary>
    /// Stores the first gift response for the active key and removes the entry when a response
    /// carries no gift. It uses _data.key at arrival time, not the key that was posted.
    /// </summary>
    private void ProgressiveTournamentResponseReturned(ProgressiveTournamentResponse response)
    {
        if (response != null)
        {
            if (this._progressiveWins != null)
            {
                if (response.g != null)
                {
                    if (!this._progressiveWins.ContainsKey(_data.key))
                    {
                        FreeGifts gift = response.g;
                        this._progressiveWins.Add(_data.key, response);
                    }
                }
                else
                {
                    if (this._progressiveWins.ContainsKey(_data.key))
                    {
                        this._progressiveWins.Remove(_data.key);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Progressive response is null wtfuck");
        }
    }

    /// <summary>
    /// Returns true only when a gift was claimed, which happens only during an active progressive
    /// tournament.
    /// </summary>
    public bool HandleProgressiveWin()
    {
        bool claimedGift = false;
        if (!ProgressiveTournamentActive()) return false;

        if (this._progressiveWins != null && this._progressiveWins.Count > 0)
        {
            string keyToRemove = string.Empty;
            foreach (KeyValuePair<string, ProgressiveTournamentResponse> kvp in this._progressiveWins)
            {
                // An entry expires s seconds after t, compared in UTC. Only the last expired key
                // found is removed per call.
                if (kvp.Value.t.AddSeconds(kvp.Value.s) < DateTime.UtcNow)
                {
                    keyToRemove = kvp.Key;
                    continue;
                }
                // A win is paid only for the active tournament, only if the gift is not yet
                // claimed, and only when the last bet was at least the minimum. The loop stops at
                // the first payout.
                if (!kvp.Value.g.claimed && kvp.Key == _data.key && SlotMachine.instance._model._lastBetAmount >= _data.minBetAmount)
                {
                    FreeGifts gift = kvp.Value.g;
                    claimedGift = true;
                    FreeGiftManager.instance.ClaimFreeGift(gift);

                    //Give the actual coins and play spew audio.
                    Brain.instance._credits.AddCredits(gift.quantity, true, CreditBalanceModel.Giver.Normal, SlotMachine.instance._model._maxBetAmount);
                    SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew((double)gift.quantity, SlotMachine.instance._model._maxBetAmount));
                    JackpotCounterManager.instance.SetWin(_data.key, gift.quantity);

                    //Mark win as done
                    gift.ClaimGiftComplete(true);
                    break;
                }
            }
            if (keyToRemove != string.Empty)
            {
                this._progressiveWins.Remove(keyToRemove);
            }
        }
        return (claimedGift);
    }

    /// <summary>
    /// Validates a leaderboard response, merges the local score into the player's row and schedules
    /// a UI refresh.
    /// </summary>
    private void TournamentScoreResponse(LeaderboardResponse response)
    {
        // Empty responses, and any response arriving while a final score is awaited, are dropped.
        if (response == null || response.r == null || response.r.Count == 0 || this._awaitingFinalResponse)
        {
            string error = "Response is null";
            if (response == null)
            {
                error = "Response is null";
            }
            else if (response.r == null)
            {
                error = "response.r is null";
            }
            else if (response.r.Count == 0)
            {
                error = "response.r.Count is 0";
            }
            else if (this._awaitingFinalResponse)
            {
                error = "Waiting for final response";
            }

            Debug.Log("Bad tournament score response IN TDM! Error: " + error);
            return;
        }
        if (!this.IsTournamentKeyStillValid(response.k))
        {
            Debug.LogError("Tournament response does not match current tournament key! " + response.k);
            return;
        }
        List<LeaderboardRank> ranks = response.r;
        if (this._response != null)
        {
            for (int i = 0; i < ranks.Count; i++)
            {
                // A response whose own score is below the highest server score already seen is
                // older than one already applied, so it is thrown away.
                if (ranks[i].IsCurrentPlayer() && this._model._lastUpdateScore > ranks[i].s)
                {
                    Debug.Log("Old update came before the latest update! Throwing it away");
                    return;
                }
            }
        }
        this._model._data.numPlayers = response.c;
        this._model._data.prizePool = response.p;
        for (int j = 0; j < ranks.Count; j++)
        {
            // Server ranks are 0-based and become 1-based here, so every row, including rows from
            // other players, is incremented once.
            ranks[j].r++;
            if (!ranks[j].IsCurrentPlayer())
            {
                continue;
            }
            if (!string.IsNullOrEmpty(DataPersister.instance._FacebookUserId))
            {
                ranks[j].f = DataPersister.instance._FacebookUserId;
            }
            this._currentPlayerRank = ranks[j];
            // _lastUpdateScore keeps the server value for the ordering check, and the row then
            // shows the local total including pending points.
            this._model._lastUpdateScore = ranks[j].s;
            ranks[j].s = this._keyToScore[this._model._data.key] + this._pendingPoints;
        }
        for (int j = 0; j < ranks.Count; j++)
        {
            if (string.IsNullOrEmpty(ranks[j].f))
            {
                // Rows without a social id get a guest picture and, when nameless, a guest name
                // derived from their g value.
                ranks[j].guestPicture = TournamentDataManagerModel.GetGuestPictureName(ranks[j].g);
            }
            if (string.IsNullOrEmpty(ranks[j].n))
            {
                ranks[j].n = TournamentDataManagerModel.GetGuestName(ranks[j].g);
            }
        }
        // When ending mode is armed, this second call evaluates the player's standing.
        if (this._tournamentEndingMode)
        {
            this.SetTournamentEndingMode();
        }
        this._response = response;
        this._newResponse = true;
        // e is seconds remaining. The stored end time only moves when the new one is more than 10
        // seconds earlier: a stored 12:00:00 changes for 11:59:45 but not for 11:59:55.
        if (response.e > 0)
        {
            DateTime end_time = DateTime.UtcNow.AddSeconds(response.e).ToLocalTime();
            if (this._keyToEndTime.ContainsKey(_model._data.key))
            {
                if (end_time.AddSeconds(10) < this._keyToEndTime[_model._data.key])
                {
                    this._keyToEndTime[_model._data.key] = end_time;
                    TournamentGameUiFCE.instance.UpdateTime(end_time);
                }
            }
        }
    }

    /// <summary>
    /// Stamps the refresh time before the request. The request is flagged as first unless a load
    /// has already finished, and a first load moves the state from 1 to 0 and starts its timer.
    /// </summary>
    public void LoadTournaments(bool resetFirstLoad = false)
    {
        if (resetFirstLoad)
        {
            this._firstTournamentLoad = 1;
        }
        this._model._timeLastTournamentRefresh = DateTime.Now;
        RemoteSaves.instance.GetTournaments(this.GotTournaments, this._firstTournamentLoad != -1);
        if (this._firstTournamentLoad == 1)
        {
            this._firstTournamentLoadTime = Time.time;
            this._firstTournamentLoad = 0;
        }
    }

    /// <summary>
    /// Keeps the tournaments valid for this game. If none are left, it flags a refresh and keeps
    /// the previous list.
    /// </summary>
    public void GotTournaments(Tournament[] allTournaments)
    {
        this._needTournamentsRefresh = false;
        List<Tournament> tournamentList = new List<Tournament>();

        foreach (var tournament in allTournaments)
        {
            if (tournament.IsTournamentValidForGame())
            {
                tournamentList.Add(tournament);
            }
        }

        Tournament[] tournaments = tournamentList.ToArray();

        if (tournaments == null || tournaments.Length == 0)
        {
            this._needTournamentsRefresh = true;
            return;
        }
        if (_firstTournamentLoadTime > 0)
        {
            float loadTime = Time.time - _firstTournamentLoadTime;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.dialog,
                sub2 = TrackingEventSub2.lobby,
                sub5 = TrackingEventSub5.tournament_load_time.ToString(),
                cnt = 1,
                val = loadTime
            }, true);
            _firstTournamentLoadTime = -1;
        }
        for (int i = 0; i < tournaments.Length; i++)
        {
            Tournament t = tournaments[i];
            // On the first load, server score, bet and rank overwrite the local values, and
            // tournaments already scored in are registered for finalization.
            if (this._firstTournamentLoad == 0)
            {
                if (!this._keyToScore.ContainsKey(t.key))
                {
                    this._keyToScore.Add(t.key, t.yourScore);
                    if (t.yourScore > 0 && !this._keyToEndTime.ContainsKey(t.key))
                    {
                        this._keyToEndTime.Add(t.key, t.endTime);
                    }
                }
                else
                {
                    this._keyToScore[t.key] = t.yourScore;
                }
                if (!this._keyToBetAmount.ContainsKey(t.key))
                {
                    this._keyToBetAmount.Add(t.key, t.yourBet);
                }
                else
                {
                    this._keyToBetAmount[t.key] = t.yourBet;
                }
                if (!this._keyToRank.ContainsKey(t.key))
                {
                    this._keyToRank.Add(t.key, t.yourRank);
                }
                else
                {
                    this._keyToRank[t.key] = t.yourRank;
                }
            }
            else
            {
                // On later loads, local values overwrite the tournament objects. New keys start
                // with score 0, bet 0 and a rank equal to the player count.
                if (this._keyToScore.ContainsKey(t.key))
                {
                    t.yourScore = this._keyToScore[t.key];
                }
                else
                {
                    this._keyToScore.Add(t.key, 0);
                }
                if (this._keyToBetAmount.ContainsKey(t.key))
                {
                    t.yourBet = this._keyToBetAmount[t.key];
                }
                else
                {
                    this._keyToBetAmount.Add(t.key, 0);
                }
                if (this._keyToRank.ContainsKey(t.key))
                {
                    t.yourRank = this._keyToRank[t.key];
                }
                else
                {
                    this._keyToRank.Add(t.key, (long)t.numPlayers);
                }
            }
        }

        // From here on every load counts as a later load until DataLoaded or a reset asks for a
        // first load again.
        this._firstTournamentLoad = -1;

        //set tournament and refresh lobby if open
        this._tournaments = tournaments;
        if (this.TournamentsUpdated != null)
        {
            this.TournamentsUpdated(tournaments);
        }
    }

    /// <summary>
    /// Joins a tournament only while a slot machine with a theme config is open.
    /// </summary>
    public void PotentiallyStartTournament()
    {
        if (!this._tournamentActive)
        {
            if (UiManager.instance != null && UiManager.instance._themeConfig != null && UiManager.instance.InSlotMachine && (this._tournaments != null && this._tournaments.Length > 0))
            {
                for (int i = 0; i < this._tournaments.Length; i++)
                {
                    // The loop does not stop at a match, so when several tournaments fit, each is
                    // started in turn and the last one stays active.
                    if (this._tournaments[i].endTime > DateTime.Now && this._tournaments[i].IsTournamentValidForTheme(UiManager.instance._themeConfig._id))
                    {
                        this.StartTournament(this._tournaments[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears all per-key state and the remote cache. If a load had already finished, it reloads
    /// with first-load rules so the server values fill the dictionaries again.
    /// </summary>
    private void DataLoaded(PersistedData data)
    {
        this._keyToEndTime.Clear();
        this._keyToBetAmount.Clear();
        this._keyToRank.Clear();
        this._keyToScore.Clear();
        this._keyToTournamentStatistic.Clear();
        this._unclaimedTournamentResults.Clear();
        RemoteSaves.instance.ResetData();
        if (this._firstTournamentLoad == -1)
        {
            this.LoadTournaments(true);
        }
    }

    private void GotTuningData(TuningData data)
    {
    }

    /// <summary>
    /// The first call arms ending mode. The next call, when a rank exists, compares the player's
    /// rank share with a threshold: 10% above 100 players, 15% above 50, 20% above 20, otherwise
    /// 25%. For example, rank 12 of 150 gives 0.08, which is below 0.1, so forced updates drop to
    /// every 5 seconds; ending mode is then disarmed.
    /// </summary>
    public void SetTournamentEndingMode()
    {
        if (this._tournamentEndingMode && this._currentPlayerRank != null)
        {
            float playerRank = this._currentPlayerRank.r;
            float topPercent = 0.25f;
            if (this._model._data.numPlayers > 100)
            {
                topPercent = 0.1f;
            }
            else if (this._model._data.numPlayers > 50)
            {
                topPercent = 0.15f;
            }
            else if (this._model._data.numPlayers > 20)
            {
                topPercent = 0.2f;
            }
            float yourRankPercent = 0;
            if (this._model._data.numPlayers > 0)
            {
                yourRankPercent = playerRank / (float)this._model._data.numPlayers;
            }
            if (yourRankPercent < topPercent)
            {
                this._forceUpdateTime = 5;
            }
            this._tournamentEndingMode = false;
        }
        else
        {
            Debug.Log("TV2: Setting tournament ending mode!");
            this._tournamentEndingMode = true;
        }
    }

    /// <summary>
    /// Rank divided by one less than the player count: rank 1 of 11 gives 0.1. It returns -1 when
    /// data, players or rank are missing.
    /// </summary>
    public float YourRankPercent()
    {
        float ret = -1;
        if (this._model._data != null && this._model._data.numPlayers > 0 && this._currentPlayerRank != null)
        {
            ret = this._currentPlayerRank.r / ((float)this._model._data.numPlayers - 1);
        }
        return ret;
    }

    public int NumPlayersInTournament()
    {
        if (this._model._data != null && this._model._data.numPlayers > 0)
        {
            return (int)this._model._data.numPlayers;
        }
        return 0;
    }

    /// <summary>
    /// Sets the active tournament, pushes confirmed plus pending points to the view, resets the
    /// timers and ending mode, clears the UI and posts the first score.
    /// </summary>
    public void StartTournament(Tournament data)
    {
        _data = data;

        AddPointsToModel(0, true);
        this._response = null;
        Debug.Log("TV2: Joining tournament: " + _data.key + " Info: " + _data.ToString());
        this._tournamentEndingMode = false;
        this._tournamentActive = true;
        this._forceUpdateTime = 37;
        this._waitTimeAfterFirstScore = 2.5f;

        if (TournamentGameUiFCE.instance != null)
        {
            TournamentGameUiFCE.instance.UpdateUi(null);
        }

        this.PostFirstScore();
    }

    /// <summary>
    /// Shown only to players who can bet in the tournament, have no social id, and were last shown
    /// the screen more than 20 hours ago.
    /// </summary>
    public void PotentiallyShowFacebookIdentityScreen()
    {
        if (this.CanPlayInTournament(true) && String.IsNullOrEmpty(DataPersister.instance._FacebookUserId))
        {
            if (this._lastTimeShownFacebookConnectDialog.AddHours(20) < DateTime.Now)
            {
                UiManager.instance.ShowTournamentFacebookIdentityScreen();
            }
        }
    }

    public bool IsTournamentLiveOnTheme(string id)
    {
        if (this._tournaments != null && this._tournaments.Length > 0)
        {
            for (int i = 0; i < this._tournaments.Length; i++)
            {
                if (this._tournaments[i].endTime > DateTime.Now && this._tournaments[i].IsTournamentValidForTheme(id))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// With includeProgressive false, progressive tournaments do not count. This needs _data
    /// whenever a tournament is active.
    /// </summary>
    public bool TournamentActive(bool includeProgressive = true)
    {
        return this._tournamentActive && (includeProgressive || !TournamentDataManager._data.IsProgressiveTournament());
    }

    public bool ProgressiveTournamentActive()
    {
        return this.TournamentActive() && TournamentDataManager._data.IsProgressiveTournament();
    }

    /// <summary>
    /// With checkBetAmount set, it also requires some bet step to reach the minimum.
    /// </summary>
    public bool CanPlayInTournament(bool checkBetAmount = false)
    {
        if (_data == null || (this._brain._slotMachine == null))
        {
            return false;
        }
        if (checkBetAmount)
        {
            if (this.GetMinBetIndex() == -1)
            {
                return false;
            }
        }
        return (!this.IsTournamentLocked() && this._tournamentActive);
    }

    /// <summary>
    /// Needs an active tournament in the model.
    /// </summary>
    public bool IsTournamentLocked()
    {
        return Brain.instance._xp._expLevel < this._model._data.GetLockLevel();
    }

    public bool HasBetInTournament()
    {
        return _data != null && this._keyToBetAmount != null && this._keyToBetAmount.ContainsKey(TournamentDataManager._data.key) && this._keyToBetAmount[TournamentDataManager._data.key] > 0;
    }

    /// <summary>
    /// True for an active non-progressive tournament that is unlocked, with the current bet at or
    /// above the minimum.
    /// </summary>
    public bool IsBettingInTournament()
    {
        return this.TournamentActive(false) && !this.IsTournamentLocked() && this._brain._slotMachine._model.GetBetAmount(false) >= TournamentDataManager._data.minBetAmount;
    }

    public bool IsTournamentKeyStillValid(string key)
    {
        return TournamentDataManager._data != null && !string.IsNullOrEmpty(key) && TournamentDataManager._data.key.Equals(key);
    }

    /// <summary>
    /// 100 points per minimum bet; a 500 minimum gives 0.2. Both ratio methods use the same
    /// formula.
    /// </summary>
    public double GetTournamentPointRatio()
    {
        return 100 / this.GetMinBetAmount();
    }

    public double GetTournamentPointsRatioGuam()
    {
        return 100 / this.GetMinBetAmount();
    }

    /// <summary>
    /// Only during free spins with the Guam-style points. For example, a 1000 payout with a 500
    /// minimum becomes 1000 / 0.2 = 5000.
    /// </summary>
    public double CheckPointsToCoinsGuam(double payout)
    {
        if (this.GuamStyleTournamentPoints() && SlotMachine.instance._model._isFreeSpinning)
        {
            return payout / this.GetTournamentPointsRatioGuam();
        }
        return payout;
    }

    /// <summary>
    /// If the current bet is already below the minimum, its index is returned; otherwise the index
    /// just under the minimum. When the minimum index is 0 or -1, it returns 0.
    /// </summary>
    public int GetNonValidTournamentBet()
    {
        double[] betAmounts = this._brain._slotMachine._model._betAmounts;
        int index = this._brain._slotMachine._model._currentBetAmountIndex;
        int minIndex = this.GetMinBetIndex();
        if (index < minIndex)
        {
            return index;
        }
        if (minIndex <= 0)
        {
            Debug.LogError("MIN BET INDEX IS 0!");
            minIndex = 1;
        }
        return minIndex - 1;
    }

    /// <summary>
    /// Exact equality; -1 when no step matches.
    /// </summary>
    public int GetBetIndexForValue(double value)
    {
        double[] betAmounts = this._brain._slotMachine._model._betAmounts;
        for (int i = 0; i < betAmounts.Length; i++)
        {
            if (betAmounts[i] == value)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Integer division runs before CeilToInt, so the midpoint rounds down: min 3 and max 8 give 5.
    /// It falls back to the minimum when there is no room between min and max or the minimum index
    /// is 0.
    /// </summary>
    public int GetMidBetIndex()
    {
        double[] betAmounts = this._brain._slotMachine._model._betAmounts;
        int minBetIndex = this.GetMinBetIndex();
        int maxBetIndex = (betAmounts.Length - 1);
        if (minBetIndex + 1 >= maxBetIndex || minBetIndex == 0)
        {
            Debug.LogError("Bad bet index data in get mid index function. Min: " + minBetIndex + " Max: " + maxBetIndex);
            return minBetIndex;
        }
        return Mathf.CeilToInt((maxBetIndex + minBetIndex) / 2);
    }

    /// <summary>
    /// Scans from the highest bet down and returns an exact match, or else the smallest step above
    /// the minimum. With steps 100, 250, 500, 1000 and a minimum of 400, it returns 2. A minimum
    /// below every step or above every step gives -1.
    /// </summary>
    public int GetMinBetIndex()
    {
        if (this._brain != null && this._brain._slotMachine != null && this._brain._slotMachine._model != null && this._brain._slotMachine._model._betAmounts != null)
        {
            double[] betAmounts = this._brain._slotMachine._model._betAmounts;
            if (TournamentDataManager._data != null && TournamentDataManager._data.minBetAmount > 0)
            {
                for (int j = (betAmounts.Length - 1); j >= 0; j--)
                {
                    if (betAmounts[j] == TournamentDataManager._data.minBetAmount)
                    {
                        Debug.Log("TBI: Returning min bet index ! " + j + " Tourney: " + _data.theme + " " + _data.ToString());
                        return j;
                    }
                    else
                    {
                        if (j == 0)
                        {
                            continue;
                        }
                        else if (betAmounts[j] > TournamentDataManager._data.minBetAmount && betAmounts[j - 1] < TournamentDataManager._data.minBetAmount)
                        {
                            Debug.Log("TBI: No exact bet amount found");
                            return j;
                        }
                    }
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Without valid data it falls back to the highest bet step.
    /// </summary>
    public double GetMinBetAmount()
    {
        if (_data != null && _data.minBetAmount > 0)
        {
            return _data.minBetAmount;
        }
        Debug.LogError("Nooooo! No data to get min bet amount or min bet amount is not valid!");
        double[] betAmounts = this._brain._slotMachine._model._betAmounts;
        return betAmounts[betAmounts.Length - 1];
    }

    public string GetTournamentShardNumber()
    {
        if (this._model._data != null)
        {
            return Tournament.GetShardFromKey(this._model._data.key);
        }
        return string.Empty;
    }

    /// <summary>
    /// Requires a big-win point value, a current spin summary tagged with a tournament key, and a
    /// qualifying bet.
    /// </summary>
    public bool GuamStyleTournamentPoints()
    {
        return TournamentDataManager._data != null && TournamentDataManager._data.bigWinPoints > 0 && SlotMachine.instance._model._currentSpinResultSummary != null && !string.IsNullOrEmpty(SlotMachine.instance._model._currentSpinResultSummary._tournamentKey) && IsBettingInTournament();
    }

    public bool ShouldGiveTournamentGemsOnReels()
    {
        return TournamentDataManager._data != null && TournamentDataManager._data.gemsOnReels > 0 && this.IsBettingInTournament();
    }

    /// <summary>
    /// Last bet times gemsOnReels, rounded up, then converted by the model.
    /// </summary>
    public double GetReelTournamentPointAmount()
    {
        if (TournamentDataManager._data == null || TournamentDataManager._data.gemsOnReels <= 0)
        {
            return 0;
        }
        return TournamentDataManagerModel.GetBonusReelPointsForBet(Mathf.Ceil((float)SlotMachine.instance._model._lastBetAmount * TournamentDataManager._data.gemsOnReels));
    }

    public double GetBigWinTournamentPointAmount()
    {
        return 1000;
    }

    /// <summary>
    /// Posts the final score and shows the results screen with no result yet when the tournament
    /// has ended; otherwise it only flushes a regular post. Either way it posts only if some bet
    /// was recorded. Per-key dictionaries are kept so Update can still finalize the tournament.
    /// </summary>
    public void EndTournament(bool endOfTournament)
    {
        Debug.Log("TBI: ENDING TOURNAMENT!");

        if (this._tournamentActive)
        {
            if (GetBetScore() > 0)
            {
                if (endOfTournament)
                {
                    PostFinalScore();
                    UiManager.instance.ShowTournamentResultsScreen(null, TrackingEventSub5.end_tournament);
                }
                else
                {
                    PostTournamentScore();
                }
            }
        }
        TournamentGameUiFCE.EndTournament();
        this._tournamentActive = false;
        this._tournamentEndingMode = false;
        _data = null;
        this._model._data = null;
        this._model._payouts = null;
        this._response = null;
        this._newResponse = false;
        this._currentPlayerRank = null;
        // -1 makes the next tournament's first post count as changed.
        this._model._lastSentScore = -1;
        this._model._lastSentBet = -1;
        this._model._lastUpdateScore = 0;
    }

    /// <summary>
    /// The flag is set before posting so regular responses still in flight are dropped. Pushing the
    /// scan back 10 seconds keeps Update from sending a second final post right away.
    /// </summary>
    public void PostFinalScore()
    {
        this._awaitingFinalResponse = true;
        this.PostTournamentScore(true);
        this._checkTournamentEndForGiftsTime = Time.time + 10;
    }

    /// <summary>
    /// Matches the theme name exactly, or its lowercase form as a supported id. End times are not
    /// checked.
    /// </summary>
    public bool TournamentForThemeExists(string theme)
    {
        if (this._tournaments == null || this._tournaments.Length == 0)
        {
            return false;
        }
        for (int i = 0; i < this._tournaments.Length; i++)
        {
            if (theme.Equals(this._tournaments[i].theme))
            {
                return true;
            }
            if (this._tournaments[i].supportedThemeIds.ContainsKey(theme.ToLower()))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// First progressive tournament that supports the lowercase theme id, or null.
    /// </summary>
    public Tournament TryGetProgressiveTournament(string theme)
    {
        if (this._tournaments == null || this._tournaments.Length == 0)
        {
            return null;
        }
        for (int i = 0; i < this._tournaments.Length; i++)
        {
            if (this._tournaments[i].supportedThemeIds.ContainsKey(theme.ToLower()) && this._tournaments[i].IsProgressiveTournament())
            {
                return this._tournaments[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Seconds until the earliest stored end time, which is negative once it has passed; an end 90
    /// seconds ahead gives 90. It returns -1 when nothing is stored.
    /// </summary>
    public int SecondsUntilNotif()
    {
        if (this._keyToEndTime == null || this._keyToEndTime.Count == 0)
        {
            return -1;
        }
        DateTime closestTime = DateTime.MinValue;
        foreach (KeyValuePair<string, DateTime> kvp in this._keyToEndTime)
        {
            if (closestTime == DateTime.MinValue || kvp.Value < closestTime)
            {
                closestTime = kvp.Value;
            }
        }
        int SecondsUntilNotif = (int)closestTime.Subtract(DateTime.Now).TotalSeconds;

        return SecondsUntilNotif;
    }
}

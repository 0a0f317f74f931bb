using UnityEngine;
using FC;

/// <summary>
/// Collects spin results into batched "spin" events, flushed every 20 spins or when the bet,
/// tournament or feature changes, and sends win-frequency events as it goes.
/// </summary>
public class SpinTracking
{
  const int WIN_FREQ_MULTIPLIERS = 8;

  public float _betPerSpin;
  int _betCnt;
  double _betAmt;
  int _winCnt;
  double _winAmt;
  /// <summary>
  /// Tournament key, length and points are left out of Reset, so they carry over between batches
  /// and clear only when the tournament changes.
  /// </summary>
  double _tournamentPoints;
  double _xpAmt;
  string _tourneyKey;
  int _tourneyLength;

  // track # of spin since last win: [5x -> 4][10x -> 9][15x -> 14][20x -> 19] etc
  int[] _winFreqSpins = new int[WIN_FREQ_MULTIPLIERS];
  float _timeOfLastBetChange;

  public SpinTracking()
  {
    Reset();
  }

  public void Reset()
  {
    _betPerSpin = 0;
    _betCnt = 0;
    _betAmt = 0;
    _winCnt = 0;
    _winAmt = 0;
    _xpAmt = 0;
  }

  public void AddSpinResult(float betAmount, SpinResultSummary summary)
  {
    if (summary == null)
    {
      return;
    }
    double winAmt = summary._totalPayout;
    double xpAmt = summary._totalXp;

    bool tournamentChanged = false;
    bool sendAndReset = false;
    bool sendBetChanged = false;

    // A change from a key to null also counts as a change, since Equals(null) is false.
    if ((_tourneyKey == null && summary._tournamentKey != null) ||
        (_tourneyKey != null && (!_tourneyKey.Equals(summary._tournamentKey))))
    {
      // keep track of tournament status
      tournamentChanged = true;
    }

    // _betPerSpin is zero only before the first spin after Reset, so a first spin reports a bet
    // change without flushing an empty batch.
    if (_betPerSpin == 0)
    {
      // first spin
      sendBetChanged = true;
      _timeOfLastBetChange = Time.time;
    }
    else if (betAmount != _betPerSpin || tournamentChanged)
    {
      // bet or tournament changed
      sendBetChanged = true;
      sendAndReset = true;
    }

    if (sendAndReset)
    {
      // Flushed before the new bet is recorded, so the old batch reports the old bet per spin.
      SendAndReset(string.Format("changed bet: {0:N0} -> {1:N0}", _betPerSpin, betAmount));
    }

    if (sendBetChanged)
    {
      TrackingEvent trackingEvent = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.change_bet);
      trackingEvent.bet = (ulong)betAmount;
      trackingEvent.val = _betPerSpin;

      // Time on the previous bet, capped at 60 seconds.
      trackingEvent.secs = Mathf.Min(60f, Time.time - _timeOfLastBetChange);
      TrackingEngine.UploadEvent(trackingEvent, true);
      _timeOfLastBetChange = Time.time;
    }

    if (tournamentChanged)
    {
      _tourneyLength = TournamentDataManager._data == null ? 0 : (int)TournamentDataManager._data.durationMinutes;
      _tourneyKey = summary._tournamentKey;
      _tournamentPoints = 0;
    }
    _tournamentPoints += summary._tournamentPoints;

    _betPerSpin = betAmount;
    _betCnt++;
    _betAmt += betAmount;

    if (winAmt > 0)
    {
      _winCnt++;
      _winAmt += winAmt;
    }
    _xpAmt += xpAmt;

    // Counted after this spin is added, so each batch holds exactly 20 spins unless it was flushed
    // earlier.
    if (_betCnt >= 20)
    {
      SendAndReset("20 spins");
    }

    AddWinFrequency(betAmount, winAmt);
  }

  // track # of spin since last win: [5x -> 4][10x -> 9][15x -> 14][20x -> 19] etc
  public void AddWinFrequency(float betAmount, double winAmt)
  {
    // going to track a bunch of "spins since last win" at once, save client $$$
    for (int i = 0; i < WIN_FREQ_MULTIPLIERS; i++)
    {
      _winFreqSpins[i]++;
    }

    // this limit of 40x was added to help get the data server through the day, the backend should
    // be updated sometime to be robust against these events.
    float winMultiple = Mathf.Min(40f, (float)(winAmt / betAmount));

    if (winMultiple >= 5f)    // 5x
    {
      // E.g. a 12x win: ndx 2, so the 10x bucket is sent and buckets 5x and 10x are reset.
      int ndx = Mathf.FloorToInt(winMultiple / 5f);
      int multipleToSend = ndx * 5;
      ndx--; // axis value to array index

      // spins since last win
      int spinsToSend = _winFreqSpins[ndx];

      if (!Brain.instance._slotMachineModel.SimulatorRunning())
      {
        FC.Debug.LogFormat("SpinTracking.AddWinFrequency: winMultiple({0:N1} => {1}) bet({2:N0}) win({3:N0}) spinsSinceLastWin({4})", winMultiple, multipleToSend, betAmount, winAmt, spinsToSend);
        TrackingEvent trackingEvent = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.win_freq);
        trackingEvent.win_multiple = (ulong)multipleToSend;
        trackingEvent.win = (ulong)winAmt;
        trackingEvent.bet = (ulong)betAmount;
        trackingEvent.spins = (ulong)spinsToSend;
        trackingEvent.txt_val = BetAmountManager.GetBetDescription(_betPerSpin);
        TrackingEngine.UploadEvent(trackingEvent, true);
      }

      // A win at one multiple also counts as a win for every lower multiple, so all lower buckets
      // restart too.
      for (int i = 0; i <= ndx; i++)
      {
        // reset counter after tracking
        _winFreqSpins[i] = 0;
      }
    }
  }

  public void AddFeatureWin(TrackingEvent tEvent)
  {
    // Spins are flushed before the feature event so the batch ends at the spin that triggered the
    // feature.
    SendAndReset("got feature win");
    if (!Brain.instance._slotMachineModel.SimulatorRunning())
    {
      // The description is taken from the incoming bet before .bet is overwritten below.
      tEvent.txt_val = BetAmountManager.GetBetDescription(tEvent.bet);
      // remap .bet -> bet that led to feature, not last spin in feature
      tEvent.bet = (ulong)SlotMachine.instance._model._lastBetAmount;

      FC.Debug.LogFormat("SpinTracking.AddFeatureWin: {0}: bet({1:N0}) winAmt({2:N0}) val1({3:N0}) val2({4:N0})", tEvent.feature, tEvent.bet, tEvent.coin_source, tEvent.val, tEvent.val2);
      TrackingEngine.UploadEvent(tEvent, true);
    }
  }

  public void SendAndReset(string why)
  {
    // Nothing is sent for an empty batch, so repeated flushes are harmless.
    if (_betCnt == 0)
    {
      return;
    }

    if (!Brain.instance._slotMachineModel.SimulatorRunning())
    {
      FC.Debug.LogFormat("SpinTracking.SendAndReset: {0}: betPerSpin({1:N0}) betCnt({2}) betAmt({3:N0}) winCnt({4}) winAmt({5:N0}) xpAmt({6:N0}) tourney({7}) gems({8:N0})", 
        why, _betPerSpin, _betCnt, _betAmt, _winCnt, _winAmt, _xpAmt, _tourneyKey, _tournamentPoints);

      TrackingEvent trackingEvent = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.spin);
      trackingEvent.bet = (ulong)_betPerSpin;
      trackingEvent.spins = (ulong)_betCnt;
      trackingEvent.wins = (ulong)_winCnt;
      trackingEvent.coin_source = (ulong)_winAmt;
      trackingEvent.coin_sink = (ulong)_betAmt;
      trackingEvent.exp_source = (ulong)_xpAmt;
      trackingEvent.tournament_gems_source = (ulong)_tournamentPoints;
      trackingEvent.tournament = (_tourneyKey.IsNotEmpty() ? "tournament" : null);
      trackingEvent.tournament_length = (_tourneyKey.IsNotEmpty() ? _tourneyLength : 0);
      trackingEvent.txt_val = BetAmountManager.GetBetDescription(_betPerSpin);
      TrackingEngine.UploadEvent(trackingEvent, true);
    }

    // reset data, keeping the bet per spin so the next batch does not report a bet change
    float betPerSpin = _betPerSpin;
    Reset();
    _betPerSpin = betPerSpin;
  }
}

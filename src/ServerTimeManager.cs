using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using FC;

public class ServerTimeManager
{
  public static ServerTimeManager instance;
  public bool _hasServerTime = false;
  /// <summary>
  /// MinValue marks "no server time yet"; SetServerTime always replaces it, even with a zero
  /// offset.
  /// </summary>
  TimeSpan _serverUtcTimeOffset = TimeSpan.MinValue;

  public ServerTimeManager()
  {
    instance = this;

    // Server time is fetched again on resume because the device clock may have changed while
    // paused.
    BrainForPausing.instance.AddBackFromPauseCallback(() => RefreshServerTime());
  }

  /// <summary>
  /// Returns device UTC plus the stored offset. Without an offset this throws unless safe is true,
  /// in which case the plain device clock is returned.
  /// </summary>
  public DateTime GetServerTimeUtcNow(bool safe = false)
  {
    if (_serverUtcTimeOffset == TimeSpan.MinValue)
    {
      if (safe)
        return DateTime.UtcNow;
      
      var errorMsg = "ServerTimeManager: trying to GetServerTimeUtcNow but we don't have it. tuning data downloaded = "
        + TuningDataManager.instance._tuningDataDownloaded;
      throw new Exception(errorMsg);
    }

    // Example: the server reports 12:00:10 while the device reads 12:00:00, so the offset is +10s
    // and a later device 12:05:00 yields 12:05:10.
    return DateTime.UtcNow.Add(_serverUtcTimeOffset);
  }

  public DateTime GetServerTimeLocal(bool safe = false)
  {
    var serverTimeUtc = GetServerTimeUtcNow(safe);
    // The device's current UTC offset, such as +2h, is applied to server UTC to give local server
    // time.
    var myTimeFromUtc = DateTime.Now.Subtract(DateTime.UtcNow);
    return serverTimeUtc.Add(myTimeFromUtc);

  }

  private void RefreshServerTime()
  {
    RemoteSaves.instance.GetServerTime(SetServerTime);
  }

  /// <summary>
  /// An unset date still sets a zero offset, so later calls fall back to the device clock instead
  /// of throwing, but _hasServerTime stays false.
  /// </summary>
  public void SetServerTime(DateTime dt)
  {
    if (dt.IsSet())
    {
      _serverUtcTimeOffset = dt.ToUniversalTime().Subtract(DateTime.UtcNow);
      _hasServerTime = true;
    }
    else
    {
      _serverUtcTimeOffset = TimeSpan.Zero;
      _hasServerTime = false;
    }
  }
}

// These are temporary structures used to communicate with the server
public class ServerTime : EncryptedMessage
{
  public DateTime dt; // ServerTime
  public string d;    // DisplayName
  
  public ServerTime() : base()
  {
    dt = DateTime.UtcNow;
  }

  static StringBuilder sb = new StringBuilder();

  /// <summary>
  /// Only dt is hashed; d is not covered.
  /// </summary>
  public override string GetHashMessage()
  {
    sb.Length = 0;
    sb.AppendSpecial(dt);
    return sb.ToString();
  }

  public override string ToString()
  {
    return string.Format("rid={0}, dt={1}, d={2}, hash={3}", rid, dt, d, hash);
  }
}

public class LeaderboardScore : ValidatingMessage
{
  public LeaderboardScore() { } //empty to keep JSON from complaining

  public string g { get; set; } // guid
  public double s { get; set; } // score
  public string k { get; set; } // leaderboard key
  public string t { get; set; } // theme
  public double b { get; set; } // bet
  public string d { get; set; } // guest picture at time of submission 
  public int v { get; set; } // api version number
  public string m { get; set; } // machine
  static StringBuilder sb = new StringBuilder();

  /// <summary>
  /// Field order and separators must match the server's check; s uses "r" so the double
  /// round-trips, while b uses default formatting.
  /// </summary>
  public override string GetHashMessage()
  {
    sb.Length = 0;
    sb.Append(g);
    sb.Append(",");
    sb.Append(s.ToString("r"));
    sb.Append(",");
    sb.Append(k);
    sb.Append(",");
    sb.Append(t);
    sb.Append(",");
    sb.Append(b);
    sb.Append(",");
    sb.Append(v);
    sb.Append(",");
    sb.Append(d);
    sb.Append(",");
    sb.Append(m);
    return sb.ToString();
  }

  public override string ToString()
  {
    return string.Format("key({0}) score({1:N0}) guid({2}) bet({3:N0})", k, s, g, b);
  }
}

public class LeaderboardRank
{
  public LeaderboardRank() { } //empty to keep JSON library from complaining          

  public string g { get; set; } // guid
  public string n { get; set; } // name
  public string f { get; set; } // fbid
  public double s { get; set; } // score
  public Int64 r { get; set; } // rank  

  public ulong p { get; set; }  // coin prize
  public ulong x { get; set; }  // xp prize

  public string guestPicture { get; set; }
  public bool fakeRank { get; set; }

  public override string ToString()
  {
    return string.Format("{0:N0}: score({1:N0}) guid({2}) coinPrize({3:N0}) xpPrize({4:N0})", r, s, g, p, x);
  }

  public bool IsCurrentPlayer()
  {
    return (g == DataPersister.instance._data.guid);
  }
}

public class LeaderboardResponse
{
  public LeaderboardResponse() { } //empty to keep JSON from complaining  

  /// <summary>
  /// Expected to hold the top ten plus the player's own entry; the code does not check the count.
  /// </summary>
  public List<LeaderboardRank> r; // ranks - should be 11 total entries, first 10 available and one entry for ourself
  public UInt64 p;        // prize pool
  public UInt64 c;        // player count
  public double e;        // expiration seconds
  public string k; // leaderboard key

  public override string ToString()
  {
    string output = string.Empty;
    output += string.Format("Pool: {0:N0} Players: {1} Seconds: {2} ", p, c, e);
    if (r == null || r.Count == 0)
      output = "No ranks! ";
    else
      for (int i = 0; i < r.Count; ++i)
      {
        if (r[i].IsCurrentPlayer())
          output += "PLAYER RANK: ";
        output += string.Format("r({0}): rank: {1} score: {2:N0} ", i, r[i].r, r[i].s);
      }

    return output;
  }
}

public class ProgressiveTournamentResponse : ValidatingMessage
{
  public ProgressiveTournamentResponse() { } //empty to keep JSON from complaining

  public UInt64 p;        // prize pool
  public FreeGifts g;     // free gift object, either 24 hour or promo gift?
  public int s;           // gift expiration seconds
  public string f;        // winner fbid
  public string n;        // winner name
  public UInt64 w;        // winner amount 
  public bool e;          // are we past the ending time for the tournament, e.g. - tourney still finishing up as we speak
  public DateTime t;      // end time, pull out into date time

  /// <summary>
  /// Builds a fresh builder each call, unlike the shared static ones; t is not part of the hash.
  /// </summary>
  public override string GetHashMessage()
  {
    StringBuilder hsh = new StringBuilder();

    hsh.Append(p);
    hsh.Append(",");
    hsh.Append(g);
    hsh.Append(",");
    hsh.Append(s);
    hsh.Append(",");
    hsh.Append(f);
    hsh.Append(",");
    hsh.Append(n);
    hsh.Append(",");
    hsh.Append(w);
    hsh.Append(",");
    hsh.Append(e);
    return hsh.ToString();
  }

  public override string ToString()
  {
    if (e)
      return string.Format("PROGRESSIVE TOURNAMENT HAS ENDED! GTFO!");
    else
      return string.Format("Prizepool: {0:N0} Got gift? {1} Last winner: name: {2} FBID: {3} amount: {4} Gift expire seconds: {5}", p, g != null, n, f, w, s);
  }
}

public class TournamentUserScore : ValidatingMessage
{
  public TournamentUserScore() { } //empty to keep JSON library from complaining                

  public string guid { get; set; } // guid
  public string key { get; set; }  // tournament key
  public double score { get; set; }// score
  public long rank { get; set; }   // rank  
  public bool final { get; set; }  // Set TRUE when a tournament is over.  Set FALSE while tournament gift is pending while leaderboards are calculated.
  public DateTime endDate { get; set; } // Used as constraint so people don't 'win' multiple tournaments 

  public ulong coinPrize { get; set; }  // number of coins to win
  public ulong xpPrize { get; set; }    // number of vip points to win

  public string machine { get; set; }
  //Makes a Tournament easily valid for other themes of the game.
  //Allows people to play the First leaderboard while in other themes
  public string displayName { get; set; }

  // any gifts that need to be processed, e.g., group gifts due to finishing the tourney
  public string gifts { get; set; }
  public List<FreeGifts> giftList { get; set; }    

  static StringBuilder sb = new StringBuilder();

  /// <summary>
  /// rid is appended last, so each message's hash depends on its id.
  /// </summary>
  public override string GetHashMessage()
  {
    sb.Length = 0;
    sb.Append(guid);
    sb.Append(",");
    sb.Append(key);
    sb.Append(",");
    sb.Append(score.ToString("r"));
    sb.Append(",");
    sb.Append(rank.ToString("d"));
    sb.Append(",");
    sb.Append(final);
    sb.Append(",");    
    sb.AppendSpecial(endDate);
    sb.Append(",");
    sb.Append(coinPrize.ToString("d"));
    sb.Append(",");
    sb.Append(xpPrize.ToString("d"));
    sb.Append(",");
    sb.Append(gifts);
    sb.Append(",");
    sb.Append(machine);
    sb.Append(",");
    sb.Append(displayName);
    sb.Append(",");
    sb.Append(rid.ToString("d"));
    return sb.ToString();
  }

  public override string ToString()
  {
    return string.Format("TournamentUserScore: tourneyKey({1}) score({2:N0}) rank({3:N0}) coinPrize({4:N0}) xpPrize({5:N0}) final:{6} doesNotHaveGifts:{7} gifts:{8}", guid, key, score, rank, coinPrize, xpPrize, final, string.IsNullOrEmpty(gifts), gifts);
  }

  public FreeGiftResponse ParseGifts()
  {
    if (!string.IsNullOrEmpty(gifts))
      return HelperMethods.ParseJson<FreeGiftResponse>(gifts);

    return null;
  }
}

public class Tournament : ValidatingMessage
{
  public Dictionary<string, bool> supportedThemeIds;

  public Tournament() { } //empty to keep JSON library from complaining                

  public static StringBuilder sb = new StringBuilder();
  
  #region versioned                
  // all properties have to be top level and here for the serializer.  
  public string key { get; set; }   // tournament key
  public string name { get; set; }  // tournament name
  public string displayName { get; set; }  // tournament name

  public string image { get; set; }  // image

  public string theme { get; set; }  // start theme
  public double durationMinutes { get; set; } // duration

  public bool special { get; set; }  // special/featured tournament right now
  public double startSeconds { get; set; } // starting seconds
  public double endSeconds { get; set; } // ending seconds

  public DateTime startTime { get; set; }
  public DateTime endTime { get; set; }
  public int unlockLevel { get; set; }
  public UInt64 numPlayers { get; set; }
  public UInt64 prizePool { get; set; } // number of coins to win
  public UInt64 xpPool { get; set; }    // number of vip points to win

  // the users current guid and their current rank
  public string guid { get; set; }
  public double yourScore { get; set; }
  public Int64 yourRank { get; set; }
  public double yourBet { get; set; }

  // string that contains the list of machines this tournament supports.
  public string supportedThemes { get; set; }
  public double minBetAmount { get; set; } // min bet, in coins...
  public bool forceJoin { get; set; } // forceJoin true/false
  public float gemsOnReels { get; set; }
  public float bigWinPoints { get; set; }
  public bool ianPointMode { get; set; }
  #endregion

  public override string GetHashMessage()
  {
    sb.Length = 0;
    sb.Append(guid);
    sb.Append(",");
    sb.AppendFormat("{0:r}", yourBet);
    sb.Append(",");
    sb.Append(yourRank);
    sb.Append(",");    
    sb.AppendFormat("{0:r}", yourScore);
    sb.Append(",");    
    sb.Append(key);
    sb.Append(",");
    sb.Append(unlockLevel);
    sb.Append(",");
    sb.Append(theme);
    // No comma separates theme from supportedThemes, but one follows supportedThemes; the server
    // must build the same string.
    if (!string.IsNullOrEmpty(supportedThemes))
    {
      sb.Append(supportedThemes);
      sb.Append(",");  
    }
    sb.Append(minBetAmount);
    sb.Append(",");
    sb.Append(forceJoin);
    sb.Append(",");
    sb.Append(gemsOnReels);
    sb.Append(",");
    sb.Append(bigWinPoints);
    sb.Append(",");
    sb.Append(ianPointMode);
    sb.Append(",");
    sb.Append(displayName);
    return sb.ToString();
  }

  /// <summary>
  /// Times arrive as seconds relative to now and are turned into local DateTimes. Only themes with
  /// a known lobby config are kept, and their keys are lowercased so lookups match any case.
  /// </summary>
  public void SetupData()
  {
    endTime = DateTime.UtcNow.AddSeconds(endSeconds).ToLocalTime();
    startTime = DateTime.UtcNow.AddSeconds(startSeconds).ToLocalTime();

    // setup our machine data from a string returned from the server.  
    if (!string.IsNullOrEmpty(supportedThemes))
    {
      string[] arr = supportedThemes.Split('-');
      supportedThemeIds = new Dictionary<string, bool>();
      if (arr != null && arr.Length > 0)
      {
        for (int i = 0; i < arr.Length; ++i)
        {
          SlotMachineLobbyConfig cfg = null;
          UiManager.instance._themeConfigs.TryGetValue(arr[i], out cfg);
          if (cfg != null)
          {
            // A duplicate id in the list would make Add throw.
            supportedThemeIds.Add(arr[i].ToLower(), true);
          }
        }
      }
    }
  }

  public override string ToString()
  {
    return string.Format("{0} theme({1} {6}) endDate({2}) prizePool({3} yourRank({4:N0}) yourScore({5:N0}))", key, theme, endTime, prizePool, yourRank, yourScore, supportedThemes);
  }

  public bool IsTournamentValidForTheme(string id)
  {
    // The start theme compares exactly, while supported ids compare lowercased.
    if (theme == id || (supportedThemeIds != null && supportedThemeIds.ContainsKey(id.ToLower())))
      return true;
    return false;
  }

  public bool IsProgressiveTournament()
  {
    // Throws if key is null.
    return key.Contains("pj");
  }

  public bool IsTournamentValidForGame()
  {
    return supportedThemeIds != null && supportedThemeIds.Count > 0;
  }


  /// <summary>
  /// With a key like "a-b-c" this returns "b"; with fewer than two parts it returns empty.
  /// </summary>
  public static string GetThemeFromKey(string key)
  {
    string[] arr = key.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
    if (arr.Length >= 2)
      return arr[1];
    return string.Empty;
  }

  public static string GetShardFromKey(string key)
  {
    if (!string.IsNullOrEmpty(key))
    {
      string[] arr = key.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
      if (arr.Length >= 2)
        return arr[1];
    }
    return "none";
  }

  public static string GetCoinGiftGuid(string tourneyKey)
  {
    return string.Format("{0}-coin", tourneyKey);
  }

  public static string GetXpGiftGuid(string tourneyKey)
  {
    return string.Format("{0}-xp", tourneyKey);
  }

  public static string GetTournamentKeyFromGift(FreeGifts gift)
  {
    // we have a xp and coin guid.  
    // - guids are: [tourneyKey]-coin; [tourneyKey]-xp
    return gift.giftGuid.Replace("-coin", string.Empty).Replace("-xp", string.Empty);
  }

  public int GetLockLevel()
  {
    // Zero or a negative value falls back to the default join level.
    return unlockLevel > 0 ? unlockLevel : TournamentDataManager.LEVEL_TO_JOIN;
  }
}

/*
 * Holds one player's save record: progress counters, coins, purchases, gifts, VIP state and
 * settings. GetHashMessage turns a fixed selection of these fields into one string for the
 * inherited save-file logic to hash, and SetupNewData builds the starting record for a new player.
 * The hash string depends on field order and on which optional fields are present. Any change to
 * what is appended, or the order it is appended in, changes the string produced for saves that
 * already exist. Every instance shares one static builder for this.
 */
using UnityEngine;
using System;
using System.Text;
using Random = System.Random;
using System.Collections.Generic;

public class PersistedData : PersistedDataSaveFile
{
  /// <summary>
  /// Starts at -1 and is appended right after the guid in the hash message.
  /// </summary>
  public int versionNumber = -1;
  public string guid;
  public DateTime updateDate;
  public int platform;
  public string fbUserId; 
  /// <summary>
  /// Still appended to the hash message while supportOldSaves is true.
  /// </summary>
  [Obsolete]
  public DateTime startedDate;
  public DateTime createdDate;
  public int numSessions;
  public int numActions;
  public int numSpins;
  public ulong numChanges;
  public double xpAmount;
  public int xpLevel = 0;
  public double numCoins;
  public double numCoinsEver;  
  public HashSet<int> completedObjectives;
  public Dictionary<string, int> purchasedSkus;
  public int numPurchases = 0;
  public int numPurchasesVerified;
  public double lifetimeUsdSpendVerified;
  public int numFriends;
  public int bonusWheelSpinResult;
  public bool music;
  public bool sounds;
  public int bonusGamesPlayed;
  public int scatterMatches;
  public int bigWins;
  public int wins;
  public double totalCoinsBet;
  public double maxCoinsYesterday;
  public double maxCoinsToday;
  public double maxCoinsEver;
  public DateTime bct = DateTime.MinValue;
  public List<string> claimedGifts;
  public int clientGameVersion;
  public int gameVersion;
  public int lastReviewAppVersion;
  public DateTime lastDayPlayed;
  public int daysPlayedInARow;
  public Dictionary<string, DateTime> lastDynamicTuningActivationTime = new Dictionary<string, DateTime>();
  public Dictionary<string, int> dynamicTuningActivations = new Dictionary<string, int>();
  public int prizeWheelSpins;
  public string deviceId;
  public bool shady;
  public List<string> iapReceipts;
  /// <summary>
  /// Appended to the hash only when greater than zero.
  /// </summary>
  public int iapRIdx = 0;
  public List<int> timedActivityCounts;
  public HashSet<string> owedSkus;
  
  public List<string> sentGiftKeys;
  public List<DateTime> sentGiftDates;
  public List<string> claimedGiftKeys;
  public List<DateTime> claimedGiftDates;

  public int snFriendInvites;
  public string pendingClientGifts;
  public string lastAdId;
  /// <summary>
  /// Appended to the hash only when non-null and non-empty.
  /// </summary>
  public Dictionary<string,double> clawbackData;  // themeId, amount

  // keys
  public float keyCount;

  public GenericKeyValueCollection genericKeyValueCollection = new GenericKeyValueCollection();
  
  public HashSet<string> unlockedMachines;
  
  // VIP stuff
  public float vipPoints;
  public DateTime lastPurchaseDate;
  public DateTime lastVipDecayAppliedDate;
  public DateTime vipAllThemesUnlockStart;
  public int vipAllThemesUnlockHours;
  
  public UserPromo promo;
  
  /// <summary>
  /// Creates a bare record. SetupNewData fills in the starting values.
  /// </summary>
  public PersistedData() : base() {}
  
  public override string GetGuid()
  {
    return guid;
  }

  public override string GetSaveInfo()
  {
    return string.Format("level({0}) xp({1}) numActions({2}) numChanges({3}) guid({4})",
      xpLevel, xpAmount, numActions, numChanges, guid);
  }

  /// <summary>
  /// Shared by every instance. GetHashMessage clears it with Length = 0 before building, so each
  /// call starts empty.
  /// </summary>
  public static StringBuilder sb = new StringBuilder();

  /// <summary>
  /// Appends a fixed list of fields, mostly comma-separated, after the guid. Optional fields follow
  /// the fixed list and are appended only when set or non-zero, so records that never used a
  /// feature produce the same string as before.
  /// </summary>
  public override string GetHashMessage()
  {
    sb.Length = 0;
    sb.Append(guid);

    // if supporting old saves, make sure to set this to false!
    bool supportOldSaves = false;
    // With this true, startedDate and numActions stay in the message. The set arguments to
    // AppendSpecial receive false. The dynamic tuning and generic key-value block at the end is
    // skipped entirely.
    supportOldSaves = true;
    
    // next version number
    sb.Append(",");
    sb.Append(versionNumber);

    sb.Append(",");
    sb.AppendSpecial(updateDate);

    sb.Append(",");
    sb.Append(platform);

    sb.Append(",");
    sb.Append(fbUserId);

    // deprecated startedDate
    if (supportOldSaves)
    {
      sb.Append(",");
      sb.AppendSpecial(startedDate);
    }

    sb.Append(",");
    sb.AppendSpecial(createdDate);

    sb.Append(",");
    sb.Append(numSessions);

    // deprecated numActions
    if (supportOldSaves)
    {
      sb.Append(",");
      sb.Append(numActions);
    }

    sb.Append(",");
    sb.Append(numSpins);

    sb.Append(",");
    // The "r" round-trip format writes doubles so they parse back to the same value, keeping the
    // string stable across save and reload.
    sb.Append(xpAmount.ToString("r"));

    sb.Append(",");
    sb.Append(xpLevel);

    sb.Append(",");
    sb.Append(numCoins.ToString("r"));
    
    sb.Append(",");
    sb.Append(numCoinsEver.ToString("r"));

    sb.Append(",");
    sb.AppendSpecial(completedObjectives, !supportOldSaves);

    sb.Append(",");
    sb.AppendSpecial(purchasedSkus);

    sb.Append(",");
    sb.Append(numPurchases);

    sb.Append(",");
    sb.Append(numFriends);

    sb.Append(",");
    sb.Append(music);

    sb.Append(",");
    sb.Append(sounds);
    
    sb.Append(",");
    sb.AppendSpecial(bct);

    sb.Append(",");
    sb.Append(bonusGamesPlayed);

    sb.Append(",");
    sb.Append(scatterMatches);

    sb.Append(",");
    sb.Append(bigWins);

    sb.Append(",");
    sb.AppendSpecial(claimedGifts);

    sb.Append(",");
    sb.Append(gameVersion);

    sb.Append(",");
    sb.Append(deviceId);

    // From here on, several fields are appended with no comma before them. An unset lastDayPlayed
    // adds neither the date nor daysPlayedInARow.
    if (lastDayPlayed.IsSet())
    {
      sb.AppendSpecial(lastDayPlayed);
      sb.Append(daysPlayedInARow);
    }

    // Adds "True" only when the flag is set. False adds nothing.
    if (shady)
      sb.Append(shady);

    if (iapReceipts != null)
      sb.AppendSpecial(iapReceipts);

    if (timedActivityCounts != null)
      sb.AppendSpecial(timedActivityCounts);

    sb.AppendSpecial(owedSkus, !supportOldSaves);

    // These three values are concatenated directly with no separators. For example, 0, 0 and 0
    // give "000".
    sb.Append(totalCoinsBet.ToString("r"));

    sb.Append(maxCoinsToday.ToString("r"));
    sb.Append(maxCoinsYesterday.ToString("r"));

    if (bonusWheelSpinResult != 0)
      sb.Append(bonusWheelSpinResult.ToString());

    if (prizeWheelSpins > 0)
      sb.Append(prizeWheelSpins);

    if (iapRIdx > 0)
      sb.Append(iapRIdx);

    if (maxCoinsEver > 0)
      sb.Append(maxCoinsEver.ToString("r"));

    if (lastReviewAppVersion > 0)
      sb.Append(lastReviewAppVersion);

    // Dates and keys get separate null checks, so either list can appear without the other, each
    // with its own leading comma.
    var appendSentGifts = sentGiftDates != null;
    if (appendSentGifts)
    {
      sb.Append(",");
      sb.AppendSpecial(sentGiftDates);
    }
    if (sentGiftKeys != null)
    {
      sb.Append(",");
      sb.AppendSpecial(sentGiftKeys);
    }

    var appendClaimedGifts = claimedGiftDates != null;
    if (appendClaimedGifts)
    {
      sb.Append(",");
      sb.AppendSpecial(claimedGiftDates);
    }
    if (claimedGiftKeys != null)
    {
      sb.Append(",");
      sb.AppendSpecial(claimedGiftKeys);
    }


    // when sent sn friend invite
    if (snFriendInvites > 0)
    {
      sb.Append(",");
      sb.Append(snFriendInvites);
    }

    // any json payloads because we are to execute them anyways
    if (!string.IsNullOrEmpty(pendingClientGifts))
    {
      sb.Append(",");
      sb.Append(pendingClientGifts);
    }

    if (!string.IsNullOrEmpty(lastAdId))
    {
      sb.Append(",");
      sb.Append(lastAdId);
    }

    if (clawbackData != null && clawbackData.Count > 0)
    {
      sb.Append(",");
      sb.AppendSpecial(clawbackData);
    }

    if (vipPoints > 0)
    {
      sb.Append(",");
      sb.Append(vipPoints);
    }

    if (lastPurchaseDate.IsSet())
    {
      sb.Append(",");
      sb.AppendSpecial(lastPurchaseDate);
    }

    if (lastVipDecayAppliedDate.IsSet())
    {
      sb.Append(",");
      sb.AppendSpecial(lastVipDecayAppliedDate);
    }

    if (vipAllThemesUnlockStart.IsSet())
    {
      sb.Append(",");
      sb.AppendSpecial(vipAllThemesUnlockStart);
    }
    
    if (vipAllThemesUnlockHours > 0)
    {
      sb.Append(",");
      sb.Append(vipAllThemesUnlockHours);
    }
    
    if (keyCount > 0)
    {
      sb.Append(",");
      // Rounded to an int, so a fractional count like 2.6 is written as 3 and small float
      // differences do not change the string.
      sb.Append(Mathf.RoundToInt(keyCount));
    }
    
    if (unlockedMachines != null && unlockedMachines.Count > 0) {
      sb.Append(",");
      sb.AppendSpecial(unlockedMachines, !supportOldSaves);
    }
    
    // if supporting old saves, make sure to set this to false above!
    if (!supportOldSaves)
    {
      // Only reached when supportOldSaves is false. Each collection is appended only when
      // non-empty.
      if (lastDynamicTuningActivationTime != null && lastDynamicTuningActivationTime.Count > 0)
      {
        sb.AppendSpecial(lastDynamicTuningActivationTime);
      }
      if (dynamicTuningActivations != null && dynamicTuningActivations.Count > 0)
      {
        sb.AppendSpecial(dynamicTuningActivations);
      }
      if (genericKeyValueCollection != null && genericKeyValueCollection.Count > 0)
      {
        // Cast so the dictionary overload of AppendSpecial formats the collection.
        sb.AppendSpecial((Dictionary<string, string>)genericKeyValueCollection);
      }
    }


    return sb.ToString();
  }

  /// <summary>
  /// Reads start coins, start keys and initial themes from the shared game constants and settings.
  /// Guid stays empty and the date fields keep their defaults.
  /// </summary>
  public static PersistedData SetupNewData()
  {
    var cnst = Brain.instance._gameConsts;

    var data = new PersistedData();
    data.guid = string.Empty;
    data.deviceId = HelperMethods.DeviceId;
    data.platform = DataPersister.GetPlatform(); 
    data.numSessions = 0;
    // The record starts with one change counted rather than zero.
    data.numChanges = 1;
    data.numCoins = GameSettings.instance.startCoins;
    // Lifetime coins start equal to the starting balance.
    data.numCoinsEver = data.numCoins;
    data.lastReviewAppVersion = 0;
    data.keyCount = cnst.START_KEYS;

    // Don't just delete this
    data.numFriends = 0;
    data.maxCoinsEver = 0;
    data.maxCoinsToday = 0;
    data.maxCoinsYesterday = 0;
    data.xpLevel = 1;
    data.sounds = true;
    data.music = true;
    
    data.unlockedMachines = new HashSet<string>();

    // Seeds the unlocked set with each initial theme. Since it is a HashSet, duplicates collapse.
    cnst.INITIAL_THEMES.Map(a => data.unlockedMachines.Add(a));

    // Do NOT set time
    return data;
  }
}

using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Text;

public class TuningData : EncryptedMessage
{
  public string deviceId;

  public string xpLevels; // string of xpLevels delimitted by comma

  public string forceResults; // force results as json - deprecated... ignore

  public string[] localNotifs;
  public string[] localBonusChestNotifs;

  public string[] promoSkus;  // new skus to add
  
  public List<float> coinPurchaseData;
  
  public bool highDollarSku; // split into highDollarMod and showOnEvery in future version.

  public int rateAppVersion; // rate app version for firing off prompt
  public float incentReviewCoinAmount; //Amount to incentivise via review .0 disabled.
  public int incentReviewMinLevel; //How high the player must be before the review popup will show up.

  // simply just a new field we need due to needing to not set changed data
  public string[] localTournamentNotifs;

  //Slot Designer Xport data
  public Dictionary<string, string> slotDesignerTunings;
    
  // hard level cap
  public int levelCap;

  public int baseSkuValueForLevelCap;

  public int multiplierForLevelCap;

  public DateTime serverTime;

  // VIP YEAH
  public bool vip;

  // major version 5.0
  public string hourlyBonus;
  public string jackpotPrizesPick2; // json blob, 

  // 5.1.8s
  // V3 of hit frequency
  public float xpPowerMod; // modifier of XP/win based on Maps.pdbb 'win_xp' column. 
  public string betAmounts;

  #region versioned
  public List<string> vipNames; // one for every level we have.
  public List<int> vipPointsToNextLevel;  // one for every level we have
  public List<float> vipCoinPackageMult;  // one for every level we have
  public List<float> vipPointMultiplier;  // one for every level we have  
  public List<float> vipXpMultiplier;     // one for every level we have      
  public List<int> vipService; // indicator of what gold delivery/etc they get
  public List<float> vipDailyGiftMultiplier;     // DEPRECIATED
  public List<int> vipBonusKeysUnlocked;  // one for every level we have
  public DynamicTuningInfo[] dynamicTuningInfo;	  // ARRAY of unpack data for dynamic tuning

  public float hourlyBase; // one - stored in the serverTable gameConsts currently 
  public float hourlyReturningMultiplier;
  
  // hack to get out the daily
  public float dailyBase;
  public float dailyReturningMultiplier;

  public float hourlyCollectTime;
  public float hourlyCollectTimePayer;

  // rng control
  public int rng;
  public int tournaments;
  
  public bool showTourneyBetInterstitial = false;
  public Dictionary<string, string> tourneyBetInterstitialValues;
  public Dictionary<string, ThemeTagData> _overrideThemeTags;
  
  #endregion

  public bool strictPdcv = true; //less fudging

  public static StringBuilder sb = new StringBuilder();

  /// <summary>
  /// Order and separators must match the server. The comma after coinPurchaseData appears only when
  /// it is present. Each dynamic tuning entry adds its own comma-led piece at the end.
  /// </summary>
  public override string GetHashMessage()
  {
    sb.Length = 0;
    sb.Append(deviceId);
    sb.Append(",");
    sb.Append(xpLevels);
    sb.Append(",");
    sb.Append(forceResults);
    sb.Append(",");
    sb.AppendSpecial(localNotifs);
    sb.Append(",");
    sb.AppendSpecial(localBonusChestNotifs);
    sb.Append(",");
    sb.AppendSpecial(promoSkus);
        
    sb.Append(",");
    if (coinPurchaseData != null)
    {
      sb.AppendSpecial(coinPurchaseData);
      sb.Append(",");
    }    

    sb.Append(highDollarSku);
    sb.Append(",");

    sb.Append(rateAppVersion);
    sb.Append(",");

    sb.AppendSpecial(localTournamentNotifs);
    sb.Append(",");

    sb.AppendSpecial(slotDesignerTunings);
    sb.Append(",");

    sb.Append(levelCap);
    sb.Append(",");

    sb.AppendSpecial(serverTime);
    sb.Append(",");

    // new vip stuff v1
    sb.Append(vip);
    sb.Append(",");
    sb.AppendSpecial(vipNames);
    sb.Append(",");
    sb.AppendSpecial(vipPointsToNextLevel);
    sb.Append(",");
    sb.AppendSpecial(vipCoinPackageMult);
    sb.Append(",");
    sb.AppendSpecial(vipPointMultiplier);
    sb.Append(",");
    sb.AppendSpecial(vipXpMultiplier);
    sb.Append(",");
    sb.AppendSpecial(vipService);
    sb.Append(",");
    sb.AppendSpecial(vipBonusKeysUnlocked);
    sb.Append(",");
    sb.AppendSpecial(vipDailyGiftMultiplier);
    sb.Append(",");

    sb.Append(hourlyBonus);
    sb.Append(",");
    sb.Append(jackpotPrizesPick2);
    sb.Append(",");
    
    sb.Append(rng);
    sb.Append(",");
    sb.Append(strictPdcv);
    sb.Append(",");
    sb.Append(tournaments);
    sb.Append(",");
    sb.Append(xpPowerMod);
    sb.Append(",");
    sb.Append(betAmounts);
    sb.Append(",");
    
    sb.Append(baseSkuValueForLevelCap);
    sb.Append(",");
    sb.Append(multiplierForLevelCap);
    sb.Append(",");

    // pico 1.1 hourly bonus + daily gift data, has to be at the end so no one forgets it!  
    sb.Append(hourlyBase);
    sb.Append(",");
    sb.Append(hourlyReturningMultiplier);
    sb.Append(",");
    sb.Append(dailyBase);
    sb.Append(",");
    sb.Append(dailyReturningMultiplier);
    sb.Append(",");
    sb.AppendSpecial(hourlyCollectTime); // appended special for round trip decimal handling to test local faker
    sb.Append(",");
    sb.AppendSpecial(hourlyCollectTimePayer); // appended special for round trip decimal handling to test local faker
    sb.Append(",");

    sb.Append(incentReviewCoinAmount);
    sb.Append(",");
    sb.Append(incentReviewMinLevel);
    sb.Append(",");

    sb.AppendSpecial(_overrideThemeTags);
    if (dynamicTuningInfo != null && dynamicTuningInfo.Length > 0) {
      for (var i = 0; i < dynamicTuningInfo.Length; i++) {
        sb.Append(",");
        sb.Append(dynamicTuningInfo[i].GetHashString());
      }
    }
    return sb.ToString();
  }
}

// Simple holder of our tuning data - downloads when we need it.
public class TuningDataManager : MonoBehaviour
{
  public TextAsset _jackpotPrizeData = null;
  public TextAsset _jackpotPrizeDataPick2 = null;
  public UiManager _uiManagerPrefab = null;  

  public static TuningData _data;
  public static TuningDataManager instance;
  public bool _tuningDataDownloaded;
  public float _nextTuningDataCheck;
  
  event System.Action<TuningData> _onGotTuningDataEvent;
  
  void Awake()
  {
    instance = this;

    // Tuning is requested once the save loads, subject to the once-per-day throttle.
    DataPersister.instance.AddOnDataLoadedCallback((PersistedData pd) =>
    {
      DownloadTuningData(force: false);
    });
  }

  void GotTuningData(TuningData data)
  {
    _tuningDataDownloaded = true;    
    StartCoroutine(GotTuningDataCor(data));
  }

  /// <summary>
  /// Data is stored and the clock set at once, but listeners are told only after any spin and
  /// end-of-spin handling finish and the purchase screen closes, so tuning does not change mid-spin
  /// or mid-purchase.
  /// </summary>
  IEnumerator GotTuningDataCor(TuningData data)
  {
    Brain.instance._tuningData = data;
    _data = data;

    if (DataPersister.instance != null && DataPersister.instance._log != null)
      DataPersister.instance._log.defaultTournamentLevel = _data.tournaments;

    // Now setup promo skus with identifier in development
    var prodString = "";
    // The prefix is empty, so this block never runs.
    if (!string.IsNullOrEmpty(prodString) && data != null && data.promoSkus != null)
    {
      for (int i = 0; i < _data.promoSkus.Length; i++)
      {
        if (!_data.promoSkus[i].Contains(prodString))
        {
          _data.promoSkus[i] = prodString + _data.promoSkus[i];
        }
      }
    }

    ServerTimeManager.instance.SetServerTime(_data.serverTime);

    // don't update until we're not spinning - mwahahaaha!
    if (SlotMachine.instance != null)
    {
      while (SlotMachine.instance._isSpinning || SlotMachine.instance._isHandlingEndOfSpin)
      {
        yield return 1;
      }
    }
    while (IAPScreen.instance != null)
    {
      yield return 1;
    }

    if (_onGotTuningDataEvent != null)
    {
      _onGotTuningDataEvent.Invoke(_data);
    }
  }
  
  public void DownloadTuningData(bool force = false)
  {
    if (!force && _nextTuningDataCheck > 0 && Time.realtimeSinceStartup < _nextTuningDataCheck)
      return;
    
    FC.Debug.Log("DownloadTuningData - Downloading tuning data now!");

    // Next automatic check is 86400 seconds, one day of real time, later; force skips the wait.
    _nextTuningDataCheck = Time.realtimeSinceStartup + 86400;
    // Cleared so new subscribers do not get stale data before the fresh download arrives.
    _tuningDataDownloaded = false;
    RemoteSaves.instance.GetTuningData(GotTuningData);
  }

  public void AddOnGotTuningDataCallback(Action<TuningData> cb)
  {
    // Removing first keeps a repeated registration from firing twice per event.
    _onGotTuningDataEvent -= cb;
    _onGotTuningDataEvent += cb;

    if (_tuningDataDownloaded && _data != null)
    {
      // Late subscribers get the current data at once, even before the spin and purchase-screen
      // wait of a later download ends.
      cb(_data);
    }
  }


}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// One player's saved state; the current copy is reached through GetLog.
/// </summary>
public class PersistedDataLog
{
    public bool        notifications = true;
    public int         numActions;                               // how many times have you spun?
    public int         fileId;                                   // What version of persisted objects you belong to
    public bool        seenAgeGateScreen = true;                 // Whether this user has ever seen the age gate dialog
    public int         version;                                  // What product version you belong to
    public bool        playedTournament;
    public bool        seenTournamentUnlockedDialog;
    /// <summary>
    /// DateTime fields without an initializer default to DateTime.MinValue, so on a fresh log these
    /// times are already in the past.
    /// </summary>
    public DateTime    canSelectAgeAgainTime;                    // the Min time a user can select his age again
    public DateTime    fbConxNextTime;                           // the Min time a user can attempt a FB connexion again
    public int         fbTries;
    public int         nextOptionalVersionForDialog;             // What's the smallest catalog version that should be checked for the "optional buy now" dialogs?
    public string      firstName;                                // Best guess of player's first name
    public int         defaultTournamentLevel = 7;               // level user selected in tournament details
    public string      lastPromoId;                              // Most recent promo dismissed by player
    public DateTime    lastPromoSeenTime;                        // When iremember the last promo was closed
    public int         lastPromoSeenTimes;                       // How many times have you remembered the last promo being closed
    /// <summary>
    /// Like purchasedPromos, betAmounts and winNotifs, these lists have no initializer and are null
    /// on a new log until something assigns them.
    /// </summary>
    public List<string> lastPromoIdL;                            // Most recent promo dismissed by player - list version
    public List<DateTime> lastPromoSeenTimeL;                    // When i remember the last promo was closed - list version
    public List<int>    lastPromoSeenTimesL;                     // How many times have you remembered the last promo being closed - list version
    public List<DateTime> firstPromoSeenTimeL;                   // The first time ever i remember each promo being closed (must be reset every time the promos.txt chages!! - sdring list trick)
    /// <summary>
    /// These three dictionaries start empty rather than null, so lookups and adds work on a fresh
    /// log.
    /// </summary>
    public Dictionary<string, DateTime> seenPromoLog = new Dictionary<string, DateTime>(); //how many times has this promo been seen
    public Dictionary<string, DateTime> lastDynamicTuningActivationTime = new Dictionary<string, DateTime>();
    public Dictionary<string, int> dynamicTuningActivations = new Dictionary<string, int>();
    public HashSet<string> purchasedPromos;
    public Dictionary<string, int>  betAmounts;                  // Most recent bet amount used on each slot machine. String typically = prod). Doesn't need to be persisted.
    public string      lastSlotMachine;                          // Most recent type of slot machine played (prod)
    public DateTime    lastSendFeedback;                         // To stop them from spamming. Essentially we bottleneck the sendFeedback() method call to only run every minute
    public DateTime    nextDauDate;                              // As an added guard, we persist the next time to send DAU
    public int         memoryWarnings;                           // Number of memory warnings received this session
    public int         ratedApp;                                 //if the user already rated the app
    public DateTime    lastReviewAppTime;                        // The last time we showed the review app pp
    public int         currentReviewAppInterval;
    public bool        allThemesUnlocked = false;
    public bool        alreadySeenThisVersionReviewScreen = false;
    public IncentivizedPush.IncentivizedPushStatus incPuStatus;  // What's the last thing that happened 
    /// <summary>
    /// DateTime.MinValue is at or before any current time, so no wait applies until a real time is
    /// stored.
    /// </summary>
    public DateTime    incPuSeenTime = DateTime.MinValue;        // The earliest time the incentivzied push should show again
    public int         incPuSeenCount;                           // How many times it was seen. Caps the amount of time it can show
    public DateTime    giftBoxAdLastShownTime;                   // previously featuredAppsLastShownTime;  In case this notification was not seen yet, but a new one was downloaded - should it be shown?
    public DateTime    lastVipSyncShown;                         // Used to ensure that we don't show the vip sync screen more than once a day
    public int         numVipSyncShown;                          // In case player hasn't synced yet, we want to show the screen no more than three times total
    public DateTime    lastVipDecayShown;                        // Used to ensure that we don't show the Vip decay screen more than once a day

    /// <summary>
    /// Field initializers run before this empty body, so a new log starts with notifications and
    /// seenAgeGateScreen true and defaultTournamentLevel at 7.
    /// </summary>
    public PersistedDataLog()
    {
    }

    /// <summary>
    /// Returns the log held by DataPersister.instance, or null when either the persister or its log
    /// is missing, so callers must check for null before use.
    /// </summary>
    public static PersistedDataLog GetLog()
    {
        if (DataPersister.instance != null && DataPersister.instance._log != null)
            return DataPersister.instance._log;

        return null;
    }

    // json opts (see PersistedObject class)
    public int          serverTypeOverride = 3;

    // Winning Notification
    public List<WinNotif> winNotifs;                             // Notifications for unnoticed recent wins by users. Can be a mix of normals and gifts.
    public int          winNotifTier;                            // The highest recent win the player has reached. Used to calculate number of notifs to create & trim on new wags
    /// <summary>
    /// new DateTime() equals DateTime.MinValue, so on a fresh log any elapsed-time check against
    /// this or lastTierReset sees a very large gap.
    /// </summary>
    public DateTime     newestWinNotifTimestamp = new DateTime();// Timestamp of the most recent win notification item created. Used to decide how often to create new notifs
    public DateTime     lastTierReset = new DateTime();          // When did the win notifications tier last get reset inside of a day? 
}

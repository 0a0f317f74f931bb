/*
 * Fetches personalised promotions from the promo server, chooses which to show, downloads their
 * asset bundles and keeps the live Promo objects. CheckForPromos throttles a coroutine that waits
 * for save, tuning and billing data, posts a request and keeps the returned PromoInfo entries that
 * validate. CheckForActivePromos then groups valid promos by segment in priority order and, using
 * seen times in the persisted log, picks at most one per segment, or the forced list. It downloads
 * any not yet live, and OnBundleLoaded instantiates and registers each one. TryShowingLobbyPopUps
 * decides which single lobby window, promo or other, is shown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using System.Linq;
using FC;
using Debug = FC.Debug;

public class PromoManager : MonoBehaviour
{
    /// <summary>
    /// 1 × 15 × 60 = 900 seconds, the minimum gap between unforced checks.
    /// </summary>
    public const float PromoCheckInterval = 1f * 15f * 60f;

    public static PromoManager instance;

    /// <summary>
    /// Promos count as on whenever a GameLoadingManager exists; forced checks ignore this.
    /// </summary>
    public static bool PromosOn
    {
        get
        {
            if (GameLoadingManager.instance == null) { return false; }

            return true;
        }
    }

    /// <summary>
    /// True when nothing is tracked or every non-null request is complete; null entries count as
    /// done.
    /// </summary>
    public bool _allPromosDownloaded
    {
        get
        {
            if (_downloadRequests != null && _downloadRequests.Count > 0)
            {
                foreach(KeyValuePair<string, DownloadRequest> kvp in _downloadRequests)
                {
                    if (kvp.Value != null)
                    {
                        if (kvp.Value._complete == false)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }

    public bool PromosAvailableToShow
    {
        get
        {
            foreach(Promo promo in _promos)
            {
                if (promo.ReadyToShow)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Every promo the server returned that passed ValidateMessage, replaced as a whole on each
    /// fetch that returns entries.
    /// </summary>
    private List<PromoInfo> _fullPromoList = new List<PromoInfo>();
    /// <summary>
    /// Promos pinned by ForcePromo; while non-empty they replace the normal per-segment choice.
    /// </summary>
    private List<PromoInfo> _forcePromoList = new List<PromoInfo>();
    /// <summary>
    /// Segment name to currently valid promos, ordered by ascending _priority; rebuilt by
    /// GenerateSegmentedPromoList.
    /// </summary>
    private Dictionary<string, List<PromoInfo>> _segmentedPromoList = new Dictionary<string, List<PromoInfo>>();
    /// <summary>
    /// Result of the last GenerateListOfPromosToDisplay; it can be the same list object as
    /// _forcePromoList.
    /// </summary>
    private List<PromoInfo> _promosToDisplay = new List<PromoInfo>();
    private Dictionary<string, DateTime> _seenPromoTimes = new Dictionary<string, DateTime>();

    public List<Promo> _promos = new List<Promo>();
    /// <summary>
    /// Theme-unlock promos whose theme the save had not unlocked when processed; IsThemeUnlocked
    /// reads this.
    /// </summary>
    private List<Promo> _machineUnlockPromos = new List<Promo>();

    /// <summary>
    /// Time.time before which CheckForPromos does nothing unless forced.
    /// </summary>
    public float _nextCheckTime = 0.0f;

    /// <summary>
    /// Keyed by PromoInfo.GetUniqueId; each value is the latest download request for that promo.
    /// </summary>
    public Dictionary<string, DownloadRequest> _downloadRequests = new Dictionary<string, DownloadRequest>();
    /// <summary>
    /// Keyed by promo id; holds the Promo created from each loaded bundle.
    /// </summary>
    public Dictionary<string, Promo> _loadedPromos = new Dictionary<string, Promo>();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Instantiates the prefab, or the first asset in the bundle when none is given, and copies id,
    /// info, IAP data and show time onto its Promo component. It then initialises the component
    /// with false and registers it in _promos. response must not be null, since its fields are read
    /// unconditionally.
    /// </summary>
    public Promo AddPromo(AssetBundle bundle, string PromoID="", PromoInfo response=null, GameObject prefab=null)
    {
        if (prefab == null)
        {
            UnityEngine.Object[] assets = bundle.LoadAllAssets();
            prefab = assets[0] as GameObject;
        }

        GameObject created = Instantiate(prefab) as GameObject;
        created.transform.localScale = Vector3.one;

        Promo promoScript = created.GetComponent<Promo>();
        promoScript._id = PromoID;
        promoScript._info = response;
        promoScript._iapPackageDatas = response._iapPackageData;
        promoScript._minutesBetweenShows = response._showTime;
        promoScript.InitializePromo(false);
        AddPromo(_promos, promoScript);

        return promoScript;
    }

    void GotTuningData(TuningData data)
    {
        // Goes through the throttle, so tuning that arrives within the interval starts no new
        // fetch.
        CheckForPromos();
    }

    void ClearAllPromos()
    {
        _promos.Clear();
        _machineUnlockPromos.Clear();
    }

    public void CheckForPromos(bool force = false)
    {
        // force skips both the interval and PromosOn. Example: a check at Time.time 100 sets the
        // next to 1000, so unforced calls before then do nothing.
        if ((Time.time >= _nextCheckTime && PromosOn) || force)
        {
            _nextCheckTime = Time.time + PromoCheckInterval;
            // The coroutine is started on Brain, so its lifetime follows Brain's object rather
            // than this one.
            Brain.instance.StartCoroutine(CheckForPersonalPromosCor());
        }
    }

    /// <summary>
    /// Keeps the previous map when the full list is empty; otherwise rebuilds it from promos that
    /// pass IsCurrentlyValidPromo.
    /// </summary>
    void GenerateSegmentedPromoList()
    {
        if (_fullPromoList != null && _fullPromoList.Count > 0)
        {
            _segmentedPromoList = new Dictionary<string, List<PromoInfo>>();
            for (int i = 0, iMax = _fullPromoList.Count; i < iMax; i++)
            {
                PromoInfo promo = _fullPromoList[i];
                if (promo.IsCurrentlyValidPromo())
                {
                    string segment = _fullPromoList[i]._segmentName;
                    if (_segmentedPromoList.ContainsKey(segment))
                    {
                        List<PromoInfo> pl = _segmentedPromoList[segment];
                        // Insertion sort: a promo goes before the first entry with a larger
                        // _priority, so lower values come first. Example: priorities [1,3] with a
                        // new 2 give [1,2,3]; a new 5 reaches the last slot and is appended by the
                        // check at the loop's end.
                        for (int j = 0; j < pl.Count; j++)
                        {
                            if (promo._priority < pl[j]._priority)
                            {
                                pl.Insert(j, promo);
                                break;
                            }
                            else if (promo._priority == pl[j]._priority)
                            {
                                //existing and this have same priority. sort by most recently seen
                                PersistedDataLog log = PersistedDataLog.GetLog();

                                // A never-seen promo keeps DateTime.MinValue, so its show window
                                // is long over and only the second tie rule below can place it
                                // early.
                                DateTime thisSeen = DateTime.MinValue;
                                log.seenPromoLog.TryGetValue(promo._id, out thisSeen);
                             
                                // On a tie the promo goes first while it is still inside its show
                                // window, its seen time plus show minutes being later than now.
                                if (thisSeen.AddMinutes(promo.GetShowtimeMinutes()) > System.DateTime.UtcNow)
                                {
                                    pl.Insert(j, promo);
                                    break;
                                }
                                else
                                {
                                    DateTime compareSeen = DateTime.MinValue;
                                    if(log.seenPromoLog.TryGetValue(pl[j]._id, out compareSeen))
                                    {
                                        // Otherwise it goes before a tie that was seen later than
                                        // it and whose show window has ended; a tie that was never
                                        // seen is passed over.
                                        if ((thisSeen < compareSeen) &&
                                            ((compareSeen.AddMinutes(pl[j].GetShowtimeMinutes())).CompareTo(DateTime.UtcNow) < 0))
                                        {
                                            pl.Insert(j, promo);
                                            break;
                                        }
                                    }
                                }
                            }

                            // Reaching the last entry without inserting appends, so each valid
                            // promo is placed exactly once.
                            if (j + 1 == pl.Count)
                            {
                                pl.Insert(j + 1, promo);
                                break;
                            }
                        }
                    }
                    else
                    {
                        _segmentedPromoList.Add(segment, new List<PromoInfo>());
                        _segmentedPromoList[segment].Add(promo);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the promo in the full list, where the last match wins, records or refreshes its seen
    /// time and returns when its showing ends. Example with 60 show and 1440 reshow minutes: a
    /// promo seen 2 hours ago keeps that time and returns an end 1 hour ago. One seen 2 days ago
    /// resets to now and returns now plus 60 minutes. Unknown ids return DateTime.MinValue.
    /// </summary>
    public DateTime GetAndSetEndTimeForPromoId(string id)
    {
        PromoInfo pi = null;
        for (int p = 0; p < _fullPromoList.Count; p++)
        {
            if (_fullPromoList[p]._id == id)
            {
                pi = _fullPromoList[p];
            }
        }

        if (pi != null)
        {
            PersistedDataLog log = PersistedDataLog.GetLog();
            if (log.seenPromoLog.ContainsKey(id))
            {
                if (((log.seenPromoLog[id].AddMinutes(pi.GetReshowTimeMinutes())).CompareTo(DateTime.UtcNow)) < 0)
                {
                    Debug.Log("PromoWindow.GetAndSetEndTimeForPromoId: TIME TO RESET VIEW TIME: " + id);
                    log.seenPromoLog[id] = System.DateTime.UtcNow;
                }
            }
            else
            {
                Debug.Log("PromoWindow.GetAndSetEndTimeForPromoId: FIRST TIME SEEING PROMO: " + id);
                log.seenPromoLog.Add(id, System.DateTime.UtcNow);
            }

            return log.seenPromoLog[id].AddMinutes(pi.GetShowtimeMinutes());
        }
        else
        {
            Debug.LogError("PromoWindow.GetAndSetEndTimeForPromoId: Error! couldn't find this promo id in our list: " + id);
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// A match needs both the id and the segment name; null input or an empty forced list gives
    /// false.
    /// </summary>
    public bool IsForcedPromo(PromoInfo promoToCheck)
    {
        if (_forcePromoList != null && _forcePromoList.Count > 0 && promoToCheck != null)
        {
            for (int i = 0; i < _forcePromoList.Count; i++)
            {
                if (_forcePromoList[i]._id == promoToCheck._id && _forcePromoList[i]._segmentName == promoToCheck._segmentName)
                {
                    return true;
                }
            }
        }
        return false;
    }

    void GenerateListOfPromosToDisplay()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();

        _promosToDisplay = new List<PromoInfo>();
        if (_forcePromoList != null && _forcePromoList.Count > 0)
        {
            // Forced promos, when any exist, become the whole display list.
            _promosToDisplay = _forcePromoList;
        }
        else
        {
            foreach (KeyValuePair<string, List<PromoInfo>> p in _segmentedPromoList)
            {
                List<PromoInfo> pList = p.Value;

                // Walks each segment from the lowest _priority value up and keeps only the first
                // eligible promo: one never seen, still within its show minutes, or past its
                // reshow minutes. Example with 60 and 1440: seen 30 minutes ago qualifies, seen 5
                // hours ago is skipped, seen 2 days ago qualifies again.
                for (int i = pList.Count, iMax = 0; iMax < i; iMax++)
                {
                    PromoInfo pi = pList[iMax];
                    if (log.seenPromoLog.ContainsKey(pi._id))
                    {
                        System.DateTime seenDate = log.seenPromoLog[pi._id];

                        if ((seenDate.AddMinutes(pi.GetShowtimeMinutes())).CompareTo(System.DateTime.UtcNow) > 0
                            || (seenDate.AddMinutes(pi.GetReshowTimeMinutes())).CompareTo(System.DateTime.UtcNow) < 0)
                        {
                            _promosToDisplay.Add(pi);
                            break;
                        }
                    }
                    else
                    {
                        _promosToDisplay.Add(pi);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pins one promo for display, optionally dropping earlier pins, and forgets its seen time so
    /// it shows as new. When segmentId passes IsEmpty any segment matches, and the first matching
    /// entry is taken.
    /// </summary>
    public void ForcePromo(string promoId, bool clearAllOldForcedPromos, string segmentId)
    {
        PromoInfo promo = null;
        if (_fullPromoList == null || _fullPromoList.Count <= 0)
        {
            Debug.LogError("NO PROMOS LOADED IN CLIENT!");
        }

        for (int i = 0; i < _fullPromoList.Count; i++)
        {
            if (_fullPromoList[i]._id == promoId)
            {
                if (segmentId.IsEmpty() || _fullPromoList[i]._segmentName == segmentId)
                {
                    promo = _fullPromoList[i];
                    Debug.Log("Found promo with id " + promoId + " on the client");
                    break;
                }
            }
        }

        if (promo == null)
        {
            Debug.LogError("Could not find promo on the client! ID: " + promoId + " Full promo list: ");
            for (int i = 0; i < _fullPromoList.Count; i++)
            {
                Debug.Log($"{(i + 1)}: {_fullPromoList[i]._id}"); //log each promo on the client
            }
        }

        // Destroys every live promo, except already pinned ones when earlier pins are kept.
        if (_promos != null)
        {
            for (int i = 0; i < _promos.Count; i++)
            {
                bool shouldDestroy = true;
                if (clearAllOldForcedPromos == false)
                {
                    for (int j = 0; j < _forcePromoList.Count; j++)
                    {
                        if (_forcePromoList[j]._id == _promos[i]._id && _forcePromoList[j]._segmentName == _promos[i]._info._segmentName)
                        {
                            shouldDestroy = false;
                            break;
                        }
                    }
                }

                if (shouldDestroy)
                {
                    _promos[i].DestroyPromo();
                }
            }
        }

        if (clearAllOldForcedPromos)
        {
            _forcePromoList = new List<PromoInfo>();
        }

        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log.seenPromoLog.ContainsKey(promoId))
        {
            log.seenPromoLog.Remove(promoId);
        }

        // An id not found on the client is logged but not pinned; CheckForActivePromos still runs.
        if (promo != null)
        {
            _forcePromoList.Add(promo);
        }
        CheckForActivePromos();
    }

    /// <summary>
    /// Does nothing until a full list exists. Live promos first get PotentiallyDeletePromo, then
    /// the segment and display lists are rebuilt and missing promos downloaded.
    /// </summary>
    void CheckForActivePromos()
    {
        if (_fullPromoList != null && _fullPromoList.Count > 0)
        {
            if (_promos != null)
            {
                for (int i = 0; i < _promos.Count; i++)
                {
                    _promos[i].PotentiallyDeletePromo();
                }
            }

            GenerateSegmentedPromoList();
            GenerateListOfPromosToDisplay();

            if (_promosToDisplay != null && _promosToDisplay.Count > 0)
            {
                //found a promo, so perform actions
                this.gameObject.SetActive(true);
                for (int i = 0; i < _promosToDisplay.Count; i++)
                {
                    bool downloadNewPromo = true;
                    // The scan stops without downloading when it meets a live promo whose _info is
                    // null or whose id matches.
                    for (int j = 0; j < _promos.Count; j++)
                    {
                        if (_promos[j]._info == null || _promos[j]._id == _promosToDisplay[i]._id)
                        {
                            downloadNewPromo = false;
                            break;
                        }
                    }

                    if (downloadNewPromo)
                    {
                        DownloadPromo(_promosToDisplay[i]);
                    }
                }
            }
        }
    }

    IEnumerator CheckForPersonalPromosCor()
    {
        // Waits a frame at a time for loaded save data with a guid, a fully loaded Brain and
        // downloaded tuning data, then until one second of game time has passed.
        while (!DataPersister.instance._loadedData || (string.IsNullOrEmpty(DataPersister.instance._data.guid)) || !Brain._fullyLoaded || !TuningDataManager.instance._tuningDataDownloaded)
        {
            yield return 1;
        }
        while (Time.time < 1f)
        {
            yield return 1;
        }

        PostData pd = new PostData();
        pd.json = "2";

        string url = string.Format("{0}/{1}", RemoteSaves.PROMO_URL, "GetPromos");

        FCWWW www = new FCWWW();
        FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();
        // Yielding on the post means the result fields are filled by the time this resumes.
        yield return Brain.instance.StartCoroutine(www.Post(post, url, pd.HashMessageAndGetForm(), null, 10f, 60f));

        string errorMsg = string.Empty;
        bool success = false;
        // A transport error, null or empty text, or -1 counts as failure and schedules a retry; 0
        // is success with no promos; anything else is parsed.
        if (!string.IsNullOrEmpty(post.error) || post.www == null)
        {
            errorMsg = post.error ?? "null result";
        }
        else if (string.IsNullOrEmpty(post.www.text))
        {
            errorMsg = "empty result";
        }
        else if (post.www.text == "0")
        {
            Debug.LogWarning("CheckForPromos: got 0 response code. no promos");
            success = true;
        }
        else if (post.www.text == "-1")
        {
            errorMsg = "CheckForPromos: got -1 response code. error! gonna retry.";
        }
        else
        {
            if (IAPManager.instance._billingSupported == false)
            {
                Debug.LogWarning("Waiting for the SKUs to download before we process promos!");
                // Parsing is held until IAPManager reports billing support.
                while (IAPManager.instance._billingSupported == false)
                {
                    yield return 1;
                }
            }

            try
            {
                PromoInfo[] promos = HelperMethods.ParseJson<PromoInfo[]>(post.www.text);
                // A null or empty array still counts as success and keeps the previous full list.
                if (promos != null && promos.Length > 0)
                {
                    var promoList = new List<PromoInfo>();
                    for (int i = 0; i < promos.Length; i++)
                    {
                        // Invalid entries are dropped one by one; the rest replace the full list.
                        if (promos[i].ValidateMessage())
                        {
                            promoList.Add(promos[i]);
                        }
                        else
                        {
                            Debug.LogError("Promo validation failed! " + promos[i]._id);
                        }
                    }

                    _fullPromoList = promoList;
                    CheckForActivePromos();
                }
                else
                {
                    Debug.Log("RefreshPromos: warning, returned promo list is null or 0 length");
                }

                success = true;
                // Runs after every successful parse, even when no promos came back.
                instance.TryShowingLobbyPopUps();
            }
            catch (Exception e)
            {
                // Any exception while parsing or processing marks failure and keeps the raw text
                // for the log.
                errorMsg = e + "\n\n" + post.www.text;
                success = false;
            }
        }

        if (!success)
        {
            Debug.LogError("CheckForPersonalPromos error from " + RemoteSaves.PROMO_URL + "/ : " + errorMsg);
            if (post != null && post.www != null && !string.IsNullOrEmpty(post.www.text))
            {
                Debug.LogError("CheckForPersonalPromos error with text " + post.www.text);
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(30f, 60f));  //retry after 30 seconds + random(0-30)
            // The retry is a new coroutine on Brain; this one then ends.
            Brain.instance.StartCoroutine(CheckForPersonalPromosCor());
        }
    }

    void DownloadPromo(PromoInfo promoToDownload)
    {
        // Completion goes to OnPromoDownloaded and bundle loading to OnBundleLoaded.
        DownloadRequestCallbackGroup downloadCallbacks = new DownloadRequestCallbackGroup();
        downloadCallbacks._successCb = OnPromoDownloaded;
        downloadCallbacks._assetBundleLoadedCb = OnBundleLoaded;

        //if we're waiting on a download to complete, and then get a new request, replace the old with the new
        DownloadRequest newRequest = DownloadManager.instance.DownloadPromo(promoToDownload._url, DownloadRequestSource.Promo, downloadCallbacks);
        // Only the first entry with the same file name is removed, and the loop breaks at once, so
        // enumeration does not resume over the changed dictionary.
        foreach (KeyValuePair<string, DownloadRequest> download in _downloadRequests)
        {
            if (download.Value._filename == newRequest._filename)
            {
                _downloadRequests.Remove(download.Key);
                break;
            }
        }

        // The new request is then stored under the promo's unique id, overwriting any older one.
        if (_downloadRequests.ContainsKey(promoToDownload.GetUniqueId()))
        {
            _downloadRequests[promoToDownload.GetUniqueId()] = newRequest;
        }
        else
        {
            _downloadRequests.Add(promoToDownload.GetUniqueId(), newRequest);
        }
    }

    public bool OnPromoDownloaded(DownloadRequest request)
    {
        Debug.Log("Attempted to downloaded promo " + request + " with path " + request._path);
        request.LoadAssetBundle(DownloadRequestSource.Promo);
        //then OnBundleLoaded gets called
        return true;
    }

    /// <summary>
    /// Matches the loaded request to its tracking entry by file name, then finds the PromoInfo in
    /// the display list by that entry's key, where the last match wins. It instantiates the promo
    /// and replaces any earlier promo with the same id. Unload(false) frees the bundle but keeps
    /// the objects created from it. The method returns right after the first match, before the loop
    /// would continue over the changed dictionary.
    /// </summary>
    public void OnBundleLoaded(DownloadRequest request)
    {
        foreach (KeyValuePair<string, DownloadRequest> download in _downloadRequests)
        {
            if (download.Value._filename == request._filename)
            {
                _downloadRequests[download.Key] = request;

                //find info reference for this bundle
                PromoInfo promoInfo = null;
                for (int i = 0; i < _promosToDisplay.Count; i++)
                {
                    if (_promosToDisplay[i].GetUniqueId() == download.Key)
                    {
                        promoInfo = _promosToDisplay[i];
                    }
                }
                if (promoInfo == null)
                {
                    Debug.LogError("Error! Couldn't find promo info for downloaded promo! " + request._filename);
                    return;
                }

                //create the promo and assign info
                Promo con = PromoManager.instance.AddPromo(request._assetBundle, promoInfo._id, promoInfo);

                if (_loadedPromos.ContainsKey(promoInfo._id))
                {
                    _loadedPromos[promoInfo._id].DestroyPromo();
                }

                _loadedPromos.Add(promoInfo._id, con);
                request._assetBundle.Unload(false);

                return;
            }
        }
        Debug.LogError("Could not find download request for downloaded promo! Filename: " + request._filename);
    }

    /// <summary>
    /// Only ThemeUnlock acts: if the save lacks the theme, the promo joins the machine-unlock list
    /// and the lobby refreshes. BonusXp and ChangeSlotTuning only log errors, and other types do
    /// nothing.
    /// </summary>
    public void ProcessNewPromo(Promo promo)
    {
        for (int i = 0; i < promo._promoActions.Length; i++)
        {
            PromoActionType actionType = promo._promoActions[i];
            switch (actionType)
            {
                case PromoActionType.BonusXp:
                    {
                        Debug.LogError("BONUS XP PROMO CURRENTLY NOT SUPPORTED");
                        break;
                    }
                case PromoActionType.ThemeUnlock:
                    {
                        if (!DataPersister.instance._data.unlockedMachines.Contains(promo._validTheme))
                        {
                            AddPromo(_machineUnlockPromos, promo);
                            if (UILobby.instance != null)
                            {
                                UILobby.instance.SetThemeUnlockPromo();
                            }
                        }
                        break;
                    }
                case PromoActionType.ChangeSlotTuning:
                    {
                        Debug.LogError("CHANGE SLOT TUNING PROMOS NOT SUPPORTED");
                        break;
                    }
                case PromoActionType.NewCoinStore:
                    {
                        break;
                    }
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Mirrors ProcessNewPromo for ThemeUnlock, without the unlocked-theme check, then drops the
    /// promo from _loadedPromos by id and from _promos.
    /// </summary>
    public void ProcessDeletedPromo(Promo promo)
    {
        for (int i = 0; i < promo._promoActions.Length; i++)
        {
            PromoActionType actionType = promo._promoActions[i];
            switch (actionType)
            {
                case PromoActionType.BonusXp:
                    {
                        Debug.LogError("BONUS XP PROMO CURRENTLY NOT SUPPORTED");
                        break;
                    }
                case PromoActionType.ThemeUnlock:
                    {
                        RemovePromo(_machineUnlockPromos, promo);
                        if (UILobby.instance != null)
                        {
                            UILobby.instance.SetThemeUnlockPromo();
                        }
                        break;
                    }
                case PromoActionType.ChangeSlotTuning:
                    {
                        Debug.LogError("CHANGE SLOT TUNING PROMOS NOT SUPPORTED");
                        break;
                    }
                case PromoActionType.NewCoinStore:
                    {
                        break;
                    }
                default:
                    break;
            }
        }

        if (_loadedPromos.ContainsKey(promo._id))
        {
            _loadedPromos.Remove(promo._id);
        }

        RemovePromo(_promos, promo);
    }

    public static void ListPromos()
    {
        Debug.Log(JsonWriter.Serialize(DataPersister.instance._data.promo));
    }

    /// <summary>
    /// Clears seen times, the saved promo state, the live and full lists and the downloaded promo
    /// folder.
    /// </summary>
    public static void ResetPromos()
    {
        Debug.Log("Removing all active and inactive promos");
        PersistedDataLog log = PersistedDataLog.GetLog();
        log.seenPromoLog.Clear();
        DataPersister.instance._data.promo = new UserPromo();
        instance._promos.Clear();
        instance._fullPromoList.Clear();
        DownloadManager.instance.DeletePromoFolder();
    }

    public static void RefreshPromos()
    {
        Debug.Log("Grabbing new promos from the server with our current promo save");
        // Passing true bypasses both the interval and PromosOn.
        instance.CheckForPromos(true);
    }

    /// <summary>
    /// Keeps one entry per id and segment pair by replacing a match in place, else appending; both
    /// promos need a non-null _info.
    /// </summary>
    void AddPromo(List<Promo> promoList, Promo promo)
    {
        for (int i = 0; i < promoList.Count; i++)
        {
            if (promoList[i]._info._id == promo._info._id && promoList[i]._info._segmentName == promo._info._segmentName)
            {
                promoList[i] = promo;
                return;
            }
        }
        promoList.Add(promo);
    }

    void RemovePromo(List<Promo> promoList, Promo promo)
    {
        // Removes by reference, so a different Promo object with the same id stays.
        promoList.Remove(promo);
    }

    /// <summary>
    /// Makes the next CheckForPromos run at once; before any PromoManager has woken it does
    /// nothing.
    /// </summary>
    public static void ResetCheckTime()
    {
        if (instance != null)
        {
            instance._nextCheckTime = 0f;
        }
    }

    /// <summary>
    /// Returns the first live sale or coin store promo, in _promos order, whose timing is currently
    /// valid, else null.
    /// </summary>
    public Promo GetSalePromo()
    {
        if (_promos != null && _promos.Count > 0)
        {
            for (int i = 0; i < _promos.Count; i++)
            {
                if (_promos[i]._info.IsSalePromo() || _promos[i]._info.IsCoinStorePromo())
                {
                    if (_promos[i]._info.IsCurrentlyValidPromo()) //time check
                    {
                        return _promos[i];
                    }
                }
            }
        }
        return null;
    }

    public Promo GetCoinStorePromo()
    {
        if (_promos != null && _promos.Count > 0)
        {
            for (int i = 0; i < _promos.Count; i++)
            {
                // Same as GetSalePromo but limited to coin store promos.
                if (_promos[i]._info.IsCoinStorePromo() && _promos[i]._info.IsCurrentlyValidPromo()) //time check
                {
                    return _promos[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Only the first promo with the theme decides the answer. Example: a list holding an expired
    /// then a valid promo for one theme returns false.
    /// </summary>
    public bool ContainsValidPromoWithTheme(List<Promo> list, string themeId)
    {
        if (list == null || list.Count == 0) { return false; }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i]._validTheme == themeId)
            {
                return list[i]._info.IsCurrentlyValidPromo();
            }
        }
        return false;
    }

    public bool IsThemeUnlocked(string themeId)
    {
        return (ContainsValidPromoWithTheme(_machineUnlockPromos, themeId));
    }

    public bool PromoTileClicked()
    {
        for (int i = 0; i < _promos.Count; i++)
        {
            // Opens the first sale or coin store promo, without the validity check that
            // GetSalePromo applies.
            if (_promos[i]._info.IsSalePromo() || _promos[i]._info.IsCoinStorePromo())
            {
                UiManager.instance.ShowPromoPopup(_promos[i], null, "lobby_tile");
                return true;
            }
        }
        return false;
    }

    public bool ShowSalePromo(Action noPurchaseCloseCb = null)
    {
        Promo promo = GetSalePromo();
        if (promo != null)
        {
            // Returns true only when a promo exists and the popup reports it was shown.
            bool show = UiManager.instance.ShowPromoPopup(promo, (promo._info.IsCoinStorePromo() ? null : noPurchaseCloseCb), "auto"); //we don't want the discount window anymore if they view the sale window and dont buy
            if (show)
            {
                return true;
            }
        }

        return false;
    }

    public bool ShowCoinStorePromo()
    {
        Promo promo = GetCoinStorePromo();
        if (promo != null)
        {
            bool show = UiManager.instance.ShowPromoPopup(promo, null, "auto");
            if (show)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows at most one window per call and returns whether it did. After the guards, the order is
    /// incentivized push, tournament results, VIP sync, daily gift, then promos once the daily
    /// bonus has been checked, then the classic-mode gift box.
    /// </summary>
    public bool TryShowingLobbyPopUps(bool fromBackToLobby = false)
    {
        if (!Brain.FullyLoaded) { return false; } //if we are still loading, don't show any windows
        if (UiManager.instance._getNewestSave) { return false; } //if we are going to reload, don't show any windows
        if (!UiManager.IsInLobby()) { return false; } //if we're not in the lobby, don't show anything.
        if (!TuningDataManager.instance._tuningDataDownloaded) { return false; } //if we haven't received tuning data, don't show any windows.

        //incentivized pushes take priority.
        if (IncentivizedPush.TryShow(false, true))
        {
            return true;
        }

        //tournament screen if we placed high enough
        if (TournamentDataManager.instance.TryShowTournamentResults())
        {
            return true;
        }

        //vip sync decision
        var vipManagerModel = Brain.instance._vipManagerModel;
        if (vipManagerModel.ConditionallyShowVipSyncPopUp())
        {
            return true;
        }

        //daily gift, if present
        if (DailyGiftController.instance._IsGiftReady)
        {
            UiManager.instance.ShowDailyBonusWindow();
            return true;
        }

        if (DailyGiftController.instance._checkedDailyBonus)
        {
            //find a promo, if there's one ready
            CheckForActivePromos(); //refresh the promo list to account for swapping assets bundles around.
            // Promos are offered in _promos order; the first whose TryShowFullScreenWindow
            // succeeds wins.
            foreach (var promo in _promos)
            {
                if (promo.TryShowFullScreenWindow())
                {
                    return true;
                }
            }
        }

        if (GameSettings.instance._isClassic)
        {
            //gift box, if ready
            if (FreeGiftManager.instance._freeGifts.Any(gift => gift.Value.claimed == false))
            {
                UiManager.instance.ShowGiftBoxWindow();
                return true;
            }
        }

        return false;
    }
}

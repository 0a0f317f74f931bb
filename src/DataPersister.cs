/*
 * Loads, repairs, saves and replaces the player's save data, and hands the live PersistedData
 * object to Brain and to registered callbacks. Start reads a small log file that points at one of
 * five rotating data files; if that fails it scans all five and keeps the one with the most
 * actions, and otherwise builds new data. WriteData and SaveData serialize the data into _json,
 * write the log and a data file, and upload to RemoteSaves at most once per SAVE_FREQUENCY unless
 * forced. ReplaceDataWithDownloadedSave swaps in cloud json, falling back to the previous _json.
 * Every successful path ends in OnDataLoaded, which normalizes fields and sets the admin flag.
 */
using UnityEngine;
using ZENLANIX;

using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;

using JsonFx.Json;

using Debug = ZENLANIX.Debug;

public class DataPersister
{
    /// <summary>
    /// True only when both the options screen allows admin and _isAdmin is set; the setter writes
    /// _isAdmin alone, and OnDataLoaded overwrites it on every load.
    /// </summary>
    public static bool IsAdmin
    {
        get
        {
            return OptionsScreen._allowAdmin && _isAdmin;
        }
        set { _isAdmin = value; }
    }
    private static bool _isAdmin = false;
    /// <summary>
    /// Reset to 0 at the start of every OnDataLoaded.
    /// </summary>
    public static int _clientGameVersionOverride = 0;
    public static HashSet<string> _adminFbIds;
    public static HashSet<string> _adminDeviceIds;

    /// <summary>
    /// Fills the two id sets that OnDataLoaded checks to decide _isAdmin: the stored social user id
    /// is looked up in the first, the device id in the second.
    /// </summary>
    static DataPersister()
    {
        _adminFbIds = new HashSet<string> 
        {    
            "417482",
            "516624274",
            "100002392871829",
            "100006788891738",
            "100004206045133",
            "11802921",
            "3419679",
            "506421686",
            "100007170546421",
            "721649771",
            "611535450",
            "508867987",
            "661549391",
            "16812917",
            "81503922",
            "100002208251545",
            "100007539228124",
            "100007496208054",
            "3210365",
            "295746943962476",
            "2908405",
            "10100574911798970",
            "1027364783968298"
        };
        _adminDeviceIds = new HashSet<string>
        {
            "a-1382fa5ee4cf303cec88093ae38163ea",
            "i-13575D5C-3F82-49C1-ACB2-AA7D4451EC82",
            "i-86BFE06B-C205-4A16-B6C2-27B4E13654D8",
            "a-6bbb79a7be490e4da83ae637dfac7dc1",
            "i-2BB48EBC-FE8D-403F-80AE-5F7624BAAD40",
            "a-8e8527f090f344fc2eecad7ef220cb64",
            "a-a7e9a202e7282add187c7c4e21be8450",
            "i-FA1563D9-0C6C-4A15-88D7-467CC2EDBBF6",
            "i-13872827-F6CA-444A-8A3C-EC5D401E67EF",
            "a-2480bd1b53e0c3dba56bb033c556a83b",
            "a-614b9131c780960d27fc6e488d6c32b4",
            "i-20CB5750-6269-4B4F-9F27-3955986E01BC",
            "i-D43FA0C8-41DC-471C-9312-F718118324F2",
            "a-5ccefd43400e82fb38913eceb1ca4a0f",
            "i-0039D501-9B04-47C1-8F9D-233CEF37307B",
            "a-41487bc2a38c9c2fcb4f08c1bae133e9",
            "i-4116DA10-BB45-4A33-ABE1-CE4DE1DA08EA",
            "i-67E09F89-04AB-480A-9959-1159D21D9AD4",
            "i-3D368379-63CB-41C1-A9C3-AED49390853F",
            "a-b7d37db319737c3bb03c58673ae2ba8f",
            "i-9E2A8403-A08C-431E-AE1B-11977BBE0326",
            "a-5d63a5c76ee74b97f10917c4a51812bf",
            "i-2DD22A06-B31C-4441-BCF7-9A692D0C6DB3",
            "i-A2E0FF43-A6D8-436F-B43A-C3B94BDE5F9C",
            "a-7254bf90faa1f625f7d62035db51e09a",
        };

    }
    
    #region singleton
    public static DataPersister instance;

    /// <summary>
    /// Each construction replaces the static instance, so the last DataPersister created is the one
    /// the rest of the game reaches.
    /// </summary>
    public DataPersister()
    {
        instance = this;
    }

    /// <summary>
    /// Fired from OnDataLoaded on every load, including each cloud replacement, not just the first.
    /// </summary>
    private event Action<PersistedData> _onDataLoaded;
    #endregion

    #region save file
    /// <summary>
    /// The same object is assigned to Brain.instance._pd in OnDataLoaded, so changes made through
    /// either reference are what WriteData serializes.
    /// </summary>
    public PersistedData _data;
    public PersistedDataLog _log;
    /// <summary>
    /// Holds the last json read by TryLoadingDataFile or produced by CreateJsonData; it is what
    /// WriteToDisk and RemoteSaves.Save receive.
    /// </summary>
    private string _json;
    /// <summary>
    /// Set only at the very end of OnDataLoaded; WriteData does nothing until it is true.
    /// </summary>
    public bool _loadedData;
    /// <summary>
    /// Seconds of real time between automatic uploads in WriteData.
    /// </summary>
    private const float SAVE_FREQUENCY = 60; // Number of seconds before we upload the save 

    /// <summary>
    /// Returns null for both a missing log and an empty name, so callers only need a null check.
    /// </summary>
    public string _FirstName
    {
        get
        {
            if (_log != null && !string.IsNullOrEmpty(_log.firstName))
            {
                return _log.firstName;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A non-empty id also clears the next-connection time, sends a tracking event and registers
    /// the id with RemoteSaves; null or empty only stores the value. _log and _data must already
    /// exist.
    /// </summary>
    public string _FacebookUserId
    {
        get { return _data.fbUserId; }
        set
        {
            Debug.Log("Facebook: setting fb user id to " + (value ?? "null"));
            if (!string.IsNullOrEmpty(value))
            {
                // DateTime.MinValue is the earliest representable time, so any later comparison
                // treats the connection time as already reached.
                _log.fbConxNextTime = DateTime.MinValue;
            }
            _data.fbUserId = value;
            
            if (!string.IsNullOrEmpty(value))
            {
                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
                {
                    sub1 = TrackingEventSub1.fb_connect,
                    cnt = 1,
                }, true);

                RemoteSaves.instance.RegisterSocialNetworkId(_data.fbUserId, SocialNetworkType.Facebook, RegisterSocialNetworkIdCallback);
            }
        }
    }

    /// <summary>
    /// Only logs the three outcomes; it changes no state.
    /// </summary>
    private void RegisterSocialNetworkIdCallback(RemoteSaves.RegisterSocialNetworkResponse response)
    {
        switch (response)
        {
            case RemoteSaves.RegisterSocialNetworkResponse.Error:
                {
                    Debug.LogError("OnFbConnected: error");
                }
                break;

            case RemoteSaves.RegisterSocialNetworkResponse.FoundExistingGuid:
                {
                    Debug.Log("OnFbConnected: found existing guid");
                }
                break;

            case RemoteSaves.RegisterSocialNetworkResponse.RegisteredGuid:
                {
                    Debug.Log("OnFbConnected: registered our current guid");
                }
                break;
        }
    }
    #endregion

    #region public methods

    /// <summary>
    /// A callback added after the data is loaded runs at once with the current data and again on
    /// every later load.
    /// </summary>
    public void AddOnDataLoadedCallback(Action<PersistedData> cb)
    {
        _onDataLoaded += cb;

        if (_loadedData)
        {
            cb(_data);
        }
    }

    public void RemoveOnDataLoadedCallback(Action<PersistedData> cb)
    {
        _onDataLoaded -= cb;
    }

    /// <summary>
    /// Must run before anything reads _data. A missing or bad log, or a bad data file, is reported
    /// to RemoteSaves only when an error message was produced.
    /// </summary>
    public void Start()
    {
        bool success = false;
        string errMsg;

        success = TryLoadingLogFile(out errMsg);
        if (!success && errMsg != null)
        {
            RemoteSaves.instance.UploadUserError("LoadSave", errMsg);
        }

        // Passed to every TryLoadingDataFile call below so the hash check runs on each candidate
        // file.
        bool doChecksum = true;

        if (success)
        {
            // load the last save file
            if (_log.memoryWarnings > 0)
            {
                Debug.Log("Startup: detected memory warnings in last run: " + _log.memoryWarnings);
                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
                {
                    sub1 = TrackingEventSub1.memory_warning_startup,
                    cnt = _log.memoryWarnings,
                    txt_val = Brain.instance.GetMemoryDebugMessage(),
                });
                // Cleared after reporting so the same warnings are not sent again on the next
                // start.
                _log.memoryWarnings = 0;
            }

            if (!doChecksum)
            {
                RemoteSaves.instance.UploadUserError("LoadChecksum", "Load checksum was disabled. oldVersion(" + _log.version + ") newVersion(" + 59 + ")");
            }

            // _log.fileId names the slot WriteData wrote last, for example 2 loads Save_2.exe.
            success = TryLoadingDataFile<PersistedData>(_log.fileId, out _data, out errMsg, null, doChecksum);
            if (!success && errMsg != null)
            {
                RemoteSaves.instance.UploadUserError("LoadSave", errMsg);
            }
        }

        // Recovery path: _log is rebuilt, and _log.numActions is reused as the slot counter 0 to 4
        // for the scan below.
        if (!success)
        {
            // no luck loading the log file or data file referenced from the log file :(
            // we'll loop through all possible data save files to see if one of these
            // are valid and get it's timestamp and use that save file
            _log = new PersistedDataLog();
            _log.numActions = 0;
            _log.fileId = 0;

            Debug.Log("loading all possible data files to check for best one.");
            int maxNumActions = 0;
            PersistedData maxNumActionsData = null;
            // Each slot is tried in turn; a file that fails parsing, hashing or the guid check is
            // skipped.
            while (_log.numActions < 5)
            {
                success = TryLoadingDataFile<PersistedData>(_log.numActions, out _data, out errMsg, null, doChecksum);
                // Strictly greater than the best so far, starting at 0, so a file whose numActions
                // is 0 never wins; with slots holding 10, 14 and 12, the file with 14 is kept.
                if (success && _data.numActions > maxNumActions)
                {
                    maxNumActionsData = _data;
                    maxNumActions = _data.numActions;
                }
                _log.numActions++;
            }

            // _data may still hold the last slot tried, so it is replaced by the best candidate
            // here.
            if (maxNumActionsData != null)
            {
                _data = maxNumActionsData;
                Debug.Log(string.Format("found a working data file: level({0}) xp({1}) numActions({2})", _data.xpLevel, _data.xpAmount, _data.numActions));
                success = true;
            }
        }

        if (success)
        {
            Debug.Log("complete success. loaded: " + GetFilename(_log.fileId));
            Debug.Log("checking version required: " + _log.version + " vs " + 59);
            // Logs older than 41 get the migration steps and a tracking event; after this block
            // the version is stamped as 59, so migrations run once per upgrade.
            if (_log.version < 41)
            {
                Migrations.UpdateLastPlayedAndUnlockedThemes(_data);
                Migrations.UpdateLastDayPlayed(_data);

                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
                {
                    sub1 = TrackingEventSub1.migration,
                    val = _log.version,
                    txt_val = string.Format("{0} < {1}", _log.version, 41),
                });
            }

            _log.version = 59;
        }
        else
        {
            // Nothing usable was found, so a fresh PersistedData and PersistedDataLog replace both
            // objects.
            SetupNewData();
        }

        // Runs on every path, success or new data.
        OnDataLoaded();
    }

    /// <summary>
    /// Tries the downloaded json first, checked against expectedRandomId; on failure reparses the
    /// previous working json with no random id; if that fails too, starts new data. It always
    /// returns true, calls OnDataLoaded, sends a tracking event and then runs cb.
    /// </summary>
    public bool ReplaceDataWithDownloadedSave(string json, string newGuid, int expectedRandomId, Action cb = null)
    {
        _cloudSyncCount++;
        _cloudSyncLastTime = Time.time;

        // get a copy of what the working json is
        // we should always have this.                
        string workingJson = null;
        // WriteData returns early when data is not loaded, has no guid or the UI is absent, so
        // _json can still be empty after this call; that case is handled below.
        if (string.IsNullOrEmpty(_json))
        {
            WriteData(false, true); // writes data to _json always
        }

        if (string.IsNullOrEmpty(_json))
        {
            // I don't think this is possible
            Debug.LogError("ReplaceDataWithDownloadedSave _json IS STILL NULL!");
        }
        else
        {
            // don't use a direct pointer to _json because we're going to 
            // overwrite it with the json that will be parsed below.
            // the parsing will modify the data in a few places
            workingJson = string.Copy(_json);
        }

        bool success = false;
        string errMsg = null;

        // The literal text "null" is treated like an empty download, so no parse is tried and the
        // working-json fallback runs.
        if (json != null && json != "null" && json != string.Empty)
        {
            success = TryLoadingDataFile<PersistedData>(-1, out _data, out errMsg, json, true, expectedRandomId);
        }
        
        if (!success)
        {
            if (errMsg != null)
            {
                UnityEngine.Debug.LogError(errMsg);
                RemoteSaves.instance.UploadUserError("LoadSave", errMsg);
            }

            Debug.Log("error loading downloaded save:");
            Debug.Log(errMsg);

            // An expectedRandomId of 0 is passed for the local copy, so it is validated without
            // the cloud's random id.
            if (string.IsNullOrEmpty(workingJson) || !TryLoadingDataFile<PersistedData>(-1, out _data, out errMsg, workingJson, true, 0))
            {
                if (errMsg != null)
                {
                    RemoteSaves.instance.UploadUserError("LoadSave", errMsg);
                }
                Debug.Log("error loading 'working' json too. creating new data. error: " + errMsg);
                SetupNewData();
                // SetupNewData counts a session, and this recovery load should not add one.
                _data.numSessions--; // lower because this is a recovery session not an original session
                success = true; // we're using a new save out of neccessity, but it's still a success
            }
            else
            {
                Debug.Log("################ reverted to 'working' json #####################");

                // we have replaced the main 'working' json with the one currently in the cloud.                
                _data.guid = newGuid;
                // The reverted data takes the new cloud guid, and null is normalized to empty as
                // OnDataLoaded also does.
                if (_data.guid == null) { _data.guid = string.Empty; }
                success = true;
            }
        }
        else
        {
            Debug.Log("loaded ##remote## save successfully");
        }

        // Runs for every outcome, so callbacks and Brain always see the resulting _data.
        OnDataLoaded();

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
        {
            sub1 = TrackingEventSub1.cloud_sync,
            sub6 = success ? TrackingEventSub6.success.ToString() : TrackingEventSub6.fail.ToString(),
            val = 1,
            cnt = 1,
            txt_val = UiManager.instance.GetCloudSyncSaveInfoString("loaded save"),
        });

        if (cb != null)
        {
            cb();
        }

        return success;
    }

    #endregion
    #region log load & save
    private bool TryLoadingLogFile(out string errMsg)
    {
        // A missing, empty or unparsable log all leave _log null and return false.
        _log = LoadFromFile<PersistedDataLog>(GetLogFilename(), out errMsg);

        return _log != null;
    }

    /// <summary>
    /// Returns null on any failure. errMsg stays null for a missing file, and for an empty file
    /// when logError is false; otherwise it carries the reason and is also logged as an error.
    /// </summary>
    public T LoadFromFile<T>(string path, out string errMsg, bool logError = true) where T : class
    {
        bool success = false;
        errMsg = null;
        T data = null;

        if (File.Exists(path))
        {
            StreamReader reader = new StreamReader(path);
            string json = reader.ReadToEnd();
            reader.Close();

            if (json.Length > 0)
            {
                try
                {
                    data = JsonReader.Deserialize<T>(json);
                }
                catch (Exception e)
                {
                    success = false;
                    Debug.Log(e.ToString());
                    Debug.Log(json);
                    errMsg = "failed parsing input file json: JsonFx exception: " + e.Message + ", " + path + " => " + json;
                }

                // After a parse exception data stays null, so this branch runs as well and its
                // message replaces the exception text in errMsg.
                if (data == null)
                {
                    success = false;
                    Debug.Log(json);
                    errMsg = "failed parsing input file json: input is null: " + path + " => " + json;
                }
                else
                {
                    success = true;
                    Debug.Log("loaded input file successfully");
                }
            }
            else
            {
                success = false;
                if (logError)
                {
                    errMsg = "read data from input file but it was empty: " + path;
                }
            }
        }
        else
        {
            success = false;
            Debug.Log("no saved input file data: " + path);
        }

        if (!success && errMsg != null)
        {
            Debug.LogError(errMsg);
        }

        return data;
    }

    #endregion

    #region data save and load
    /// <summary>
    /// Parses either the given json or the slot file into data and sets _json as a side effect.
    /// data can be non-null even when false is returned (hash or guid failure), so callers must go
    /// by the return value.
    /// </summary>
    private bool TryLoadingDataFile<T>(int fileId, out T data, out string errMsg, string json = null, bool runChecksum = true, int expectedRandomId = 0) where T : PersistedDataSaveFile
    {
        bool success = true;
        errMsg = null;
        data = null;

        // Supplied json wins over the file; fileId is only used when json is null, empty or the
        // text "null".
        if (json != null && json != "null" && json != string.Empty)
        {
            _json = json;
        }
        else
        {
            string filename = GetFilename(fileId);
            if (File.Exists(filename))
            {
                StreamReader reader = new StreamReader(filename);
                _json = reader.ReadToEnd();
                reader.Close();
            }
            else
            {
                success = false;
                Debug.Log("no saved data.");
            }
        }

        // A missing file also reaches the else branch, so it is reported with the empty-file
        // message.
        if (success && _json.Length > 0)
        {
            try
            {
                data = JsonReader.Deserialize<T>(_json);
            }
            catch (Exception e)
            {
                success = false;
                Debug.Log(e.ToString());
                errMsg = "failed parsing json: JsonFx exception: " + e.Message + ", " + _json;
            }

            if (data == null)
            {
                success = false;
                errMsg = "failed parsing json: data is null: " + _json;
            }
            else if (string.IsNullOrEmpty(data.hash))
            {
                success = false;
                errMsg = "failed parsing json: data.hash is null or empty: " + _json;
            }
            else
            {
                success = true;
                Debug.Log(string.Format("loaded data successfully: ({0})", data.GetSaveInfo()));
            }
        }
        else
        {
            success = false;
            errMsg = "read data from data file but it was empty";
        }

        if (success)
        {
            // check the hash value of the loaded data to see if it was edited offline.
			if (runChecksum && !data .ValidateMessage (expectedRandomId))
            {
				errMsg = "failed validation: json(" + _json + ") ### hash(" + data.GetHashMessage () + ") ### rid("+expectedRandomId+")";
                success = false;
            }
                        
            // Even a file that passes the hash check is rejected without a guid, since WriteData
            // and SaveData refuse to save when the guid is empty.
            if (data.GetGuid() == null || data.GetGuid() == string.Empty)
            {
                errMsg = "loaded save succesfully but the guid was null so not going to use it.";
                success = false;
            }
        }

        return success;
    }

    /// <summary>
    /// Runs after every load. It resets per-session values, sets the admin flag, hands _data to
    /// Brain, fills null collections, normalizes sku names, notifies listeners and starts the
    /// social SDK, and only then marks the data as loaded.
    /// </summary>
    public void OnDataLoaded()
    {
        _clientGameVersionOverride = 0;
        _data.timedActivityCounts = null;

        // Check if player is eligible for developer access
        string fbUserId = instance._data.fbUserId;
        // The social user id is checked first; the device id is checked only when the user id is
        // empty or not in the set.
        if (!String.IsNullOrEmpty(fbUserId) && _adminFbIds.Contains(fbUserId))
        {
            _isAdmin = true;
        }
        else if(_adminDeviceIds.Contains(HelperMethods.DeviceId))
        {
            _isAdmin = true;
        }
        else
        {
            _isAdmin = false;
        }

        // assign pointer to the persisted data object to the brain
        // major data stuff will be stored in here
        Brain.instance._pd = _data;

        // Later code compares guid to string.Empty and calls string methods on it, so null is
        // turned into empty here.
        if (_data.guid == null)
        {
            _data.guid = string.Empty;
        }

        if (_data.unlockedMachines == null)
        {
            _data.unlockedMachines = new HashSet<string>();
        }

        FixUser.RemovePurchasedSkuPrefixes(_data);
        FixUser.ResetFreeSpins(_data);

        if (_data.iapReceipts == null)
        {
            _data.iapReceipts = new List<string>(100);
        }

        #region remove the old ddc. prefix from owedSkus

        // Strips every "ddc." occurrence; because the result is a HashSet, "ddc.x" and "x"
        // collapse into one entry.
        if (_data.owedSkus != null && _data.owedSkus.Count > 0)
        {
            // remove ddc prefixes
            HashSet<string> updatedSkus = new HashSet<string>();
            foreach (var oldSku in _data.owedSkus)
            {
                updatedSkus.Add(oldSku.Replace("ddc.", String.Empty));
            }
            _data.owedSkus = updatedSkus;
        }
        #endregion

        PersistedDataChangeInfoSetAppVersion.Commit(_data);

        // Listeners run before _loadedData is set, so WriteData called from a listener returns
        // without saving.
        if (_onDataLoaded != null)
        {
            _onDataLoaded(_data);
        }
        Debug.Log("_onDataLoaded done");

        SocialNetworkFacebook.FacebookInit();

        _loadedData = true;
    }

    public static int GetPlatform()
    {
        return (int)Platform.MOBILE;
    }

    /// <summary>
    /// Builds fresh data and a fresh log at the current version with empty promo lists; it does not
    /// save or call OnDataLoaded.
    /// </summary>
    public void SetupNewData()
    {
        Debug.Log("SetupNewData");
        _data = PersistedData.SetupNewData();

        _log = new PersistedDataLog();
        _log.version = 59;
        _log.fbConxNextTime = DateTime.UtcNow;
        _log.purchasedPromos = new HashSet<string>();
        _log.lastPromoIdL = new List<string>();
        _log.lastPromoSeenTimeL = new List<DateTime>();
        _log.lastPromoSeenTimesL = new List<int>();
        _log.firstPromoSeenTimeL = new List<DateTime>();
        _log.seenAgeGateScreen = false;
    }

    /// <summary>
    /// Time.time of the last cloud replacement.
    /// </summary>
    public float _cloudSyncLastTime;
    public int _cloudSyncCount; // increases everytime we load a cloud save. never resets.

    #region helper methods
    /// <summary>
    /// For example id 3 gives persistentDataPath + "/Save_3.exe".
    /// </summary>
    private string GetFilename(int id)
    {
        string saveFileName = "Save_" + id  + ".exe";
        return Application.persistentDataPath + "/" + saveFileName;
    }

    private string GetLogFilename()
    {
        string saveFileName = "Save_Log.exe";
        return Application.persistentDataPath + "/" + saveFileName;
    }

    private string GetChangeLogFilename()
    {
        string saveFileName = "CL.exe";
        return Application.persistentDataPath + "/" + saveFileName;
    }

    #endregion

    private float _nextServerSaveTime;

    /// <summary>
    /// Writes the log and, when writeData is true, the current data slot, then maybe uploads. It
    /// returns without writing if the UI is missing, data is not loaded, the guid is empty, or the
    /// UI is fetching the newest save.
    /// </summary>
    public void WriteData(bool forceUploadSave = false, bool writeData = true)
    {
        if (UiManager.instance == null)
        {
            // no sense in writing to disk or cloud storage if we're not even using it yet
            return;
        }

        if (!_loadedData)
        {
            // we haven't even loaded the save file so no point in writing.
            return;
        }

        if (_data == null || _data.guid == null || _data.guid == string.Empty)
        {
            // we haven't established the guid's row yet so we cannot save to the database since
            // it will need that guid and uniqueId to save.
            return;
        }

        if(UiManager.instance._getNewestSave)
        {
            return;
        }

        // which file are we saving
        int fileId = _data.numActions % 5;
        // The slot is numActions mod 5, so saves rotate over five files: with numActions 12 the
        // data goes to Save_2.exe and the log records 12 and slot 2.
        _log.fileId = fileId;
        _log.numActions = _data.numActions;

        // The log is written before the data file and before numActions is incremented, so it
        // points at the slot about to be written.
        WriteToDisk(GetLogFilename(), JsonWriter.Serialize(_log));

        if (writeData)
        {
            // Incremented before hashing, so the stored file carries the new count, for example
            // 13, and the next save goes to slot 3.
            _data.numActions++;

            // Every fifth write, unused assets are unloaded and a garbage collection is forced.
            if (_data.numActions % 5 == 0)
            {
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }

            // Every 33rd write, the RemoteSaves connection is checked.
            if (_data.numActions % 33 == 0)
            {
                RemoteSaves.instance.CheckConnection();
            }

            // The hash is set before serializing so the json includes it; TryLoadingDataFile later
            // rejects data without a hash.
            _data.SetHash();
            CreateJsonData();
            WriteToDisk(GetFilename(fileId), _json);

            // _nextServerSaveTime starts at 0, so the first write after launch uploads, and later
            // ones wait 60 seconds of real time unless forced.
            if (forceUploadSave || Time.realtimeSinceStartup >= _nextServerSaveTime) // Check if we want to upload save
            {
                _nextServerSaveTime = Time.realtimeSinceStartup + SAVE_FREQUENCY;

                RemoteSaves.instance.Save(_json);
            }
        }
    }

    /// <summary>
    /// Deletes any existing file, then creates it again with the contents. A delete failure is
    /// reported but writing is still attempted. A write failure shows a dialog whose Retry button
    /// calls SaveData.
    /// </summary>
    public void WriteToDisk(string path, string contents)
    {
        FileInfo fileInfo = new FileInfo(path);
        if (fileInfo == null)
        {
            Debug.LogError("WriteData() get file info for writing failed: " + path);
            return;
        }
        else
        {
            try
            {
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
            }
            catch (System.Exception e)
            {
                string msg = e.ToString();
                Debug.Log("Delete dir problems in save data " + msg);
                RemoteSaves.instance.UploadUserError("deleting_data", msg.Substring(0, Mathf.Min(msg.Length, 200)));
            }
        }

        try
        {
            StreamWriter writer = File.CreateText(path);
            if (writer == null)
            {
                Debug.LogError("WriteData() opening file for writing failed: " + path);
                return;
            }

            writer.Write(contents);
            writer.Close();
        }
        catch (Exception e)
        {
            // Reported messages are cut to 200 characters and the on-screen text to 150.
            if (e.Message.Contains("Disk full"))
            {
                Brain.instance.ShowGenericErrorMessage("Error: Your device is out of storage space. Free up some space to save your progress.", SaveData, "Retry");
                RemoteSaves.instance.UploadUserError("saving_data", "device out of storage space");
            }
            else if (e is UnauthorizedAccessException)
            {
                Brain.instance.ShowGenericErrorMessage("Error: Double Diamond Casino couldn't save your progress to " + Application.persistentDataPath + ".  Your progress will not be saved.", SaveData, "Retry");
                RemoteSaves.instance.UploadUserError("saving_data", "write permission denied");
                Debug.Log(e.ToString());
            }
            else
            {
                Brain.instance.ShowGenericErrorMessage("Error: " + e.Message.Substring(0, Mathf.Min(e.Message.Length, 150)), SaveData, "Retry");
                Debug.Log(e.ToString());

                RemoteSaves.instance.UploadUserError("saving_data", e.Message.Substring(0, Mathf.Min(e.Message.Length, 200)));
            }
        }
    }
    #endregion

    #region utility

    public void SaveData()
    {
        SaveData(false);
    }

    /// <summary>
    /// Skips saving before Brain is fully loaded, without a guid, or while tournament results are
    /// animating xp or coins; otherwise it reports a daily active user, tidies coin totals and
    /// calls WriteData.
    /// </summary>
    public void SaveData(bool forceUploadSave)
    {
        if(!Brain._fullyLoaded)
        {
            Debug.Log("DataPersister.SaveData: not saving, because Brain._fullyLoaded == false");
            return;
        }

        if (String.IsNullOrEmpty(_data.guid))
        {
            Debug.Log("DataPersister.SaveData: not saving, because _data.guid is null or empty");
            return;
        }

        if (TournamentResultsScreenFCE.instance != null)
        {
            if (TournamentResultsScreenFCE.instance._xpSpewing || TournamentResultsScreenFCE.instance._coinsSpewing)
            {
                return;
            }
        }

        RemoteSaves.instance.ReportDau();

         // first attempt at solving data corruption issues
         _data.maxCoinsToday = Math.Round(_data.maxCoinsToday);
         // Math.Round uses banker's rounding, so 1234.6 becomes 1235 and 2.5 becomes 2.
         _data.maxCoinsYesterday = Math.Round(_data.maxCoinsYesterday);
         // Keeps the all-time maximum at least today's maximum, for example 900 and 1200 give
         // 1200.
         _data.maxCoinsEver = Math.Max(_data.maxCoinsEver, _data.maxCoinsToday);
         _data.totalCoinsBet = Math.Round(_data.totalCoinsBet);
         WriteData(forceUploadSave);
    }

    public void CreateJsonData()
    {
        _json = JsonWriter.Serialize(_data);
    }

    /// <summary>
    /// Server time now minus the UTC creation date; DaysSinceStartedPlaying gives the same span as
    /// fractional days.
    /// </summary>
    public TimeSpan TimeSinceStartedPlaying
    {
        get
        {
            DateTime now = ServerTimeManager.instance.GetServerTimeUtcNow();
            return now.Subtract(_data.createdDate.ToUniversalTime());
        }
    }

    public double DaysSinceStartedPlaying
    {
        get
        {
            return TimeSinceStartedPlaying.TotalDays;
        }
    }
#endregion
}

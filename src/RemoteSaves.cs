/*
 * Client for all of the game's server traffic: cloud saves, guid and social-network registration,
 * tuning data, free gifts, friend invites, receipt checks, tournaments, win notifications,
 * tracking events and log dumps. Awake stores the single MonoBehaviour in the static instance
 * field. It runs each request as a coroutine that polls until DataPersister, Brain and a guid are
 * ready. The coroutine then posts the form from PostData.HashMessageAndGetForm and checks the
 * reply with its ValidateMessage method and the device id before invoking a callback. Most request
 * coroutines restart themselves after a randomized delay on failure, and many also call
 * CheckConnection, which polls the version file, rotates the asset host and drives the no-internet
 * and update dialogs. Shared state includes the static server choice read by SAVE_HOST and
 * VERSION_HOST, the _apiLocked flag set on a device/guid conflict and cleared by RegisterGuidCor,
 * and per-feature in-flight flags that stop duplicate requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RemoteSaves : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Result handed to the RegisterSocialNetworkId callback: Error for any transport, parse or
	/// validation failure; RegisteredGuid when the id is newly tied to, or already tied to, the
	/// current guid; FoundExistingGuid when the server maps it to another guid and the local guid
	/// was switched.
	/// </summary>
	public enum RegisterSocialNetworkResponse
	{
		Error,
		RegisteredGuid,
		FoundExistingGuid
	}

	/// <summary>
	/// Asset host choices read by VERSION_HOST. END is not a host: CheckConnection uses its integer
	/// value, 3, as the modulus when rotating, so any new host must be declared before END.
	/// </summary>
	public enum S3ServerType
	{
		S3, 
		S3web, 
		Cloudfront, 
		END
	}

	/// <summary>
	/// Server environment read by SAVE_HOST. Values are stored as ints in the persisted log's
	/// serverTypeOverride and cast back in OnDataLoaded, so reordering members changes what saved
	/// overrides mean. Unset is the "no override" value.
	/// </summary>
	public enum ServerType
	{
		Prod, 
		Dev, 
		Local, 
		Unset, 
		Stage
	}

	/// <summary>
	/// Kind of dump passed to UploadLogDump. None makes it return without uploading, and the member
	/// name is sent in the isError field.
	/// </summary>
	public enum LogDumpType
	{
		None, 
		GenericError, 
		OOS
	}

	// ##################################
	// #####        CONSTANTS       #####
	// ##################################

	#region Constants

	// Versioned paths
	public const string SERVER_DEV = "http://saves-dev.example";
	/// <summary>
	/// SAVE_HOST returns this for ServerType.Dev.
	/// </summary>
	public const string SERVER_CLOUDFRONT_DEV = "http://saves-dev.example";
	/// <summary>
	/// SAVE_HOST returns this for ServerType.Prod, the default _server value.
	/// </summary>
	public const string SERVER_CLOUDFRONT_PROD = "https://saves-cdn.example";
	public const string SERVER_PROD = "http://saves-prod.example";
	/// <summary>
	/// SAVE_HOST returns this for ServerType.Stage.
	/// </summary>
	public const string SERVER_PROD_STAGE = "http://saves-stage.example/";
	public const string SERVER_DEV_PDCV = "http://engine-pdcv.example";

	/// <summary>
	/// VERSION_HOST picks one of the three asset hosts according to _s3Server: this one for
	/// Cloudfront, S3_NORMAL for S3, and S3_WEBSITE for every other value.
	/// </summary>
	public const string S3_CLOUDFRONT = "https://assets-cdn.example";
	public const string S3_NORMAL = "http://assets.example";
	public const string S3_WEBSITE = "http://assets-website.example";

	public const string S3_S3 = "fairy-tales";

	public const string VERIFIED_PD_SUFFIX = "-V";

	/// <summary>
	/// Chooses among the local development hosts in SAVE_HOST when _server is Local or Unset. Even
	/// values pick the first host and odd positive values pick the second.
	/// </summary>
	public static int _localServerCounter = 0;
	/// <summary>
	/// Number of OOS dumps that UploadLogDump sends back to back before it starts the cooldown.
	/// </summary>
	private const int OOS_LOGS_LIMIT = 8;
	/// <summary>
	/// Seconds, five minutes, used both as the log-upload cooldown and as the delay
	/// ClaimFreeGiftCor waits before clearing a claimed gift from the local lists.
	/// </summary>
	private const float UPLOAD_TIME_LIMIT = 300f;

	/// <summary>
	/// Suffix of the version file name in VERSION_URL.
	/// </summary>
	public static string _versionVersion = "prod";
	// occasionally force people to update
	public static bool _forceUpdate = false;

	// cloudfront!!!
	public static S3ServerType _s3Server = S3ServerType.Cloudfront;

	/// <summary>
	/// Environment used by SAVE_HOST. OnDataLoaded may replace it with an admin's saved override.
	/// </summary>
	public static ServerType _server = ServerType.Prod;

	#endregion

	// ##################################
	// #####      STATIC VARS       #####
	// ##################################

	#region Static Variables

	public static string VERSION_HOST {
		// The getter runs on every access, so a rotation of _s3Server in CheckConnection changes
		// VERSION_URL and DYNAMIC_TUNING_DATA_URL at once. S3web and END both fall through to the
		// website host.
		get
		{
            if (_s3Server == RemoteSaves.S3ServerType.Cloudfront)
			{
				return S3_CLOUDFRONT;
			}
            if (_s3Server == RemoteSaves.S3ServerType.S3)
			{
				return S3_NORMAL;
			}
			// else
            return S3_WEBSITE;
		}
	}

	public static string SAVE_HOST
	{
		// The getter runs on every access, so every URL property built on it follows later changes
		// to _server, including the override applied in OnDataLoaded. Local and Unset both reach
		// the local-host branch.
		get
		{
			if (_server == ServerType.Prod)
			{
				return SERVER_CLOUDFRONT_PROD;
			}
			else if (_server == ServerType.Dev)
			{
				return SERVER_CLOUDFRONT_DEV;
			}
			else if (_server == ServerType.Stage)
			{
				return SERVER_PROD_STAGE;
			}

			// local cases
			if (_localServerCounter % 2 == 0)
			{
				// An even counter (0, 2, ...) picks this host and an odd positive counter picks
				// the next one. A negative odd counter falls through to the last host, because C#
				// remainder keeps the dividend's sign (-1 % 2 == -1).
				return "http://localhost:8080/";
			}
			else if (_localServerCounter % 2 == 1)
			{
				return "http://10.0.0.5:8080";
			}
			// else
			return "http://192.168.1.6:8080";
		}
	}


	/// <summary>
	/// Version file polled by CheckConnectionCor. Its host follows the asset-host rotation, and its
	/// name follows _versionVersion.
	/// </summary>
	public static string VERSION_URL { get { return VERSION_HOST + "/version-android2-" + _versionVersion + ".txt"; } }

	/// <summary>
	/// Every URL property below except ANDROID_STORE_URL and DYNAMIC_TUNING_DATA_URL is appended to
	/// SAVE_HOST, so they all follow the selected server environment.
	/// </summary>
	public static string IAP_VERIFICATION_URL { get { return SAVE_HOST + "/rv/a"; } }

	public static string SAVE_BASE_URL { get { return SAVE_HOST + "/saves"; } }
	public static string SAVE_GET_URL { get { return SAVE_HOST + "/saves/get"; } }
	public static string SAVE_PUT_URL { get { return SAVE_HOST + "/saves/put"; } }
	public static string REGISTER_SN_URL { get { return SAVE_HOST + "/saves/addSnId"; } }
	public static string NEW_GUID_URL { get { return SAVE_HOST + "/saves/new"; } }

	public static string IOS_STORE_URL { get { return SAVE_HOST + "/store-link/?platform=ios"; } }
	public static string ANDROID_STORE_URL_ALTERNATE { get { return SAVE_HOST + "/store-link/?platform=android"; } }

	public static string ANDROID_STORE_URL { get { return "market://details?id=com.example.slotsvacation"; } }
	public static string USER_TRACKING_DATA_URL { get { return SAVE_HOST + "/utd"; } }

	public static string FRIEND_INVITE_SAVE_URL { get { return SAVE_HOST + "/friend/saveFriendInvites"; } }
	public static string FRIEND_COUNT_URL { get { return SAVE_HOST + "/friend/inviteCount"; } }

	public static string FRIEND_INVITE_URL { get { return SAVE_HOST + "/friendInvite/invite"; } }

	public static string TUNING_DATA_URL { get { return SAVE_HOST + "/tuning/data"; } }
	public static string TUNING_TIME_URL { get { return SAVE_HOST + "/tuning/time"; } }
	/// <summary>
	/// Built on VERSION_HOST rather than SAVE_HOST, so GetDynamicTuningCor downloads from whichever
	/// asset host CheckConnection currently selects. It appends the tuning name plus a .txt
	/// extension.
	/// </summary>
	public static string DYNAMIC_TUNING_DATA_URL { get { return VERSION_HOST + "/tuning/"; } }

	public static string LOG_DUMP_URL { get { return SAVE_HOST + "/logs/postLog"; } }

	public static string FREE_GIFT_URL { get { return SAVE_HOST + "/gifts"; } }

	public static string PROMO_URL { get { return SAVE_HOST + "/PersonalPromo"; } }

	public static string TIMED_ACTIVITY_URL { get { return SAVE_HOST + "/timer/incrementTimer"; } }

	public static string FACEBOOK_URL { get { return SAVE_HOST + "/fb"; } }

	public static string TOURNAMENTS_URL { get { return SAVE_HOST + "/leaderboard"; } }

	public static string WIN_NOTIF_URL { get { return SAVE_HOST + "/winNotification/WinNotifs"; } }

	public static string REGISTER_GUID_URL { get { return SAVE_HOST + "/tuning/registerGuid"; } }
	

	/// <summary>
	/// Sentinel the server returns when the guid is bound to another device. It is matched as a
	/// string against GuidResponse.guid, FreeGiftResponse.json, the raw tuning body and
	/// ProgressiveTournamentResponse.n, and as a number against the save version and leaderboard
	/// score fields. Each match calls ShowDeviceGuidConflictScreen.
	/// </summary>
	public static int DEVICEID_GUID_MISMATCH_ERROR_INT = -101;

	public static string DEVICEID_GUID_MISMATCH_ERROR = DEVICEID_GUID_MISMATCH_ERROR_INT.ToString();

	public static float DEVICEID_GUID_REGISTER_GAME_START_TIME = 30;

	#region Verification Path

	// All verification should go through this path from now on, until we have moved over to using promotion metadata to drive the changes
	public static string PD_VERIFY_URL { get { return SAVE_HOST + "/verify"; } }

	#endregion
	#endregion

	// ##################################
	// #####       INSTANCE VARS    #####
	// ##################################

	#region Instance Variables

	public bool _ApiLocked { get { return _apiLocked; } }
	#endregion

	// ##################################
	// #####      READONLY VARS     #####
	// ##################################
	#region Readonly Variables

	// because we are downloading the version.txt file constantly
	// we don't want every instance to retry at the same time to reset this counter when
	// one finally finds internet. so we need to set this time globally, every second or so
	// each instance can decide if it should act towards reconnecting or not
	private System.DateTime _lastSuccessTime = System.DateTime.MinValue;
	#endregion

	// ##################################
	// #####       INSTANCE VARS    #####
	// ##################################

	#region Instance Variables
	
	private bool _apiLocked;

	/// <summary>
	/// Running counter behind _s3Server. CheckConnection increments it and takes it modulo END, so
	/// the asset hosts cycle.
	/// </summary>
	private int _currentS3Server;
	/// <summary>
	/// Earliest UTC time at which CheckConnection may start another check. MinValue means no check
	/// has run yet, which also suppresses host rotation on the first call.
	/// </summary>
	private System.DateTime _nextRetry = System.DateTime.MinValue;

	// used elsewhere to determine whether to show no
	// internet connection screen
	public bool _connected = false;

	// since we are automatically starting new guids. used for 
	// reporting purposes on how many guids are created
	public bool _firstEverSave;
	/// <summary>
	/// Handle of the pending tracking-data upload, so that UploadUserTrackingData can stop it
	/// before starting a new one.
	/// </summary>
	private UnityEngine.Coroutine _uploadUserTrackingData;

	// whenever theres an error on version.txt, the error text is put here
	public string _newVersionText;

	// the server we are connecting to has the current client version.
	// we could also parse the txt file if there is an error
	public int _versionRequired = 0;
	/// <summary>
	/// _versionRequired and _versionOptional hold the two numbers parsed from the version file.
	/// IsUpdateRequired, IsOptionalUpdateAvailable and CheckVersion compare them with
	/// AppVersion._VersionNumber.
	/// </summary>
	public int _versionOptional = 0;
	#endregion

	// singleton instance
	public static RemoteSaves instance;



	// ##################################
	// #####       UNITY METHODS    #####
	// ##################################
	#region Unity Methods

	private void Awake()
	{
		// The last Awake to run takes the static instance slot. _currentS3Server is seeded from
		// the static _s3Server, so rotation continues from whatever host is already selected.
		instance = this;
		_nextRetry = System.DateTime.MinValue;
		_lastSuccessTime = System.DateTime.MinValue;

		_currentS3Server = (int)_s3Server;
		_apiLocked = false;
	}

	/// <summary>
	/// Unity runs Start after the Awake calls of the objects loaded with the scene, so this
	/// registration happens after those objects have initialized.
	/// </summary>
	private void Start()
	{
		// hint hint initlaization order! 
		DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
	}
	#endregion

	// ##################################
	// #####         METHODS        #####
	// ##################################
	#region Methods

	private void OnDataLoaded(PersistedData data) {
		// The override is persisted as an int in the log and cast back to ServerType here.
		RemoteSaves.ServerType serverTypeOverride = (RemoteSaves.ServerType)DataPersister.instance._log.serverTypeOverride;
		// Only admins keep a saved override. For anyone else the stored value is reset to Unset
		// and the environment is forced to Prod, so an override stored earlier stops taking
		// effect.
		if (serverTypeOverride != RemoteSaves.ServerType.Unset) {
			if (DataPersister.IsAdmin) {
				_server = serverTypeOverride;
			}
			else {
				DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves.ServerType.Unset;
				_server = RemoteSaves.ServerType.Prod;
			}
		}
	}

	/// <summary>
	/// Locks the API. Save and PostTournamentScore return at once while _apiLocked is true, and
	/// ClaimFreeGiftCor, GetFreeGiftsCor, GetTournamentsCor and PostTournamentScoreFinalCor wait on
	/// it. Here only a successful RegisterGuidCor clears the flag.
	/// </summary>
	public void ShowDeviceGuidConflictScreen() {
		FC.Debug.LogError("ShowDeviceGuidConflictScreen: now _apiLocked!");
		_apiLocked = true;
		UiManager.instance.ShowDeviceGuidConflictScreen();
	}

	#region Free Coins Gifting Services
	/// <summary>
	/// The call returns at once and gives no callback; the coroutine keeps retrying until the
	/// server confirms the claim.
	/// </summary>
	public void ClaimFreeGift(string giftGuid, double quantity = 0)
	{
		StartCoroutine(ClaimFreeGiftCor(giftGuid, quantity));
	}
	
	private System.Collections.IEnumerator ClaimFreeGiftCor(string giftGuid, double quantity = 0)
	{
		// first wait for everything to be set
		while (!DataPersister.instance._loadedData || string.IsNullOrEmpty(DataPersister.instance._data.guid) || _apiLocked) {
			// yield return 1 resumes on the next frame, so this polls once per frame until data is
			// loaded, a guid exists and the API is unlocked.
			yield return 1;
		}
		
		// then do something interesting
		PostData pd = new PostData();
		pd.giftGuid = giftGuid;
		if (quantity > 0) {
			// The quantity is sent only when positive. It uses round-trip format "r" so the double
			// parses back to exactly the same value.
			pd.json = quantity.ToString("r");
		}
		FC.Debug.Log("ClaimFreeGift: started: " + giftGuid);
		UnityEngine.WWW post = new UnityEngine.WWW (FREE_GIFT_URL + "/claimGift", pd.HashMessageAndGetForm());
		yield return post;
		bool success = false;
		string errorMsg = string.Empty;
		if (post.error == null)
		{  
			if (!string.IsNullOrEmpty(post.text)) { 
				// A body of exactly "0" counts as a refusal here, not as success.
				if (post.text == "0") {
					errorMsg = "ClaimFreeGift: got 0 response code.";
				} else { 
					GuidResponse guidResponse = HelperMethods.ParseJson<GuidResponse>(post.text);
					if (guidResponse != null) {
						// After the lock is set, the restarted coroutine sits in its opening wait
						// loop until _apiLocked is cleared, then claims again.
						if (guidResponse.guid == DEVICEID_GUID_MISMATCH_ERROR) {
							ShowDeviceGuidConflictScreen();
							StartCoroutine(ClaimFreeGiftCor (giftGuid, quantity));
							yield break;
						}
						// The claim counts only if the reply passes ValidateMessage with request
						// id 0 and carries this device's id.
						if (guidResponse.ValidateMessage(0)) {
							if (guidResponse.deviceId == HelperMethods.DeviceId) {
								FC.Debug.Log("ClaimFreeGift: server claimed: " + guidResponse.guid);
								success = true;
								// On success the coroutine waits UPLOAD_TIME_LIMIT (300 s), then
								// removes the guid from the persisted claimedGifts and from
								// FreeGiftManager's _claimedGiftsOnServer. The Contains checks
								// make the removal harmless if the guid is already gone.
								yield return new UnityEngine.WaitForSeconds(UPLOAD_TIME_LIMIT);
								if (DataPersister.instance._data.claimedGifts.Contains(guidResponse.guid)) {
									DataPersister.instance._data.claimedGifts.Remove(guidResponse.guid);
								}
								if (FreeGiftManager.instance._claimedGiftsOnServer.Contains(guidResponse.guid)) {
									FreeGiftManager.instance._claimedGiftsOnServer.Remove(guidResponse.guid);
								}
							} else { 
								errorMsg = "ClaimFreeGift: device ids did not match: " + guidResponse.deviceId + " vs " + HelperMethods.DeviceId;
							}
						} else { 
							errorMsg = "ClaimFreeGift: hash did not match: " + guidResponse.guid;
						}
					} else { 
						errorMsg = "ClaimFreeGift: could not parse response: " + post.text;
					}
				} // else from "if (post.text == "0")"
			} // no post text
		} else { 
			errorMsg = post.error + ", "  + FREE_GIFT_URL + "/getGifts, " + pd.ToString();	
		}
		
		if (!success) {
			FC.Debug.Log("GetFreeGifts error from " + FREE_GIFT_URL + "/getGifts : " + errorMsg);
			// Every failure, including the "0" reply, retries after 10 to 20 s with no attempt
			// limit.
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(10f, 20f));
			StartCoroutine (ClaimFreeGiftCor(giftGuid, quantity));
		}
	}
	
	/// <summary>
	/// Set when a fetch starts and cleared only when a fetch succeeds. While it is set,
	/// GetFreeGifts ignores all calls, including forced ones.
	/// </summary>
	protected bool _gettingFreeGifts = false;
	/// <summary>
	/// Time.time before which an unforced GetFreeGifts does nothing.
	/// </summary>
	private float _nextGiftCheckTime = 0;
		
	public void GetFreeGifts(System.Action<FreeGiftResponse> cb, bool forceCheck = false) { 
		if (_gettingFreeGifts) {
			FC.Debug.Log("RemoteSaves.GetFreeGifts: skipping because already getting free gifts");
			return;
		}
		// Example: a call at Time.time 100 sets the next check to 700. An unforced call at 650 is
		// then ignored, while a forced call still goes through if no fetch is running.
		if (forceCheck || UnityEngine.Time.time >= _nextGiftCheckTime) {
			// check every 10 minutes otherwise
			_nextGiftCheckTime = UnityEngine.Time.time + 600;
			_gettingFreeGifts = true;
			StartCoroutine(GetFreeGiftsCor(cb));
		}
	}
	
	private System.Collections.IEnumerator GetFreeGiftsCor(System.Action<FreeGiftResponse> cb) {
		// first wait for everything to be set
		while (!DataPersister.instance._loadedData || string.IsNullOrEmpty(DataPersister.instance._data.guid) || _apiLocked || !Brain.FullyLoaded || !FreeGiftManager.Ready) {
			yield return 1;
		} 
		
		// then do something interesting
		PostData pd = new PostData(true);
		
		FC.Debug.Log("GetFreeGiftsCor");
		UnityEngine.WWW post = new UnityEngine.WWW (FREE_GIFT_URL + "/getGifts", pd.HashMessageAndGetForm());
		yield return post;
		
		// The reply is not handled until ExpManager's model reports persisted data loaded, so cb
		// never runs before that model is ready.
		while(ExpManager.instance == null || ExpManager.instance._model == null || !ExpManager.instance._model.PersistedDataLoaded()) {
			yield return 1;
		}
		bool success = false;
		string errorMsg = string.Empty;
		if (post.error == null)
		{  
			if (!string.IsNullOrEmpty(post.text)) { 
				if (post.text == "0") {
					errorMsg = "GetFreeGifts: got 0 response code.";
				} else { 
					FreeGiftResponse freeGiftResponse = HelperMethods.ParseJson<FreeGiftResponse>(post.text);
					if (freeGiftResponse != null) {
						// A mismatch sentinel in the json field locks the API and restarts the
						// coroutine. _gettingFreeGifts stays true, so later GetFreeGifts calls are
						// skipped until the restarted fetch succeeds.
						if (freeGiftResponse.json == DEVICEID_GUID_MISMATCH_ERROR) {
							FC.Debug.LogError("FREE GIFT RESPONSE DEVICE ID LOCK");
							ShowDeviceGuidConflictScreen();
							StartCoroutine(GetFreeGiftsCor (cb));
							yield break;
						}
						// The reply is validated against the rid of this request's PostData, and
						// then the device id must also match.
						if (freeGiftResponse.ValidateMessage(pd.rid) ) {
							if (freeGiftResponse.deviceId == HelperMethods.DeviceId) {
								FC.Debug.Log("GetFreeGifts: got data!!!!!!!!!!!!");
								success = true;
								cb(freeGiftResponse);
							} else { 
								errorMsg = "GetFreeGifts: device ids did not match: " + freeGiftResponse.deviceId + " vs " + HelperMethods.DeviceId;
							}
						} else { 
							errorMsg = "GetFreeGifts: hash did not match";
						}
					} else { 
						errorMsg = "GetFreeGifts: could not parse response: " + post.text;
					}
				} // end of _post.text == "0" else statement
			} // end of !string.IsNullOrEmpty(post.text)
		} else { 
			errorMsg = post.error + ", "  + FREE_GIFT_URL + "/getGifts, " + pd.ToString();	
		}
		
		if (!success) {
			FC.Debug.Log("GetFreeGifts error from " + FREE_GIFT_URL + "/getGifts : " + errorMsg);
			// Failures retry after 10 to 30 s with no limit, and _gettingFreeGifts stays set the
			// whole time.
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(10f, 30f));
			StartCoroutine (GetFreeGiftsCor(cb));
		} else {
			_gettingFreeGifts = false;
		}
	}
	#endregion

	#region Log Dump Methods

	/// <summary>
	/// Counts OOS dumps since the last cooldown. It is reset to 0 when it reaches OOS_LOGS_LIMIT.
	/// </summary>
	private int _oosLogIndex = 0;
	/// <summary>
	/// Time.time until which UploadLogDump drops every request.
	/// </summary>
	private float _nextLogUploadTime = 0;
	protected float _nextFriendInviteTime = 0;
	/// <summary>
	/// Rate limiter in front of UploadLogDumpCor. A throttled message is dropped, not queued.
	/// </summary>
	public void UploadLogDump(string msg, LogDumpType logType) 
	{
		// speed limit log upload to 1 every 5 minutes
		if (UnityEngine.Time.time < _nextLogUploadTime) {
			FC.Debug.Log("UploadLogDump: not sending log. need to wait. nextTime(" + _nextLogUploadTime + ") currentTime(" + UnityEngine.Time.time + ")");
			return;
		}
		
		switch (logType)
		{
		case LogDumpType.GenericError:
			// A generic error is sent and starts a 300 s cooldown, so a second generic error
			// within that window is dropped.
			_nextLogUploadTime = UnityEngine.Time.time + UPLOAD_TIME_LIMIT;
			break;
		case LogDumpType.OOS:
			// OOS dumps go out in bursts. The first seven are sent with no cooldown; the eighth is
			// also sent, but it starts the 300 s cooldown and resets the counter. Example: dumps 1
			// to 8 at Time.time 10 are all sent, and any dump before 310 is dropped.
			_oosLogIndex++;
			if (_oosLogIndex == OOS_LOGS_LIMIT) {
				_nextLogUploadTime = UnityEngine.Time.time + UPLOAD_TIME_LIMIT;
				_oosLogIndex = 0;
			}
			break;
		// None, or any other value, returns here, leaving the counter and the cooldown untouched.
		default:
			return;
		}
		
		StartCoroutine(UploadLogDumpCor(msg, logType));
	}
	
	private System.Collections.IEnumerator UploadLogDumpCor(string msg, LogDumpType logType) 
	{
		PostData pd = new PostData();
		if (DataPersister.instance._data == null || string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			// When no guid exists yet, the guid field is set to a label carrying the device's
			// unique identifier, so the dump can still be tied to a device.
			pd.guid = "no-guid-yet-" + UnityEngine.SystemInfo.deviceUniqueIdentifier;
		}
		pd.log = msg;
		pd.gameVersion = AppVersion.fullVersion;

		// isError carries the LogDumpType name, for example "OOS".
		pd.isError = logType.ToString();
		if (DataPersister.instance != null && DataPersister.instance._data != null)
		{
			string snId = DataPersister.instance._FacebookUserId;

			FC.Debug.Log("RemoteSaves.UploadLogDumpCor: snId is " + (snId ?? "null"));
			// The social network id is attached only when one is known.
			if (snId != null) pd.snId = snId;
		}

		UnityEngine.WWW post = new UnityEngine.WWW(LOG_DUMP_URL, pd.HashMessageAndGetForm());
		yield return post;

		// Log dumps are sent once. Success or failure is only logged and never retried.
		if (post.error == null)
		{
			FC.Debug.Log("log upload successful: " + post.text);
		} else {
			FC.Debug.Log("log upload failed: " + post.error);
		}
	}
	#endregion

	#region GUID Services
	/// <summary>
	/// The call returns at once. cb runs only after the server accepts the registration, and the
	/// coroutine retries until it does.
	/// </summary>
	public void RegisterGuid(System.Action cb = null) 
	{
		StartCoroutine(RegisterGuidCor(cb));
	}

	private System.Collections.IEnumerator RegisterGuidCor(System.Action cb = null, int retries = 0)
	{
		// Waits for the persister, loaded data, a guid and a fully loaded Brain before posting.
		while (DataPersister.instance == null || !DataPersister.instance._loadedData || string.IsNullOrEmpty(DataPersister.instance._data.guid) || Brain.instance == null || !Brain.FullyLoaded) {
			yield return 1;
		}

		PostData pd = new PostData ();
		FC.Debug.Log ("RegisterGuidCor");
		var errorMsg = "";
		var success = false;

		FCWWW www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();

		yield return StartCoroutine(www.Post(post, REGISTER_GUID_URL, pd.HashMessageAndGetForm(), null, 10f, 60f));

		if (!string.IsNullOrEmpty(post.error))
		{
			errorMsg = post.error;
		} else if (string.IsNullOrEmpty(post.www.text)) {
			errorMsg = "empty result";
        } else if (post.www.text != "0") { // Zero means no error
            errorMsg = "non-zero result (" + post.www.text + ")";
		} else {
			FC.Debug.Log("ShowDeviceGuidConflictScreen: RegisterGuidCor complete. no longer _apiLocked!");
			success = true;
			// A "0" reply is the only success. It is the point where a device/guid conflict lock
			// is lifted, letting the coroutines waiting on _apiLocked continue.
			_apiLocked = false;
			if (cb != null) cb();
		}

		if (!success) 
		{
			errorMsg = errorMsg + ", " + TUNING_DATA_URL + ", " + pd.ToString();
			FC.Debug.Log ("RegisterGuid error from " + TUNING_DATA_URL + " : " + errorMsg);
			// The backoff grows with each attempt: after attempt 0 the retry is immediate, after
			// attempt 1 it waits 5 to 10 s, after attempt 2 it waits 10 to 20 s, with no cap.
			yield return new UnityEngine.WaitForSeconds (retries * UnityEngine.Random.Range (5f, 10f));
			StartCoroutine (RegisterGuidCor (cb, retries + 1));
		}
	}
	
	/// <summary>
	/// cb receives the server's DateTime once a validated reply arrives. The retries never stop
	/// until then.
	/// </summary>
	public void GetServerTime(System.Action<System.DateTime> cb)
	{
		StartCoroutine(GetServerTimeCor(cb, 1));
	}
	/// <summary>
	/// retries starts at 1 here, so even the first retry waits 5 to 10 s and the second waits 10 to
	/// 20 s.
	/// </summary>
	private System.Collections.IEnumerator GetServerTimeCor(System.Action<System.DateTime> cb, int retries = 1)
	{
		PostData pd = new PostData (true);
		// The reply's d field must equal the device id sent here, and ValidateMessage must pass
		// against this request's rid, before the time is used.
		pd.deviceId = HelperMethods.DeviceId;

		FC.Debug.Log ("GetServerTimeCor");
		UnityEngine.WWW post = new UnityEngine.WWW (TUNING_TIME_URL, pd.HashMessageAndGetForm());
		yield return post;


		bool success = false;
		string errorMsg = string.Empty;
		if (post.error.IsEmpty())
		{  
			if (!string.IsNullOrEmpty(post.text)) { 
				ServerTime time = HelperMethods.ParseJson<ServerTime>(post.text);
				if (time != null) {
					if (time.ValidateMessage (pd.rid) && pd.deviceId == time.d) {
						success = true;
						FC.Debug.Log ("GetServerTimeCor - success! " + time.dt);
						if (cb != null) cb(time.dt);
					} else { 
						errorMsg = "validate message failed: " + time.ToString();
					}
				}	else { 
					errorMsg = "json parse failed: " + post.text;
				}
			} else { 
				errorMsg = "empty response";
			}
		} else { 
			errorMsg = post.error;
		}
		
		if (!success) {
			// Each failure also triggers a connection check, which may rotate the asset host.
			CheckConnection();
			FC.Debug.LogFormat ("GetServerTime error from {0}, {1}: {2}", TUNING_TIME_URL, pd.ToString(), errorMsg);
			yield return new UnityEngine.WaitForSeconds (retries * UnityEngine.Random.Range (5f, 10f));
			StartCoroutine (GetServerTimeCor (cb, retries + 1));
		} 
	}
	
	/// <summary>
	/// cb receives decrypted TuningData. The coroutine retries until some arrives, except after a
	/// device/guid mismatch.
	/// </summary>
	public void GetTuningData(System.Action<TuningData> cb)
	{
		StartCoroutine(GetTuningDataCor(cb));
	}
	private System.Collections.IEnumerator GetTuningDataCor(System.Action<TuningData> cb, int retries = 0)
	{
		// Unlike RegisterGuidCor, this sends before Brain is fully loaded; only the guid and
		// Brain.instance are required.
		while (DataPersister.instance == null || !DataPersister.instance._loadedData || string.IsNullOrEmpty(DataPersister.instance._data.guid) || Brain.instance == null) {
			yield return 1;
		}

		PostData pd = new PostData ();
		FC.Debug.Log ("GetTuningDataCor - Start");

		FCWWW www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();
		
		// startTime and dlTime time only the request itself for the download_time event. The later
		// wait for Brain is not included.
		float startTime = UnityEngine.Time.time;
		yield return StartCoroutine(www.Post(post, TUNING_DATA_URL, pd.HashMessageAndGetForm(), null, 15f, 120f));

		string errorMsg = null;
		float dlTime = UnityEngine.Time.time - startTime;

		bool success = false;
		// we need this for the tuning data manager yo
		while (!Brain._fullyLoaded) {
			yield return 1;
		}
		if (!string.IsNullOrEmpty(post.error)) {
			errorMsg = post.error;
		}
		else if (!string.IsNullOrEmpty(post.text)) { 
			// The mismatch sentinel arrives as the whole body. The API is locked and this
			// coroutine ends without retrying.
			if (post.text == DEVICEID_GUID_MISMATCH_ERROR) {
				ShowDeviceGuidConflictScreen();
				yield break;
			}
            // The body is decrypted through EncryptedMessage before validation. A null result is
            // reported as a decryption failure.
            TuningData tuningData = EncryptedMessage.DecryptMessage<TuningData>(post.text, false);
            if (tuningData != null) { 
				// The checksum is validated with rid 0, and then the device id must match before
				// cb runs.
				if (!tuningData.ValidateMessage(0) ) {
					errorMsg = "GetTuningDataCor: checksum failed";				
				}
				else if (tuningData.deviceId == HelperMethods.DeviceId) {
					FC.Debug.Log("GetTuningDataCor: got tuning data from server.");
					success = true;
					cb(tuningData);

					// A successful download is tracked with its time and attempt count; for
					// example, cnt is 3 after two failed tries.
					TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
					{ 
						sub1 = TrackingEventSub1.download_time,
						sub6 = "Tuning-Data",
						val = dlTime, cnt = retries + 1
					}, true);
				}
				else {
					errorMsg = "GetTuningDataCor: device ids did not match: " + tuningData.deviceId + " vs " + HelperMethods.DeviceId;
				}
			} else	 { 
				errorMsg = "GetTuningDataCor: decryption failed";
			}
		} else {
			errorMsg = TUNING_DATA_URL + ", " + pd.ToString();
		}
		
		if (!success) {
			FC.Debug.Log("GetTuningDataCor error from " + TUNING_DATA_URL + " : " + errorMsg);
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
			{ 
				sub1 = TrackingEventSub1.download_time,
				sub2 = TrackingEventSub2.error,
				sub6 = "Tuning-Data",
				val = dlTime, cnt = retries + 1
			}, true);
			// The delay is 0 to 10 s plus 10 s for each prior attempt: with retries 0 it waits 0
			// to 10 s, with 1 it waits 10 to 20 s, with 2 it waits 20 to 30 s.
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(0f, 10f) + retries * 10F);
			StartCoroutine (GetTuningDataCor (cb, retries + 1));
		}
	}
	
	/// <summary>
	/// Downloads a named tuning file from the current asset host and passes its decrypted text to
	/// cb, retrying on failure.
	/// </summary>
	public void GetDynamicTuning(string tuningName, System.Action<string> cb) 
	{
		StartCoroutine(GetDynamicTuningCor(tuningName, cb));
	}

	private System.Collections.IEnumerator GetDynamicTuningCor(string tuningName, System.Action<string> cb)
	{
		FC.Debug.Log("GetDynamicTuningCor");

		var url = DYNAMIC_TUNING_DATA_URL + tuningName + ".txt";

		UnityEngine.WWW post = new UnityEngine.WWW(url);
		yield return post;

		var errorMsg = "";
		if (!string.IsNullOrEmpty(post.error))
		{
			errorMsg = post.error;
		} else if (!string.IsNullOrEmpty(post.text)) { 
            // Decrypt's result is only checked for being empty. An empty result counts as a
            // failure and triggers the retry.
            string decrypted = SimpleEncryption.Decrypt(post.text, true);
			if (string.IsNullOrEmpty(decrypted)) {
				errorMsg = "could not decrypt";
			} else if (cb != null) {
				cb(decrypted);
			}
		} else {
			errorMsg = "post.text is null or empty";
		}

		if (!string.IsNullOrEmpty(errorMsg)) {
			FC.Debug.LogError("GetDynamicTuning: error: " + errorMsg);
			// Fixed 15 s retry with no attempt limit. There is no readiness wait, since the file
			// is fetched by a plain GET from VERSION_HOST.
			yield return new WaitForSeconds(15F);
			StartCoroutine(GetDynamicTuningCor(tuningName, cb));
		}
	}
	
	/// <summary>
	/// The invite list is serialized once here, and the same JSON is resent on every retry.
	/// </summary>
	public void SaveFriendInvites(System.Collections.Generic.List<object> toList) 
	{
		string json = JsonFx.Json.JsonWriter.Serialize(toList);
		StartCoroutine(SaveFriendInvitesCor(json, 0));
	}
	
	private System.Collections.IEnumerator SaveFriendInvitesCor(string jsonList, int retries)
	{
		// Waits for Brain and a guid before posting.
		while (!Brain.FullyLoaded || string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return 1;
		}
		// If the game has been running for under one second, the post is deferred by one frame.
		if (UnityEngine.Time.time < 1) {
			yield return 1;
		}
		
		PostData pd = new PostData();
		pd.snId = DataPersister.instance._FacebookUserId;
		pd.json = jsonList;
		
		FC.Debug.Log("SaveFriendInvitesCor");
		UnityEngine.WWW post = new UnityEngine.WWW (FRIEND_INVITE_SAVE_URL, pd.HashMessageAndGetForm());
		yield return post;
		
		bool success = false;
		string errorMsg = string.Empty;
		if (!string.IsNullOrEmpty(post.error)) {
			errorMsg = post.error;
		} else if (string.IsNullOrEmpty(post.text)) {
			errorMsg = "post.text is empty";
		} else if (post.text == "0") {
			success = true;
		} else {
			errorMsg = "non-zero return: " + post.text;
		}
		
		if (success) { 
			FC.Debug.Log("SaveFriendInvitesCor: success");
		} else { 
			FC.Debug.Log("SaveFriendInvitesCor: failed. error("+errorMsg+") retries("+retries+")");
			// retry?
			if (retries < 5) { 
				yield return new UnityEngine.WaitForSeconds(30);
				StartCoroutine(SaveFriendInvitesCor(jsonList, retries + 1));
			}
		}
	}
	
	public void GetFriendInviteCount(System.Action<int> cb)
	{
	}

	/// <summary>
	/// Without loaded data or a guid, this resets _nextFriendInviteTime to 0 and ends without
	/// sending anything.
	/// </summary>
	private System.Collections.IEnumerator GetFriendInviteCountCor(System.Action<int> cb)
	{
		if (!DataPersister.instance._loadedData || string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			_nextFriendInviteTime = 0;
			yield break;
		}
		if (UnityEngine.Time.time < 1) {
			yield return 1;
		}
		
		PostData pd = new PostData ();
		FC.Debug.Log("GetFriendInviteCount");
		UnityEngine.WWW post = new UnityEngine.WWW (FRIEND_COUNT_URL, pd.HashMessageAndGetForm());
		yield return post;
		
		bool success = false;
		string errorMsg = string.Empty;
		// A body of "-1" is handled like a transport failure. Only other non-empty bodies are
		// parsed as FriendCount.
		if (post.error == null && post.text != null && post.text != string.Empty && post.text != "-1") {
			FriendCount friendCount = HelperMethods.ParseJson<FriendCount>(post.text);
			if (friendCount != null) { 
				if (friendCount.ValidateMessage (0) && friendCount.deviceId == HelperMethods.DeviceId) {
					FC.Debug.Log("GetFriendInviteCount: got friend count: " + friendCount.cnt);
					success = true;
					cb(friendCount.cnt);
				} else { 
					errorMsg = "GetFriendInviteCount: failed validating message";
				}
			} else { 
				errorMsg = "GetFriendInviteCount: json failed parsing";
			}
		} else { 
			errorMsg = post.error + ", " + FRIEND_COUNT_URL + ", " + pd.ToString();
		}
		
		if (!success) { 
			FC.Debug.Log("GetFriendInviteCount error from " + FRIEND_COUNT_URL + " : " + errorMsg);
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(30f, 60f));
			// retry thru server status check
			CheckConnection(delegate(bool connected) {
				StartCoroutine(GetFriendInviteCountCor(cb));
			});
		}
	}

	/// <summary>
	/// Builds the invite link without making a request: the sender guid Base64-encoded, the hash
	/// from FriendRequest.SetHash, the numeric request type and a fixed gameId. It needs a guid in
	/// the persisted data.
	/// </summary>
	public string GetFriendInviteUrl(int friendRequestType) {
		FriendRequest fr = new FriendRequest();
		fr.senderGuid = DataPersister.instance._data.guid;
		fr.friendRequestType = friendRequestType;
		fr.SetHash();
		string url = string.Format("{0}?senderGuid={1}&hash={2}&type={3}&gameId={4}", 
				FRIEND_INVITE_URL, 
				HelperMethods.Base64Encode(fr.senderGuid), 
				fr.hash, 
				friendRequestType,
				"ddc");
		return url;
	}
	#endregion

	#region Save Game Services
	/// <summary>
	/// The call returns at once. A non-empty socialNetworkId is sent with snType Facebook.
	/// </summary>
	public void GetNewGuid(string socialNetworkId = null) {
		StartCoroutine(GetNewGuidCor(socialNetworkId));
	}

	private System.Collections.IEnumerator GetNewGuidCor(string socialNetworkId = null) 
	{
		PostData pd = new PostData();
		if (socialNetworkId.IsNotEmpty()) {
			pd.snType = (int)SocialNetworkType.Facebook;
			pd.snId = socialNetworkId;
		}
		FC.Debug.Log("requesting new guid. " + pd.ToString() );

		UnityEngine.WWW post = new UnityEngine.WWW (NEW_GUID_URL, pd.HashMessageAndGetForm());

		float startTime = UnityEngine.Time.time;

		yield return post;
		float dlTime = UnityEngine.Time.time - startTime;

		bool success = false;
		string errorMsg = string.Empty;
		if (!string.IsNullOrEmpty(post.error)) {
			errorMsg = "GetNewGuid: " + post.error;
		} else if (!string.IsNullOrEmpty(post.text)) { 
			GuidResponse guidR = HelperMethods.ParseJson<GuidResponse>(post.text);
			if (guidR != null) { 
				// An empty guid in the reply is rejected before validation.
				if (string.IsNullOrEmpty(guidR.guid)) { 
					errorMsg = "GetNewGuid: guid response was null";
				} else if (guidR.ValidateMessage(0)) {
					FC.Debug.Log("GetNewGuidCor: got new guid: " + guidR.guid);
					success = true;
					
					// if has pdJson then the server is telling us there is a game save here
					if (guidR.pdJson.IsNotEmpty()) { 
						// When the server returns pdJson, UiManager replaces the whole save with
						// that data, guid and rid. The local createdDate and bct are not touched
						// in that case.
						UiManager.instance.ResetDataAndLoadSave(guidR.pdJson, guidR.guid, guidR.rid);
					} else { // else if no pdJson then manually set the guid
						// Otherwise the server date becomes the creation time in UTC, and bct is
						// set FIRST_BONUS_TIME seconds later; for example, a value of 120 puts bct
						// two minutes after creation.
						System.DateTime t = guidR.date.ToUniversalTime();
						DataPersister.instance._data.createdDate = t;

						// first offer the guy a bonus minute after their first spin button press
						float firstBonusTime = Brain.instance._gameConsts.FIRST_BONUS_TIME;
						DataPersister.instance._data.bct = t.AddSeconds(firstBonusTime);
						FC.Debug.LogFormat("RemoteSaves.GetNewGuidCor: first time setting bct to {0} ({1} + {2} sec)",
							DataPersister.instance._data.bct, t, firstBonusTime);
						
						// The guid is assigned after the dates, and then
						// LaunchedGameAndGuidHasBeenSet is notified.
						DataPersister.instance._data.guid = guidR.guid;
						
						HelperMethods.LaunchedGameAndGuidHasBeenSet(guidR.guid);
					}

					// this is for helpshift!
					Helpshift.HelpshiftSdk.getInstance().setUserIdentifier(guidR.guid);

					TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
					{ 
						sub1 = TrackingEventSub1.download_time,
						sub4 = "appServer",
						sub5 = UnityEngine.Application.internetReachability.ToString(),
						sub6 = "Get-New-Guid",
						val = dlTime, cnt = 1
					}, true);

				} else { 
					errorMsg = "GetNewGuid: failed validating message";
				}
			} else { 
				errorMsg = "GetNewGuid: json failed parsing";
			}
		} else { 
			errorMsg = "GetNewGuid: failed getting new guid";
		}

		if (!success) { 
			FC.Debug.Log("GetNewGuidCor error from " + NEW_GUID_URL + " : " + errorMsg);
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
			{ 
				sub1 = TrackingEventSub1.error,
				sub6 = "Get-New-Guid", txt_val = errorMsg, 
				val = dlTime, cnt = 1
			}, true);
			// Retries after 3 to 6 s with no limit. The retry is started before CheckConnection,
			// so the two run side by side.
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(3f, 6f));
			StartCoroutine(GetNewGuidCor(socialNetworkId));
			CheckConnection();

		}
	}
	
	/// <summary>
	/// Only one download runs at a time: while _gettingSave is set, calls are ignored. The log line
	/// also reports UiManager's _getNewestSave.
	/// </summary>
	public void GetSave(string guid, System.Action<int> onDownloadStatus, System.Action<string, int> cb) {
		if (_gettingSave) {
			FC.Debug.Log("not getting save because gettingSave(" + _gettingSave + ") or getNewestSave(" + UiManager.instance._getNewestSave + ")");
			return;
		}
		StartCoroutine(GetSaveCor(guid, onDownloadStatus, cb));
	}

	/// <summary>
	/// _gettingSave is set at the start of every attempt and cleared only when cb is called, so it
	/// stays true across retries.
	/// </summary>
	private bool _gettingSave = false;
	private System.Collections.IEnumerator GetSaveCor(string guid, System.Action<int> onDownloadStatus, System.Action<string, int> cb, int retries = 0)
	{
		_gettingSave = true;
		FC.Debug.Log("fetching save for guid: " + guid + " device id: " + HelperMethods.DeviceId);
		PostData pd = new PostData(true);
		float startTime = UnityEngine.Time.time;
		UnityEngine.WWW post = new UnityEngine.WWW (SAVE_GET_URL, pd.HashMessageAndGetForm());
		// Reports progress each frame as a whole percentage (0.456 becomes 46), then a final 100
		// even if the request failed.
		while (!post.isDone) {
			if (onDownloadStatus != null) {
				onDownloadStatus(Mathf.RoundToInt(post.progress * 100f));
			}
			yield return 1;
		}
		if (onDownloadStatus != null) {
			onDownloadStatus(100);
		}

		// Bodies of "-1" and "-2" are not saves; they go to the retry logic below.
		if (post.error == null && !string.IsNullOrEmpty(post.text) && post.text != "-1" && post.text != "-2") {

			FC.Debug.Log("@@@@@@@@@@@@@@@@@@@@@@@@@ GET SAVE COR DONE");
			_gettingSave = false;
			// cb receives the raw save text and the rid of this request.
			cb(post.text, pd.rid);
			float dlTime = UnityEngine.Time.time - startTime;
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
			{ 
				sub1 = TrackingEventSub1.download_time,
				sub4 = "appServer",
				sub5 = UnityEngine.Application.internetReachability.ToString(),
				sub6 = "Get-Save",
				val = dlTime, cnt = 1
			}, true);
			yield break;
		}
		FC.Debug.Log ("error retrieving saved game(" + guid + ") url(" + SAVE_GET_URL + ") error(" + post.error + ") retries(" + retries + ")");
		CheckConnection();


		// A transport error is shown on the save-download dialog only if that dialog is already
		// visible, and its progress is reset to 0.
		if (!string.IsNullOrEmpty(post.error)) {
			DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
			if (dialogInst != null && dialogInst.IsShown()) {
				if (onDownloadStatus != null) onDownloadStatus(0);
				dialogInst.SetError(post.error, null);
			}
		}

		// _connected reflects the last completed connection check. While offline, the attempt
		// count is not increased, so a long outage never uses up the retries.
		if (!_connected) {
			// manually wait since we are stuck since there is no connection
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(3f, 6f));
			StartCoroutine (GetSaveCor (guid, onDownloadStatus, cb, retries));
		} else {
			// it's like we are connected and the file isn't a new file AND we didn't see a download error.. 
			if (post.error == null && !string.IsNullOrEmpty(post.text)) {
				if (post.text == "-1" || post.text == "-2") {
					// A "-1" or "-2" reply is retried twice: attempts with retries 0 and 1 retry,
					// and the third such reply calls cb("-1", 0) and releases _gettingSave. Other
					// failures while connected retry forever without counting.
					if (retries <= 1) {
						yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(3f, 6f));
						retries ++;
						StartCoroutine (GetSaveCor (guid, onDownloadStatus, cb, retries));
					}
					else {
						_gettingSave = false;
						cb("-1", 0);
					}
					yield break;
				}
			}
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(3f, 6f));
			StartCoroutine (GetSaveCor (guid, onDownloadStatus, cb, retries));
		}
	}
	
	/// <summary>
	/// Keeps SaveCor to one upload at a time. Overlapping saves are dropped, not queued.
	/// </summary>
	private bool _saving = false;

	/// <summary>
	/// The json is posted as the raw UTF-8 body, not through PostData, and nothing is sent while
	/// the API is locked.
	/// </summary>
	public void Save(string json) 
	{
		if (_apiLocked) {
			return;
		}
		StartCoroutine(SaveCor(json));
	}
	private System.Collections.IEnumerator SaveCor(string json)
	{
		// Also skipped while UiManager is fetching the newest save, so no upload starts during
		// that download.
		if (_saving || UiManager.instance._getNewestSave) {
			FC.Debug.Log("RemoteSaves.SaveCor: not saving because _saving(" + _saving + ") or _getNewestSave(" + UiManager.instance._getNewestSave + ")");
			yield break;
		}

		FC.Debug.Log("RemoteSaves.SaveCor: starting to save");
		_saving = true;

		byte[] bytes = HelperMethods.GetBytesUtf8(json);
		UnityEngine.WWW post = new UnityEngine.WWW (SAVE_PUT_URL, bytes);
		yield return post;
		FC.Debug.Log("RemoteSaves.SaveCor: done getting data from server: " + post.text);
		_saving = false;
		// If a newest-save fetch began while this upload was in flight, the reply is ignored.
		if (UiManager.instance._getNewestSave) {
			yield break;
		}
		if (post.error == null) {
			int newVersionNumber = 0;
			// if there is no error in the post, then we should have a new version number back
			// otherwise the update to the server failed for some reason (does this tell us a reason?)
			// we could posisbly take that as a sign that this device guid is out of date and needs
			// to be updated
			if (int.TryParse(post.text, out newVersionNumber)) { 
				// Integer replies: -101 locks the API; -3 is only logged; -2 means the server save
				// is newer and opens the download dialog for the current guid; any other number
				// becomes the new local versionNumber.
				if (newVersionNumber == int.Parse(DEVICEID_GUID_MISMATCH_ERROR)) {
					ShowDeviceGuidConflictScreen();
					FC.Debug.Log("Save fail.  GUID is currently registered to another device!");
				} else if (newVersionNumber == -3) {
					FC.Debug.Log("Save fail. -3 response.");
				} else if (newVersionNumber == -2) {
					// the server has a newer save. we need to download it and then overwrite our local save with it
					FC.Debug.Log("Save fail. server has newer saved game.");
					UiManager.instance.GotExistingGuidSoShowDialogAndDownloadExistingSave(DataPersister.instance._data.guid, false);
				} else {
					// The first successful save after a fresh guid also triggers a promo check,
					// once.
					if (_firstEverSave) { 
						_firstEverSave = false;
						PromoManager.instance.CheckForPromos(false);
					}
					FC.Debug.Log("Save success. new version number: " + newVersionNumber);
					DataPersister.instance._data.versionNumber = newVersionNumber;
				}
			} else { 
				FC.Debug.Log("could not intepret save game response as int: " + post.text);
			}
		} else { 
			FC.Debug.Log("error saving game to " + SAVE_PUT_URL + " : " + post.error);
			// On a transport error, the local version number is advanced by one and the connection
			// is rechecked.
			DataPersister.instance._data.versionNumber ++;
			CheckConnection();
		}
	}
	#endregion

	#region Social Network Services
	/// <summary>
	/// cb may be called more than once: every failed attempt reports Error and schedules another
	/// attempt, and the attempt that finally succeeds reports its result.
	/// </summary>
	public void RegisterSocialNetworkId(string snId, SocialNetworkType snType, System.Action<RegisterSocialNetworkResponse> cb) {
		StartCoroutine(RegisterSocialNetworkIdCor(snId, snType, cb));
	}

	/// <summary>
	/// Ready once Brain is fully loaded and a guid exists.
	/// </summary>
	private bool FullyLoadedForRegisterSocialNetworkIdCor()
	{
		// this occurs sometimes when the new guid request fails during riginal loading
		return Brain.FullyLoaded && DataPersister.instance._data.guid.IsNotEmpty();
	}

	private System.Collections.IEnumerator RegisterSocialNetworkIdCor(string snId, SocialNetworkType snType, System.Action<RegisterSocialNetworkResponse> cb) {

		if(!FullyLoadedForRegisterSocialNetworkIdCor())
		{
			FC.Debug.Log(string.Format("RemoteSaves: tried to register social network id ({0}), but looks like brain is not fully loaded, so delaying", snId));
			while (!FullyLoadedForRegisterSocialNetworkIdCor()) {
				yield return 1;
			}
		}

		FC.Debug.Log("RemoteSaves: registering social network id: " + snId);

		PostData pd = new PostData();
		pd.snId = snId;
		pd.snType = (int)snType;
		UnityEngine.WWW post = new UnityEngine.WWW (REGISTER_SN_URL, pd.HashMessageAndGetForm());

		// benchmark time!
		float startTime = UnityEngine.Time.time;
		yield return post;

		float dlTime = UnityEngine.Time.time - startTime;

		// rv starts as Error. Only the hasData and guid-comparison branches below change it.
		RegisterSocialNetworkResponse rv = RegisterSocialNetworkResponse.Error;
		string error = string.Empty;

		if (string.IsNullOrEmpty(post.error)) { 
			// Download time is tracked whenever the transport succeeded, before the body is
			// checked.
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
			{ 
				sub1 = TrackingEventSub1.download_time,
				sub4 = "appServer",
				sub5 = UnityEngine.Application.internetReachability.ToString(),
				sub6 = "Register-Social-Network",
				val = dlTime, cnt = 1
			}, true);
			if (string.IsNullOrEmpty(post.text)) {
				error = "RegisterSocialNetworkIdCor null post text";
				rv = RegisterSocialNetworkResponse.Error;
			} else { 
				GuidResponse guidR = HelperMethods.ParseJson<GuidResponse>(post.text);
				if (guidR == null) { 
					error = "RegisterSocialNetworkIdCor could not parse guid response json";
					rv = RegisterSocialNetworkResponse.Error;
				} else if (!guidR.ValidateMessage(0)) { 
					error = "RegisterSocialNetworkIdCor guid response failed hash check. " + post.text;
					rv = RegisterSocialNetworkResponse.Error;
				} else if (string.IsNullOrEmpty(guidR.deviceId)) { 
					error = "RegisterSocialNetworkIdCor error response";
					rv = RegisterSocialNetworkResponse.Error;
				} else if (!guidR.hasData) { 
					// the social network id is not registered with another guid
					rv = RegisterSocialNetworkResponse.RegisteredGuid;
					FC.Debug.Log ("RegisterSocialNetworkIdCor new social network registered for this guid");
				} else if (DataPersister.instance._data.guid == guidR.guid) { 
					// the social networkid already registered with this guid
					rv = RegisterSocialNetworkResponse.RegisteredGuid;
					FC.Debug.Log ("RegisterSocialNetworkIdCor guid was the same.");
				} else { 
					// the social network id is registered with another guid.
					FC.Debug.Log("RegisterSocialNetworkIdCor changed guid to " + guidR.guid);
					// The local guid is replaced with the server's guid before the download dialog
					// opens. The old guid goes into the changed_guid tracking event.
					string oldGuid = DataPersister.instance._data.guid;
					DataPersister.instance._data.guid = guidR.guid;
					rv = RegisterSocialNetworkResponse.FoundExistingGuid;
					TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
					{ 
						sub1 = TrackingEventSub1.changed_guid,
						sub6 = "Register-Social-Network",
						txt_val = oldGuid
					}, true);

					// the guy just decided to log in with facebook that already has a game going on. lets get that other game!
					UiManager.instance.GotExistingGuidSoShowDialogAndDownloadExistingSave(guidR.guid, false);
				}
			}
		} else { 
			error = post.error;
			rv = RegisterSocialNetworkResponse.Error;
		}

		if (rv == RegisterSocialNetworkResponse.Error) { 
			FC.Debug.Log("RegisterSocialNetworkIdCor " + REGISTER_SN_URL + " : " + error);
			FC.Debug.Log(pd.ToString());
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
			{ 
				sub1 = TrackingEventSub1.error,
				sub6 = "Register-Social-Network", txt_val = error, 
				val = dlTime, cnt = 1
			}, true);
			// On Error: wait 3 to 6 s, start a fresh attempt, recheck the connection, and still
			// fall through to cb with Error below.
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(3f, 6f));
			StartCoroutine(RegisterSocialNetworkIdCor(snId, snType, cb));
			CheckConnection();
		}

		if (cb != null) { 
			cb(rv);
		}
	}
	
	#endregion

	// ##################################
	// #####    COMMUNICATION LAYER #####
	// ##################################
	#region Communication Methods
	
	private System.Collections.IEnumerator RetryConnectionAfterWait() {
		// Waits 5 s and then runs CheckConnection, whose 4 s throttle still applies.
		yield return new UnityEngine.WaitForSeconds(5);
		CheckConnection();
	}

	/// <summary>
	/// Throttled: a call within 4 s of the last one returns without running cb. After a failed
	/// check, the failure path resets _nextRetry to now, so the next call runs at once and also
	/// rotates the asset host.
	/// </summary>
	public void CheckConnection(System.Action<bool> cb = null)
	{
		if (System.DateTime.UtcNow < _nextRetry) {
			return;
		}

		// Rotation happens only when the last check failed and a check has run before. Trace from
		// Cloudfront (2) with END = 3: the first failure keeps Cloudfront, then the next call
		// gives 3 % 3 = 0 (S3), then 1 (S3web), then 2 (Cloudfront) again.
		if (!_connected && _nextRetry != System.DateTime.MinValue) {
			_currentS3Server ++;
			_s3Server = (S3ServerType) ((int)_currentS3Server % (int)S3ServerType.END);
			FC.Debug.Log("CheckConnection: switched s3 server to: " + VERSION_HOST);
		}
		// Set before the coroutine starts, so calls made while it runs are throttled.
		_nextRetry = System.DateTime.UtcNow.AddSeconds(4);

		StartCoroutine(CheckConnectionCor(cb));
	}

	private System.Collections.IEnumerator CheckConnectionCor(System.Action<bool> cb)
	{
		FC.Debug.Log("########################## checking connection: " + VERSION_URL);

		UnityEngine.WWW request = new UnityEngine.WWW(VERSION_URL);

		//Tracking downlaod time
		System.DateTime startTime = System.DateTime.UtcNow;

		while (!request.isDone) {
			yield return 1;
		}
		
		bool success = false;
		string myError = string.Empty;
		if (request.error != null)
		{
			myError = request.error;		
		} else if (string.IsNullOrEmpty(request.text)) {
			myError = "request.text is empty";
		} else if (request.text.Length > 8) { // 1000, 1000
			myError = "request.text is more than 8 characters: " + request.text;
		} else {
			// we got a version file and it is putting the required version in _newVersion text
			// unless we couldn't parse the text in which case the error tells us
			_newVersionText = request.text;

			// the text is stored <required>,<optional>
			// required = which version, if any, required to keep playing the game?
			// optional = which version, if any, should fire the "do you want to upgrade?" dialog
			var versions = _newVersionText.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			// The body must split into exactly two non-empty comma-separated parts; for example,
			// "105,107" gives required 105 and optional 107. Bodies over 8 characters were already
			// rejected above.
			if (versions.Length != 2) {
				myError = "parsed version file has less than 2 entries: " + _newVersionText;
			}
			else if (int.TryParse(versions[0], out _versionRequired)) {
				if (int.TryParse(versions[1], out _versionOptional)) {
					success = true;
				} else {
					myError = "Could not parse optional version. fullText("+_newVersionText+") optionalVersionText("+versions[1]+")";
					_versionOptional = AppVersion._VersionNumber;
				}
			}
			else {
				myError = "Could not parse required version. fullText("+_newVersionText+") requiredVersionText("+versions[0]+")";
				_versionRequired = AppVersion._VersionNumber;
			} 
		}

		if (success) {
			if (UnityEngine.Random.value <= .02f)
			{
				// 2% of the time of a large file (version.txt) on success, we should report the S3 server, download time, and if the connection type we just reported
				TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
				{ 
					sub1 = TrackingEventSub1.download_time,
					sub4 = _s3Server.ToString(),
					sub5 = UnityEngine.Application.internetReachability.ToString(),
					sub6 = "version.txt",
					val = (System.DateTime.UtcNow - startTime).TotalSeconds,
					cnt = 1
				}, true);
			}


			if (_forceUpdate) {
				// Forcing an update sets the requirement one above the running build, so
				// CheckVersion shows the mandatory dialog.
				_versionRequired = AppVersion._VersionNumber + 1;
			}
			
			FC.Debug.Log("got internet connection. versionRequired("+_versionRequired+") versionOptional("+_versionOptional+")");
			// Marks when a check last succeeded. Failures from requests started before this moment
			// are ignored below.
			_lastSuccessTime = System.DateTime.UtcNow;
			_connected = true;

			// hide the no internet dialog
			DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.NoInternet);
			if (dialogInst != null) dialogInst.HideImmediately();
			else FC.Debug.Log("not hiding internet connection required dialog beacuse the instance is null");

			// The version dialogs are refreshed after every successful check.
			CheckVersion();
		} else {
			// Every failed check is reported as a downloading_version error event, without a log
			// dump.
			instance.UploadUserError("downloading_version", myError, false);
			FC.Debug.Log(VERSION_URL + " => " + myError);
			// IF STARTTIME IS GREATER THAN THE LAST TIME WE CONNECTED SUCCESSFULLY
			if (startTime > _lastSuccessTime)
			{
				// Only a request started after the last success marks the game offline; a slow
				// request overtaken by a newer success does not. Resetting _nextRetry to now lifts
				// the throttle for the next CheckConnection.
				_nextRetry = System.DateTime.UtcNow;
				// only warn the user if we've actually experienced a disconnect
				_connected = false;
				Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.NoInternet, myError, null, null, null, null, false, false);
			}
		}

		if (cb != null) { 
			cb(success);
		}
	}
	

	/// <summary>
	/// Returns false until UiManager exists and persisted data has loaded, even if a newer optional
	/// version is already known.
	/// </summary>
	public bool IsOptionalUpdateAvailable()
	{
		if (UiManager.instance != null && DataPersister.instance._loadedData) {
			if (_versionOptional > AppVersion._VersionNumber) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same gating as IsOptionalUpdateAvailable, but compares against the required version.
	/// </summary>
	public bool IsUpdateRequired()
	{
		if (UiManager.instance != null && DataPersister.instance._loadedData) { 
			if (_versionRequired > AppVersion._VersionNumber) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Shows at most one version dialog: the mandatory one when the build is below the required
	/// version, otherwise the optional one, but only while _versionOptional exceeds the log's
	/// nextOptionalVersionForDialog. Example: with build 100, required 99, optional 102 and next
	/// 101, the optional dialog shows; with next 102, nothing shows.
	/// </summary>
	private void CheckVersion()
	{
		if (UiManager.instance == null) {
			return;
		}
		
		bool versionPopupShown = false;
		if(DataPersister.instance._loadedData)
		{
			// we are not allowed to play if app is older than required version
			if(_versionRequired > AppVersion._VersionNumber)
			{
				versionPopupShown = true;
				UiManager.instance.ShowNewVersionAvailableDialog(true);
			}
			// we may play even if the app is older than the optional version, but 
			// we nag the user about updating every couple of sessions
			else if(_versionOptional > AppVersion._VersionNumber)
			{
				// only show a certain number of times per session
				if(_versionOptional > DataPersister.instance._log.nextOptionalVersionForDialog)
				{
					versionPopupShown = true;
					UiManager.instance.ShowNewVersionAvailableDialog(false);
				}
			}
		}
		
		// When no dialog is warranted, any open one is hidden and the static instance cleared, for
		// example after the server lowers its required version.
		if (!versionPopupShown && NewVersionAvailableDialog.instance != null) {
			NewVersionAvailableDialog.instance.HideOrHideImmediately(true);
			NewVersionAvailableDialog.instance = null;
		}
	}
	

	/// <summary>
	/// Upload User Tracking Data
	/// </summary>
	public void UploadUserTrackingData() 
	{
		// Only one pending upload coroutine is kept: a new call stops the previous one first.
		if (_uploadUserTrackingData != null) {
			StopCoroutine(_uploadUserTrackingData);
		}
		_uploadUserTrackingData = StartCoroutine(UploadUserTrackingDataCor());
	}
	private System.Collections.IEnumerator UploadUserTrackingDataCor()
	{
		while (Brain.instance == null || !Brain._fullyLoaded || string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return 1;
		}

		// wait until brain has been fully loaded: this occurs whether or not this is the first game
		yield return new UnityEngine.WaitForSeconds(20);

		// first update the data
		UserTrackingData._instance.UpdateData();

		// then modify it so force typing can be minimal
		PostData pd = new PostData();
		// The whole UserTrackingData object, just updated, is serialized into the json field.
		string json = JsonFx.Json.JsonWriter.Serialize(UserTrackingData._instance);
		pd.json = json;
		UnityEngine.WWW post = new UnityEngine.WWW (USER_TRACKING_DATA_URL + "/user", pd.HashMessageAndGetForm());
		yield return post;
		bool success = false;
		string error = string.Empty;
		if (post.error == null)
		{
			// Only a "0" body counts as success. Anything else retries after 30 to 60 s, with no
			// limit.
			if (post.text == "0") {
				success = true;
				FC.Debug.Log("uData uploaded successfully");
			} else { 
				error = "non-zero response: " + post.text;
			}
		} else { 
			error = "error in request: " + post.error;
		}
		
		// error? try to request data again?
		if (!success) { 
			FC.Debug.Log("uData upload failed. (" + error + "). retrying soon.");
			FC.Debug.Log(pd.ToString());
			FC.Debug.Log(USER_TRACKING_DATA_URL + "/user" );
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(30f, 60f));
			StartCoroutine(UploadUserTrackingDataCor());
		}
	}
	#endregion	

	/// <summary>
	/// Logs the error and queues a tracking event with the category in sub3 and sub6. It can also
	/// send a GenericError dump, which UploadLogDump may drop during its cooldown.
	/// </summary>
	public void UploadUserError(string error_category, string error, bool alsoSendLogDump = false) 
	{
		FC.Debug.LogError(error_category + ": " + error);
		UploadUserEvent(new TrackingEvent(TrackingEventCategory.debug)
		{ 
			sub1 = TrackingEventSub1.error, 
			sub3 = error_category, sub6 = error_category, txt_val = error, 
			cnt = 1
		});
		if (alsoSendLogDump) {
			instance.UploadLogDump(ConsoleLog.instance.GetLogDump(), LogDumpType.GenericError);
		}
	}

	public void UploadUserEvent(TrackingEvent uEvent)
	{
		// Unity overloads == so that a destroyed object compares equal to null. This returns
		// instead of starting a coroutine on a destroyed component.
		if (this == null || this.gameObject == null) {
			return;
		}
		StartCoroutine(UploadUserEventAddData(uEvent));
	}
	
	/// <summary>
	/// Fills in the event once Brain, DataPersister and a guid are ready, then sends it.
	/// </summary>
	public System.Collections.IEnumerator UploadUserEventAddData(TrackingEvent uEvent)
	{
		// Brain needs to be loaded because we only log the event after we press the spin button, which can't happen unless we are loaded
		while (!Brain.FullyLoaded) {
			yield return 1;
		}

		while (DataPersister.instance == null) {
			yield return 1;
		}

		PersistedData persistedData = DataPersister.instance._data;

		// but we should wait until guid is set too!
		while (persistedData.guid.IsEmpty()) {
			yield return 1;
		}

		// The player fields are always overwritten from persisted data. The bet and tournament
		// fields below are filled only when the caller left them empty or zero.
		uEvent.playerGuid = persistedData.guid;
		uEvent.playerFbId = DataPersister.instance._FacebookUserId;
		uEvent.platform = HelperMethods.OperatingSystem;
		uEvent.version_number = AppVersion.buildDateInt;
		uEvent.release_version = AppVersion.BaseVersion;

		uEvent.is_payer = false;
		// is_payer is true when any purchased sku is recorded.
		if (persistedData.purchasedSkus != null && persistedData.purchasedSkus.Count > 0)
		{
			uEvent.is_payer = true;
		}

		uEvent.bank_balance = persistedData.numCoins;
		uEvent.level = persistedData.xpLevel;
		uEvent.experience = persistedData.xpAmount;
		uEvent.themesUnlocked = persistedData.unlockedMachines.Count;

		//Track bet amount
		if (uEvent.bet == 0 && SlotMachine.instance != null && SlotMachine.instance._model != null)
		{
			// bet comes from the slot machine's last bet, but only when the caller did not set
			// one.
			uEvent.bet = (ulong)SlotMachine.instance._model._lastBetAmount;
		}

		// fill tournament data
		if (TournamentDataManager.instance.CanPlayInTournament(false)) {
			uEvent.tournament_rank = (ulong)TournamentDataManager.instance.GetCurrentPlayerRank();
			uEvent.tournament_score = (ulong)TournamentDataManager.instance.GetTournamentPointsModel();
			Tournament tData = TournamentDataManager._data;
			//@INFO Most tournament related tracking is done by the TournamentGameDataTracker
            if (tData != null)
            {
                if (uEvent.txt_val.IsEmpty()) {
                    uEvent.txt_val = tData.key;
                }
                if (uEvent.tournament.IsEmpty()) {
                    uEvent.tournament = tData.IsProgressiveTournament() ? "progressive" : "tournament";
                }
                if (uEvent.tournament_length == 0) {
                    uEvent.tournament_length = (int)tData.durationMinutes;
                }
            }
		}

		UploadUserEventToTitan(uEvent);

		StartCoroutine (UploadUserEventCor (uEvent));
	}


	private void UploadUserEventToTitan(TrackingEvent e)
	{
	}
	
	private System.Collections.IEnumerator UploadUserEventCor(TrackingEvent uEvent)
	{
		PostData pd = new PostData();
		// Events flagged dev are sent with env "dev".
		if (uEvent.dev) pd.env = "dev";
		
		string json = JsonFx.Json.JsonWriter.Serialize(uEvent);
		pd.json = json;
		UnityEngine.WWW post = new UnityEngine.WWW (USER_TRACKING_DATA_URL + "/event2", pd.HashMessageAndGetForm());
		yield return post;
		
		// Only a transport error is retried, after 30 to 60 s, with no limit. The server's body is
		// ignored.
		if (post.error != null)
		{
			// error? retry!
			FC.Debug.Log("uEvent upload failed. retrying soon.");
			FC.Debug.Log(pd.ToString());
			FC.Debug.Log(USER_TRACKING_DATA_URL + "/event2" );
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(30f, 60f));
			StartCoroutine(UploadUserEventCor(uEvent));
		}
	}
	
	#region IAP Services

	/// <summary>
	/// Attempt numbers start at 1. The check object ends with either check.Success or check.Error
	/// once verification settles.
	/// </summary>
	public void VerifyReceipt(IapSignatureCheck check) {
		StartCoroutine (VerifyReceiptCor (check, 1));
	}
	
	private System.Collections.IEnumerator VerifyReceiptCor(IapSignatureCheck check, int attemptNumber) {

		// Wait for guid
		while (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			// Polls for a guid once per second.
			yield return new WaitForSeconds (1F);
		}

		var pd = new PostData (true);
		string sku = null, orderId = null;
		//Addded for new android payments
		sku = check.sku;
		orderId = check.orderId;
		pd.json = check.json;
		pd.log = check.signature;
		pd.forcePromo = IAPManager.GetOverrideSku(check.sku);
		pd.snId = check.token;

		pd.giftGuid = check.orderId;
		FC.Debug.Log ("IAP: verifying receipt: " + check + ", attempt #" + attemptNumber);

		// snType is fixed to 0 for this request.
		pd.snType = 0;
		UnityEngine.WWW post = new UnityEngine.WWW (IAP_VERIFICATION_URL, pd.HashMessageAndGetForm ());
		yield return post;

		bool success = false;
		string error = string.Empty;
		bool retry = false;
		if (string.IsNullOrEmpty (post.error)) {

			if (!string.IsNullOrEmpty (post.text)) { 
				var response = HelperMethods.ParseJson<ReceiptVerificationResponse>(post.text);
				if (response != null) { 
					if (!response.valid) { 
						error = "iap receipt was not valid.";
					} else if (!response.ValidateMessage (pd.rid)) { 
						error = "iap receipt validate message failed.";
					} else if (response.deviceId == HelperMethods.DeviceId &&
					           response.guid == DataPersister.instance._data.guid && 
					           response.receiptId == orderId) {
						// Besides validation, the reply's device id, guid and receipt id must
						// match this device, the current guid and the order id, and IAPManager
						// must not have seen the order id before. Only then is the receipt
						// recorded and Success called.
						if (!IAPManager.instance.IsUniqueReceipt(orderId)) {
							error = "not a unique receipt.";
						} else {
							success = true;
							FC.Debug.Log("IAP: receipt validation success: " + sku + ", " + attemptNumber);
							// clear the "shady" flag on successful purchases
							DataPersister.instance._data.shady = false;
							IAPManager.instance.AddReceipt(orderId);
							check.Success();
						}
					} else { 
						error = "iap receipt is not valid or the data doesnt match up with our device id, guid, or receipt";
					}
				} else { 
					error = "iap receipt json could not be parsed: " + post.text;
				}
			} else { 
				error = "post.text is null or empty";
			}
		} else { 
			error = "error in request: " + post.error;
			retry = true;
		}

		// error? retry!
		if (!success) { 
			// set "shady" flag on failures to validate purchases
			DataPersister.instance._data.shady = true;
			
			FC.Debug.Log ("IAP: receipt verification failed. attemptNumber(" + attemptNumber + ") error("+error+")");
			FC.Debug.Log (IAP_VERIFICATION_URL);
			// Only transport errors are retried: up to five attempts in all (attempt numbers 1 to
			// 5), 3 to 6 s apart. Each failed attempt sets shady first. A rejected, unparsable or
			// duplicate receipt goes straight to check.Error.
			if (retry && attemptNumber < 5) {
				yield return new UnityEngine.WaitForSeconds (UnityEngine.Random.Range (3f, 6f));
				StartCoroutine (VerifyReceiptCor (check, attemptNumber + 1));
			} else {
				check.Error ("IAP receipt verification failure: " + error);
			}
		}
	}

	#endregion
	#region Tournament Services


	/// <summary>
	/// End time of each tournament from the last successful list, keyed by tournament key.
	/// GetTournamentsCor uses it to drop finished tournaments from _tournamentsJoined.
	/// </summary>
	private Dictionary<string, DateTime> _tournamentKeyToEndDate = new Dictionary<string, DateTime>();
	/// <summary>
	/// Keys this client has posted scores for. They are sent back to the server when tournaments
	/// are listed.
	/// </summary>
	private List<string> _tournamentsJoined = new List<string>();
	/// <summary>
	/// Empties both tournament caches, so the next list request sends no joined keys.
	/// </summary>
	public void ResetData()
	{
		_tournamentKeyToEndDate.Clear();
		_tournamentsJoined.Clear();
	}

	/// <summary>
	/// Set while a list request chain runs. GetTournaments ignores calls made meanwhile, together
	/// with their callbacks.
	/// </summary>
	private bool _fetchingTournaments = false;
	public void GetTournaments(System.Action<Tournament[]> cb, bool findMyTournaments = false)
	{
		if (!_fetchingTournaments) {
			StartCoroutine (GetTournamentsCor (cb, findMyTournaments));
		}
	}
	private System.Collections.IEnumerator GetTournamentsCor(System.Action<Tournament[]> cb, bool findMyTournaments, int retries = 0) 
	{
		_fetchingTournaments = true;
		// Polls once a second until the guid, the API unlock, Brain and the downloaded tuning data
		// are all in place.
		while (string.IsNullOrEmpty(DataPersister.instance._data.guid) || _apiLocked || !Brain._fullyLoaded || 
				TuningDataManager.instance._tuningDataDownloaded == false) {
			yield return new UnityEngine.WaitForSeconds (1);
		} 
		
		PostData pd = new PostData (true);
		// snType carries the player's XP level for this request.
		pd.snType = DataPersister.instance._data.xpLevel;

		// giftguid == 1 means give me my tournaments
		// json == tournaments i've joined (if any, else the server will give me one at random)
		if (findMyTournaments) {
			pd.giftGuid = "1";
		} else {
			if (_tournamentsJoined.Count > 0) {
				// Walks backwards so that RemoveAt does not shift entries not yet visited. A
				// joined key is dropped if it has no known end date or if its end time, compared
				// in UTC, has passed.
				for (int i = _tournamentsJoined.Count - 1; i >= 0; --i) {
					string tourneyKey = _tournamentsJoined[i];
					bool remove = false;
					if (!_tournamentKeyToEndDate.ContainsKey(tourneyKey)) {
						//@INFO We should only encounter this if the server fails to respond with completed tournaments in the Get response
						FC.Debug.LogWarning(string.Format("GetTournaments: removed joined tournament from request because _tournamentKeyToEndDate is missing. key={0}", tourneyKey));
						remove = true;
					} else {
						var endDate = _tournamentKeyToEndDate[tourneyKey];
						if (endDate.ToUniversalTime() <= DateTime.UtcNow) {
							remove = true;
						}
					}
					if (remove) {
						_tournamentsJoined.RemoveAt(i);
					}
				}

				// json is sent only if at least one joined tournament survives the pruning.
				if (_tournamentsJoined.Count > 0) {
					pd.json = JsonFx.Json.JsonWriter.Serialize(_tournamentsJoined);
				}
			}

		}

		var www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();
		yield return StartCoroutine(www.Post(post, TOURNAMENTS_URL + "/List", pd.HashMessageAndGetForm(), null, 10f, 60f));


		string error = null;
		bool success = false;
		if (!string.IsNullOrEmpty(post.error))
		{
			error = post.error;
        } else if (string.IsNullOrEmpty(post.www.text)) {
            error = "empty result";
		} else { 

			Tournament[] tournaments = HelperMethods.ParseJson<Tournament[]>(post.www.text);
			if (tournaments == null) {
				error = "could not parse json: " + post.www.text;
			} else {
				success = true;
				//@INFO We keep track of the tournament keys as initially parsed so that we can easily lookup their endTimes
				//	afterwards in case the server doesn't give us the endTime in the response... (not needed?)
				//@INFO Only tournaments that pass the validate message check are stored here, and hence, is actually
				//	a stricter check than the count check below.
				_tournamentKeyToEndDate.Clear();

				int goodTourneyCount = 0;
				for (int i = 0; i < tournaments.Length; ++i) {
					Tournament tourney = tournaments[i];
					// A tournament is kept only if it validates against this request's rid and
					// names this request's guid. Rejected entries are set to null and left out of
					// the end-date map.
					if (!tourney.ValidateMessage(pd.rid) || tourney.guid != pd.guid) {
						FC.Debug.Log(string.Format("GetTournaments: failed checksum: {0}", tourney));
						tournaments[i] = null;
					} else {
						++goodTourneyCount;
						tourney.SetupData();
						_tournamentKeyToEndDate.Add(tourney.key, tourney.endTime);
					}
				}
				
				// Compaction keeps the order; for example, five returned with entries 1 and 3
				// rejected yields a three-element array of entries 0, 2 and 4.
				if (goodTourneyCount != tournaments.Length) {
					FC.Debug.Log(string.Format("GetTournaments: making new array of tournaments: {0} good vs {1} total", goodTourneyCount, tournaments.Length));
					Tournament[] goodTournaments = new Tournament[goodTourneyCount];
					int goodTournamentI = 0;
					for (int i = 0; i < tournaments.Length; ++i) {
						Tournament tourney = tournaments[i];
						if (tourney != null) {
							goodTournaments[goodTournamentI] = tourney;
							++goodTournamentI;
						}
					}
					
					tournaments = goodTournaments;
				}
				
				if (cb != null) { 
					cb(tournaments);
				}
			}
		}
		
		if (!success) { 
			FC.Debug.LogError("GetTournaments: failed: error(" + error + ")");
			FC.Debug.Log (TOURNAMENTS_URL + "/List" );
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
			// Failures retry after 2 to 5 s, but only while the game is in the Gameplay state.
			// Otherwise the chain stops and _fetchingTournaments is released without calling cb.
			if (UiManager.instance.GetCurrentGameState() == UiManager.GameState.Gameplay) {
				StartCoroutine (GetTournamentsCor (cb, findMyTournaments, retries + 1));
			} else {
				_fetchingTournaments = false;
			}
		}
		else {
			_fetchingTournaments = false;
		}
	}

	/// <summary>
	/// Tournament keys with a final-score post still in progress. A key leaves the set only when
	/// its post succeeds.
	/// </summary>
	private HashSet<string> _PostTournamentScoreFinal = new HashSet<string>();
	/// <summary>
	/// Records the key as joined, then starts at most one final-score chain per key. A repeat call
	/// for the same key while a chain runs is dropped, along with its score.
	/// </summary>
	public void PostTournamentScoreFinal(System.Action<TournamentUserScore> cb, string tournamentKey, double score, double totalBetAmount)
	{
		if (!_tournamentsJoined.Contains(tournamentKey)) {
			_tournamentsJoined.Add(tournamentKey);
		}
		var leaderScore = new LeaderboardScore { k = tournamentKey, s = score, b = totalBetAmount };
		if (_PostTournamentScoreFinal.Contains(tournamentKey))
		{
			FC.Debug.Log(string.Format("PostTournamentScoreFinal: already in progress. {0}", leaderScore));
			return;
		}
		_PostTournamentScoreFinal.Add(tournamentKey);
		StartCoroutine(PostTournamentScoreFinalCor(cb, leaderScore));
	}

	/// <summary>
	/// Use the top POST API for standard tournaments only.
	/// </summary>
	/// <param name="cb">Cb.</param>
	/// <param name="score">Score.</param>
	private System.Collections.IEnumerator PostTournamentScoreFinalCor(System.Action<TournamentUserScore> cb, LeaderboardScore score, int retries = 0) {
		while (string.IsNullOrEmpty(DataPersister.instance._data.guid) || _apiLocked) {
			yield return new UnityEngine.WaitForSeconds (1);
		}
		
		score.g = DataPersister.instance._data.guid;
		// A fresh random rid is drawn for each attempt, and the reply must validate against it.
		score.rid = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
		score.d = HelperMethods.DeviceId;
		score.v = 59;
		score.SetHash();

		// The fields are sent as a plain WWWForm, with the scores written in round-trip format
		// "r".
		WWWForm form = new WWWForm ();
		form.AddField ("g", score.g);
		form.AddField ("hash", score.hash);
		form.AddField("k", score.k);
		form.AddField("s", score.s.ToString("r"));
		form.AddField("b", score.b.ToString("r"));
		form.AddField("rid", score.rid);
		form.AddField("d", score.d);
		form.AddField("v", score.v.ToString());

		FCWWW www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();
		yield return StartCoroutine(www.Post(post, TOURNAMENTS_URL + "/PostScoreFinal", form, null, 10f, 60f));


		string error = null;
		bool success = false;
		if (!string.IsNullOrEmpty(post.error))
		{
			error = post.error;
        } else if (string.IsNullOrEmpty(post.www.text)) {
            error = "empty result";
        } else {

			TournamentUserScore scores = HelperMethods.ParseJson<TournamentUserScore>(post.www.text);
			if (scores == null) {
				error = "could not parse json: " + post.www.text;
			} else {
				// A score equal to -101 is the mismatch sentinel. The API is locked, and the
				// restarted attempt waits in its opening loop until the lock clears.
				if (scores.score == double.Parse(DEVICEID_GUID_MISMATCH_ERROR))
				{
					ShowDeviceGuidConflictScreen();
					StartCoroutine(PostTournamentScoreFinalCor(cb, score, retries));
					yield break;
				}

				if (scores.ValidateMessage(score.rid)) {
					success = true;
					FC.Debug.Log("PostTournamentScoreFinalCor: got response! " + scores);
					if (cb != null) { 
						cb(scores);
					}
				} else { 
					error = "could not validate message";
				}
				
			}
		}
		
		if (!success) { 
			FC.Debug.Log("PostTournamentScoreFinal: failed: error(" + error + ")");
			FC.Debug.Log (TOURNAMENTS_URL + "/PostScoreFinal" );
			// Failures retry every 1 to 3 s with no limit; retries only counts the attempts.
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
            StartCoroutine(PostTournamentScoreFinalCor(cb, score, retries + 1));
		}
		else {
			_PostTournamentScoreFinal.Remove(score.k);
		}
	}

	/// <summary>
	/// _postingScore means a PostTournamentScoreCor chain is running, _postingScoreWaiting means a
	/// delayed start is pending, and _nextPostingScoreTime is the earliest Time.time for the next
	/// post. The queued pair holds the latest score that arrived in the meantime.
	/// </summary>
	private bool _postingScore = false;
	private bool _postingScoreWaiting = false;
	private float _nextPostingScoreTime = 0;
	private LeaderboardScore _queuedScore = null;
	private System.Action<LeaderboardResponse> _queuedCallback = null;
	/// <summary>
	/// Use the bottom POST API for all tournaments. Deprecating top Post API.
	/// </summary>
	/// <param name="cb">Normal tournament callback.</param>
	/// <param name="tournamentKey">Tournament key.</param>
	/// <param name="score">Score.</param>
	/// <param name="totalBetAmount">Total bet amount.</param>
	/// <param name="progressiveCb">Progressive Tournament callback, if applicable.</param>
	public void PostTournamentScore(System.Action<LeaderboardResponse> cb, string tournamentKey, double score, double totalBetAmount, System.Action<ProgressiveTournamentResponse> progressiveCb = null) {
		if (_apiLocked) {
			return;
		}
		if (!_tournamentsJoined.Contains(tournamentKey)) {
			_tournamentsJoined.Add(tournamentKey);
		}
		var leaderScore = new LeaderboardScore { k = tournamentKey, s = score, b = totalBetAmount };
		// Throttle: while a post is in flight or the 5 s gap has not passed, only the newest score
		// and callback are kept. Example: post A starts at t=0 and B arrives at t=1 and is queued.
		// A's reply at t=2 sets the next slot to t=7 and schedules B. If C arrives before t=7, it
		// replaces B.
		if (_postingScore || _nextPostingScoreTime > Time.time) {
			_queuedScore = leaderScore;
			_queuedCallback = cb;
			// A delayed start is scheduled here only when nothing is running or already waiting.
			// Otherwise the running chain picks up the queued score.
			if (!_postingScore && !_postingScoreWaiting) {
				StartCoroutine(PostTournamentScoreCorWhenReady(cb, leaderScore, progressiveCb));
			}
		} else {
			StartCoroutine(PostTournamentScoreCor(cb, leaderScore, progressiveCb));
		}
	}

	/// <summary>
	/// After the wait, a queued score that arrived in the meantime is preferred over the one passed
	/// in.
	/// </summary>
	private System.Collections.IEnumerator PostTournamentScoreCorWhenReady(System.Action<LeaderboardResponse> cb, LeaderboardScore score, System.Action<ProgressiveTournamentResponse> progressiveCb = null) {
		if (_nextPostingScoreTime > Time.time) {
			_postingScoreWaiting = true;
			float wait = _nextPostingScoreTime - Time.time;
			yield return new WaitForSeconds(wait);
		}
		_postingScoreWaiting = false;
		if (_queuedCallback != null && _queuedScore != null) {
			StartCoroutine(PostTournamentScoreCor(_queuedCallback, _queuedScore, progressiveCb));	
		} else {
			StartCoroutine(PostTournamentScoreCor(cb, score, progressiveCb));
		}
	}

	private System.Collections.IEnumerator PostTournamentScoreCor(System.Action<LeaderboardResponse> cb, LeaderboardScore score, System.Action<ProgressiveTournamentResponse> progressiveCb = null) {
		// Clearing the queue here means any score arriving during this post becomes the next
		// queued one.
		_postingScore = true;
		_queuedScore = null;
		_queuedCallback = null;

		while (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return new UnityEngine.WaitForSeconds (1);
		}

		score.g = DataPersister.instance._data.guid;
		score.v = 59;
		score.d = HelperMethods.DeviceId;

		FC.Debug.LogWarning("PostScoreAPI: Post tournament score leaderboard score: " + score
                            + " Progressive? " + (progressiveCb != null));
		score.SetHash();

		WWWForm form = new WWWForm ();
		form.AddField ("g", score.g);
		form.AddField ("hash", score.hash);
		form.AddField("k", score.k);
		form.AddField("s", score.s.ToString("r"));
		form.AddField("b", score.b.ToString("r"));
		form.AddField ("v", score.v.ToString());
		form.AddField ("d", score.d);

		string key = score.k;

		FCWWW www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();

		//@INFO Select API depending upon the presence of a delegate.
		string apiName = progressiveCb == null ? "/PostScore" : "/PostProgressiveScore";
		yield return StartCoroutine(www.Post(post, TOURNAMENTS_URL + apiName, form, null, 10f, 60f));
		
		// Time to wait before posting next time
		_nextPostingScoreTime = Time.time + 5; // min time between each score update

		
		bool success = false;
		string error = string.Empty;
		FC.Debug.LogWarning("PostScoreAPI returned! ");
		// A reply for a key that is no longer the current tournament is treated as success without
		// calling any callback, so it is never retried.
		if (TournamentDataManager._data == null || key != TournamentDataManager._data.key) {
			error = "Old response returned";
			success = true;
		} else if (!string.IsNullOrEmpty(post.error)) {
			error = post.error;
		} else if (string.IsNullOrEmpty(post.www.text)) {
			error = "empty result";
		} else if (progressiveCb == null) {
			LeaderboardResponse scores = HelperMethods.ParseJson<LeaderboardResponse>(post.www.text);
			if (scores == null) {
				error = "could not parse json: " + post.www.text;
			} else {
				// A leaderboard e field of -101, or a progressive n of "-101", resets all throttle
				// state, so the next post can go out as soon as the lock clears.
				if (scores.e == double.Parse(DEVICEID_GUID_MISMATCH_ERROR))
				{
					ShowDeviceGuidConflictScreen();
					_postingScore = false;
					_queuedScore = null;
					_queuedCallback = null;
					_nextPostingScoreTime = Time.time;
					yield break;
				}

				success = true;
				if (cb != null) { 
					cb(scores);
				}
			}
		} else {
			ProgressiveTournamentResponse scores = HelperMethods.ParseJson<ProgressiveTournamentResponse>(post.www.text);
			if (scores == null) {
				error = "could not parse json: " + post.www.text;
			} else {
				if (scores.n == DEVICEID_GUID_MISMATCH_ERROR)
				{
					ShowDeviceGuidConflictScreen();
					_postingScore = false;
					_queuedScore = null;
					_queuedCallback = null;
					_nextPostingScoreTime = Time.time;
					yield break;
				}

				success = true;
				progressiveCb(scores);
			}
		}
		
		if (!success) { 
			FC.Debug.Log("PostTournamentScore: failed: error(" + error + ")");
			FC.Debug.Log (TOURNAMENTS_URL + "/PostScore" );
			bool emergencyTimeout = false;
			// An emergencyTimeout error waits only 1 to 3 s and does not resend its own score. It
			// continues only if a newer score was queued.
			if (error.Contains("emergencyTimeout")) {
				emergencyTimeout = true;
				yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
			} else {
				yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(10f, 20f));
			}
			// Other failures resend after 10 to 20 s, again preferring a newer queued score.
			if (_queuedScore != null && _queuedCallback != null) {
				StartCoroutine(PostTournamentScoreCorWhenReady(_queuedCallback, _queuedScore, progressiveCb));
			} 
			else if (!emergencyTimeout) {
				StartCoroutine(PostTournamentScoreCorWhenReady(cb, score, progressiveCb));
			} else {
				_postingScore = false;
			}
		} else if (_queuedScore != null && _queuedCallback != null) {
			StartCoroutine(PostTournamentScoreCorWhenReady(_queuedCallback, _queuedScore, progressiveCb));
		} else {
			_postingScore = false;
		}
		// The queue is cleared because any queued score has just been passed as arguments to
		// PostTournamentScoreCorWhenReady.
		_queuedCallback = null;
		_queuedScore = null;
	}

	/// <summary>
	/// GetMyScores, GetScores and GetPayoutForTournament fetch by plain GET with query parameters
	/// and retry every 2 to 5 s with no limit. They call cb only with a parsed reply, and the reply
	/// is not validated.
	/// </summary>
	public void GetMyScores(System.Action<TournamentUserScore[]> cb) {
		StartCoroutine(GetMyScoresCor(cb));
	}

	private System.Collections.IEnumerator GetMyScoresCor(System.Action<TournamentUserScore[]> cb) {
		while (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return new UnityEngine.WaitForSeconds (1);
		}
		
		string url = string.Format("{0}/MyScores?playerGuid={1}", TOURNAMENTS_URL, DataPersister.instance._data.guid);

		UnityEngine.WWW post = new UnityEngine.WWW (url);
		yield return post;

		bool success = false;
		string error = string.Empty;
		if (string.IsNullOrEmpty(post.error)) {
			
			if (!string.IsNullOrEmpty(post.text)) { 
				TournamentUserScore[] tournaments = HelperMethods.ParseJson<TournamentUserScore[]>(post.text);
				if (tournaments == null) { 
					error = "could not parse json: " + post.text;
				} else {
					success = true;
					if (cb != null) { 
						cb(tournaments);
					}
				}
			} else { 
				error = "post.text is null or empty";
			}
		} else { 
			error = "error in request: " + post.error;
		}
		
		// error? retry!
		if (!success) { 
			FC.Debug.Log("GetMyScores: failed: error(" + error + ")");
			FC.Debug.Log(url);
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
			StartCoroutine(GetMyScoresCor(cb));
		}
	}

	public void GetScores(System.Action<LeaderboardRank[]> cb, string tournamentKey, long startRank, int numScores) {
		StartCoroutine(GetScoresCor(cb, tournamentKey, startRank, numScores));
	}

	private System.Collections.IEnumerator GetScoresCor(System.Action<LeaderboardRank[]> cb, string tournamentKey, long startRank, int numScores) {
		while (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return new UnityEngine.WaitForSeconds (1);
		}

		// startRank is formatted as plain digits with "d".
		string url = string.Format("{0}/Scores?tournamentKey={1}&startRank={2}&numScores={3}", 
			TOURNAMENTS_URL, tournamentKey, startRank.ToString("d"), numScores);

		UnityEngine.WWW post = new UnityEngine.WWW (url);
		yield return post;

		bool success = false;
		string error = string.Empty;
		if (string.IsNullOrEmpty(post.error)) {
			
			if (!string.IsNullOrEmpty(post.text)) { 
				LeaderboardRank[] tournaments = HelperMethods.ParseJson<LeaderboardRank[]>(post.text);
				if (tournaments == null) { 
					error = "could not parse json: " + post.text;
				} else {
					success = true;
					if (cb != null) { 
						cb(tournaments);
					}
				}
			} else { 
				error = "post.text is null or empty";
			}
		} else { 
			error = "error in request: " + post.error;
		}
		
		// error? retry!
		if (!success) { 
			FC.Debug.Log("GetScores: failed: error(" + error + ")");
			FC.Debug.Log(url);
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
			StartCoroutine(GetScoresCor(cb, tournamentKey, startRank, numScores));
		}
	}

	public void GetPayoutForTournament(System.Action<TournamentPayoutLevel[]> cb, ulong numPlayers, ulong prizePool, ulong xpPool) {
		StartCoroutine(GetPayoutForTournamentCor(cb, numPlayers, prizePool, xpPool));
	}
	
	private System.Collections.IEnumerator GetPayoutForTournamentCor(System.Action<TournamentPayoutLevel[]> cb, ulong numPlayers, ulong prizePool, ulong xpPool) {
		while (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return new UnityEngine.WaitForSeconds (1);
		}
		
		// D0 formats each ulong as plain digits with no group separators.
		string url = string.Format("{0}/Payout?numPlayers={1:D0}&prizePool={2:D0}&xpPool={3:D0}", TOURNAMENTS_URL, numPlayers, prizePool, xpPool);
		
		UnityEngine.WWW post = new UnityEngine.WWW (url);
		yield return post;

		bool success = false;
		string error = string.Empty;
		if (string.IsNullOrEmpty(post.error)) {
			
			if (!string.IsNullOrEmpty(post.text)) { 
				TournamentPayoutLevel[] tournaments = HelperMethods.ParseJson<TournamentPayoutLevel[]>(post.text);
				if (tournaments == null) { 
					error = "could not parse json: " + post.text;
				} else {
					success = true;
					if (cb != null) { 
						cb(tournaments);
					}
				}
			} else { 
				error = "post.text is null or empty";
			}
		} else { 
			error = "error in request: " + post.error;
		}
		
		// error? retry!
		if (!success) { 
			FC.Debug.Log("GetScores: failed: error(" + error + ")");
			FC.Debug.Log(url);
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
			StartCoroutine(GetPayoutForTournamentCor(cb, numPlayers, prizePool, xpPool));
		}
	}

	public void GetPayoutWithKeyForTournament(System.Action<TournamentPayoutLevel[]> cb, string key) {
		StartCoroutine(GetPayoutWithKeyForTournamentCor(cb, key, 0));
	}
	
	private System.Collections.IEnumerator GetPayoutWithKeyForTournamentCor(System.Action<TournamentPayoutLevel[]> cb, string key, int retries = 0) {
		while (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return new UnityEngine.WaitForSeconds (1);
		}
		
		string url = string.Format("{0}/PayoutWithKey?key={1:D0}", TOURNAMENTS_URL, key);

		string errorMsg = string.Empty;
		bool success = false; 
		var www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();
		yield return StartCoroutine(www.Post(post, url, null, null, 15f, 60f));
		
		if (!string.IsNullOrEmpty(post.error))
		{
			errorMsg = post.error;
        } else if (string.IsNullOrEmpty(post.www.text)) {
            errorMsg = "empty result";
		} else {
			
			TournamentPayoutLevel[] tournaments = HelperMethods.ParseJson<TournamentPayoutLevel[]>(post.www.text);
			if (tournaments == null) {
				errorMsg = "could not parse json: " + post.www.text;
			} else {
				success = true;
				if (cb != null) { 
					cb(tournaments);
				}
			}
		}
		
		if (!success) { 
			FC.Debug.Log("GetPayoutWithKey: failed: error(" + errorMsg + ") retries("+retries+") " + url);
			// The backoff is linear: 2 to 5 s times (retries + 1), so 2 to 5 s, then 4 to 10 s,
			// then 6 to 15 s, with no cap.
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(2f, 5f) * (retries + 1));
			StartCoroutine(GetPayoutWithKeyForTournamentCor(cb, key, retries + 1));
		}
	}

	public void GetResultsForTournament(System.Action<LeaderboardRank[]> cb, string tournamentKey, long ranksAbove, long ranksBelow) {
		StartCoroutine(GetResultsForTournamentCor(cb, tournamentKey, ranksAbove, ranksBelow, 0));
	}

	/// <summary>
	/// Fetches the ranks around the current player, using the same linear retry scheme as
	/// GetPayoutWithKeyForTournamentCor.
	/// </summary>
	private System.Collections.IEnumerator GetResultsForTournamentCor(System.Action<LeaderboardRank[]> cb, string tournamentKey, long ranksAbove, long ranksBelow, int retries = 0) {
		while (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return new UnityEngine.WaitForSeconds (1);
		}

		string url = string.Format("{0}/Results?tournamentKey={1}&playerGuid={2}&ranksAbove={3}&ranksBelow={4}", 
			TOURNAMENTS_URL, tournamentKey, DataPersister.instance._data.guid, ranksAbove, ranksBelow);

		string errorMsg = string.Empty;
		bool success = false;
		var www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();
		yield return StartCoroutine(www.Post(post, url, null, null, 15f, 60f));
		if (!string.IsNullOrEmpty(post.error))
		{
			errorMsg = post.error;
        } else if (string.IsNullOrEmpty(post.www.text)) {
            errorMsg = "empty result";
		} else {
			
			LeaderboardRank[] tournaments = HelperMethods.ParseJson<LeaderboardRank[]>(post.www.text);
			if (tournaments == null) { 
				errorMsg = "could not parse json: " + post.www.text;
			} else {
				success = true;
				if (cb != null) { 
					cb(tournaments);
				}
			}
		}
		
		// error? retry!
		if (!success) { 
			FC.Debug.Log("GetScores: failed: error(" + errorMsg + ") retries("+retries+") "+url);
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(2f, 5f) * (retries + 1));
			StartCoroutine(GetResultsForTournamentCor(cb, tournamentKey, ranksAbove, ranksBelow, retries + 1));
		}
	}
	
	#endregion

	/// <summary>
	/// Reports at most once per eight hours, tracked by nextDauDate in the persisted log.
	/// </summary>
	public void ReportDau() {
		if (DataPersister.instance == null) return;
		if (System.DateTime.UtcNow >= DataPersister.instance._log.nextDauDate.ToUniversalTime()) { 
            // The next date is set before the coroutine starts, so repeated calls in the same
            // window do nothing, even before the event is sent.
            DataPersister.instance._log.nextDauDate = System.DateTime.UtcNow.AddHours(8);
            StartCoroutine(ReportDauCor());
		}
	}

	private System.Collections.IEnumerator ReportDauCor() {
		// Waits for a guid, then hands a DAU play event to TrackingEngine, with no retry of its
		// own.
		while (DataPersister.instance == null || DataPersister.instance._data == null || string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return 1;
		}
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play) {
			sub6 = TrackingEventSub6.DAU.ToString(),
			cnt = 1,
			mmpName = "DAU"
		}, true);
	}

	/// <summary>
	/// Get dictionary from user social network id to FBUserData
	/// </summary>
	/// <param name="snIds"></param>
	/// <param name="cb"></param>
	public void GetDataForUsersSocialNetworkIds(List<string> snIds, System.Action<Dictionary<string, SocialNetworkFacebook.SocialUserData>> cb)
	{
		// Posts the id list and passes the parsed dictionary to cb; with a null cb the reply is
		// only logged. Failures retry every 30 to 60 s.
		StartCoroutine(GetDataForUsersSocialNetworkIdsCor(snIds, cb));
	}

	private System.Collections.IEnumerator GetDataForUsersSocialNetworkIdsCor(List<string> snIds, Action<Dictionary<string, SocialNetworkFacebook.SocialUserData>> cb)
	{
		var pd = new PostData();
		pd.json = JsonFx.Json.JsonWriter.Serialize(snIds);
		
		UnityEngine.WWW post = new UnityEngine.WWW (SAVE_BASE_URL + "/getDataForUsers", pd.HashMessageAndGetForm());
		yield return post;
		
		bool success = false;
		string error = string.Empty;
		if (string.IsNullOrEmpty(post.error))
		{
			var result = HelperMethods.ParseJson<Dictionary<string, SocialNetworkFacebook.SocialUserData>>(post.text);
			if (result == null) { 
				error = "json failed parsing: " + post.text;
			} else {
				success = true;
				if (cb != null) { 
					cb(result);
				} else {
					FC.Debug.Log("GetDataForUsersSocialNetworkIdsCor: response! " + post.text);
				}
			}
		} else { 
			error = "error in request: " + post.error;
		}

		// error? retry!
		if (!success) { 
			FC.Debug.Log("GetDataForUsersSocialNetworkIdsCor failed. (" + error + "). retrying soon.");
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(30f, 60f));
			StartCoroutine(GetDataForUsersSocialNetworkIdsCor(snIds, cb));
		}
	}

	public void GetRequestId(PurchaseRequest pr, Action<string> onSuccess, Action<string> onFail)
	{
		StartCoroutine(GetRequestIdCor(pr, onSuccess, onFail));
	}

	/// <summary>
	/// Makes a single attempt. An "error" key in the reply wins over "requestId", and a reply with
	/// neither counts as a failure. onFail receives the message.
	/// </summary>
	private IEnumerator GetRequestIdCor(PurchaseRequest pr, Action<string> onSuccess, Action<string> onFail)
	{
		var pd = new PostData();
		pd.snId = SocialNetworkFacebook.UserId;
		pd.json = JsonFx.Json.JsonWriter.Serialize(pr);
		
		UnityEngine.WWW post = new UnityEngine.WWW (FACEBOOK_URL + "/getRequestId", pd.HashMessageAndGetForm());
		yield return post;

		string error = null;
		if (string.IsNullOrEmpty(post.error))
		{
			var dic = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, string>>(post.text);
			if (dic.ContainsKey("error")) error = dic["error"];
			else if (dic.ContainsKey("requestId")) {
				if (onSuccess != null) onSuccess(dic["requestId"]);
			}
			else error = "Response doesn't contain requestId";
		} else { 
			error = post.error;
		}

		if (!string.IsNullOrEmpty(error)) {
			FC.Debug.LogError("GetRequestIdCor onFailed. (" + error + ").");
			if (onFail != null) onFail(error);
		}
	}

	public void ValidateFacebookPurchase(string signedRequest, bool isAlreadyConsumed, Action<Dictionary<string, string>> cb)
	{
		// The callback is required because the coroutine always calls it, with either the parsed
		// reply or a dictionary holding only an "error" key.
		if (cb == null) {
			FC.Debug.LogError("RemoteSaves.ValidateFacebookPurchase: callback can't be null!");
			return;
		}
		
		StartCoroutine(ValidateFacebookPurchaseCor(signedRequest, isAlreadyConsumed, cb));
	}
	
	private IEnumerator ValidateFacebookPurchaseCor(string signedRequest, bool isAlreadyConsumed, Action<Dictionary<string, string>> cb)
	{
		var pd = new PostData();
		pd.snId = SocialNetworkFacebook.UserId;
		pd.json = JsonFx.Json.JsonWriter.Serialize(new Dictionary<string, string>() {
			{"signedRequest", signedRequest},
			{"isAlreadyConsumed", isAlreadyConsumed.ToString()}
		});
		
        UnityEngine.WWW post = new UnityEngine.WWW(FACEBOOK_URL + "/validatePurchase", pd.HashMessageAndGetForm());
        yield return post;
        
        if (string.IsNullOrEmpty(post.error))
        {
            // No retry: a transport error is passed back under the "error" key, in the same shape
            // as a server reply.
            cb(JsonFx.Json.JsonReader.Deserialize<Dictionary<string, string>>(post.text));
        }
        else
        {
            cb(new Dictionary<string, string>() { { "error", post.error } });
        }
	}

	public void CheckPendingPurchases(Action<Dictionary<string, string>> cb)
	{
		if (cb == null) {
			FC.Debug.LogError("RemoteSaves.ValidateFacebookPurchase: callback can't be null!");
			return;
		}
		
		StartCoroutine(CheckPendingPurchasesCor(cb));
	}
	
	/// <summary>
	/// Same contract as ValidateFacebookPurchaseCor: one attempt, with the result or an error
	/// dictionary handed to cb.
	/// </summary>
	private IEnumerator CheckPendingPurchasesCor(Action<Dictionary<string, string>> cb)
	{
		var pd = new PostData();
		pd.snId = SocialNetworkFacebook.UserId;

		UnityEngine.WWW post = new UnityEngine.WWW (FACEBOOK_URL + "/checkForPendingPurchases", pd.HashMessageAndGetForm());
		yield return post;
		
		if (string.IsNullOrEmpty(post.error))
		{
			cb(JsonFx.Json.JsonReader.Deserialize<Dictionary<string, string>>(post.text));
		} else {
			cb(new Dictionary<string, string>() { { "error", post.error } });
		}
	}

	public string GetProductUrl(string sku)
	{
		// Builds the product URL locally; no request is made.
		return string.Format("{0}/canvasProduct?sku={1}", FACEBOOK_URL, sku);
	}

	public void SendPlayOnPhoneNotification() {
		// Skipped when there is no user id. The coroutine only logs a POST error and never
		// retries.
		if (SocialNetworkFacebook.UserId == null) return;
		StartCoroutine(SendPlayOnPhoneNotificationCor());
	}
	private IEnumerator SendPlayOnPhoneNotificationCor() {
		var pd = new PostData();
		pd.snId = SocialNetworkFacebook.UserId;
		UnityEngine.WWW post = new UnityEngine.WWW (FACEBOOK_URL + "/sendPlayOnPhoneNotification", pd.HashMessageAndGetForm());
		yield return post;
		if (post.error.IsNotEmpty()) {
			FC.Debug.LogError("RemoteSaves.SendPlayOnPhoneNotification: POST error: " + post.error);
		}
	}

	#region Win Notifications

	/// <summary>
	/// Only one notification fetch runs at a time: _notifsCor stays non-null while a chain of
	/// attempts is pending.
	/// </summary>
	public void GetWinNotifications(Action<WinNotif[]> cb) {
		if(_notifsCor == null)
			_notifsCor = StartCoroutine(GetWinNotificationsCor(cb));
	}
	
	private Coroutine _notifsCor;
	private IEnumerator GetWinNotificationsCor(Action<WinNotif[]> cb) {
		
		while (!Brain.FullyLoaded || string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			yield return new WaitForSeconds(1);
		}
		
		var pd = new PostData ();

		//NOTE This means "Old newest notification timestamp"
		pd.snId = DataPersister.instance._log.newestWinNotifTimestamp.ToString();

		//This is the tier number to request, which defaults to 0 (which correlates to a standard, non-major payout)
		pd.snType = DataPersister.instance._log.winNotifTier;

		var form = pd.HashMessageAndGetForm();
		
		UnityEngine.WWW post = new UnityEngine.WWW (WIN_NOTIF_URL, form);
		yield return post;
		
		bool success = false;
		string errorMsg = string.Empty;
		if (post.error == null)
		{  
			if (!string.IsNullOrEmpty(post.text)) { 
				if (post.text == "0") {
					errorMsg = "GetWinNotificationsCor: got 0 response code.";
				} else { 
					GuidResponse guidResponse = HelperMethods.ParseJson<GuidResponse>(post.text);
					if (guidResponse != null) {
						if (guidResponse.guid == DEVICEID_GUID_MISMATCH_ERROR) {
							ShowDeviceGuidConflictScreen();
							yield break;
						}
						if (guidResponse.ValidateMessage(0)) {
							if (guidResponse.deviceId == HelperMethods.DeviceId) {
								
								// The notification list arrives as JSON inside the reply's pdJson
								// field and is parsed separately.
								WinNotif[] notifs = HelperMethods.ParseJson<WinNotif[]>(guidResponse.pdJson);
								if (notifs == null) {
									errorMsg = "GetWinNotificationsCor: could not parse pdJson: " + guidResponse.pdJson;
								} else {
									FC.Debug.Log("GetWinNotificationsCor: server claimed: " + guidResponse.guid);
									success = true;


									//Advance the Premium notification tier, which will decide next request tier for future requests
									PersistedDataLog dataLog = DataPersister.instance._log;
									// Each successful fetch moves to the next tier, and the tier
									// returns to 0 once six days have passed since the last reset.
									// Example: after a reset on day 1, fetches on days 2 to 6
									// raise the tier step by step; the first fetch on day 7 sets
									// it back to 0 and starts a new six-day window.
									++dataLog.winNotifTier;
									//If our last reset was before 6 days ago, then reset to 0 now
									if (dataLog.lastTierReset.Date.AddDays(6) <= DateTime.UtcNow.Date) {
										dataLog.lastTierReset = DateTime.UtcNow;
										dataLog.winNotifTier = 0;
									}

									if (cb != null) { 
										cb(notifs);
									}
									
								}
							} else { 
								errorMsg = "GetWinNotificationsCor: device ids did not match: " + guidResponse.deviceId + " vs " + HelperMethods.DeviceId;
							}
						} else { 
							errorMsg = "GetWinNotificationsCor: hash did not match: " + guidResponse.guid;
						}
					} else { 
						errorMsg = "GetWinNotificationsCor: could not parse response: " + post.text;
					}
				} // else from "if (post.text == "0")"
			} // no post text
		} else { 
			errorMsg = post.error + ", "  + WIN_NOTIF_URL + ", " + pd.ToString();	
		}
		
		if (!success) {
			FC.Debug.Log("GetWinNotifications: failed: error(" + errorMsg + ")");
			// Failures retry after 10 to 30 s. The new coroutine is stored, so GetWinNotifications
			// keeps ignoring calls until a fetch succeeds.
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(10f, 30f));
			_notifsCor = StartCoroutine(GetWinNotificationsCor(cb));
		} else {
			_notifsCor = null;
		}
	}
	#endregion
	#endregion
}

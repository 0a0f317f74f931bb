// Stands in for the game's server: the other routes. Tracking and logs (/utd/event2, /utd/user,
// /logs/postLog: one JSON line each in tracking.jsonl, users.jsonl, logs.jsonl), the receipt check (/rv/a;
// receipts.json holds the order ids already seen), win notifications (/winNotification/WinNotifs, from
// winNotifs.json), friend invites (/friend/saveFriendInvites, /friend/inviteCount into invites.json; the
// invite link /friendInvite/invite into inviteClicks.jsonl), the store link, the version file
// (/version-android2-<n>.txt: "required,optional" from version.txt, else the game's own version twice)
// and the theme and promo bundles (GET bundles-2/... and promos-2/... from the data folder's bundles/,
// then the bundles shipped with the server).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;

namespace GameServer
{
	public partial class Server
	{
		private const string TRACKING_FILE = "tracking.jsonl";
		private const string USERS_FILE = "users.jsonl";
		private const string LOGS_FILE = "logs.jsonl";
		private const string RECEIPTS_FILE = "receipts.json";
		private const string WIN_NOTIFS_FILE = "winNotifs.json";
		private const string INVITES_FILE = "invites.json";
		private const string INVITE_CLICKS_FILE = "inviteClicks.jsonl";
		private const string VERSION_FILE = "version.txt";
		private const string BUNDLES_FOLDER = "bundles";

		#region tracking and logs
		private Answer TrackEvent(Request r)
		{
			PostData pd = ReadPostData(r);
			AppendLine(TRACKING_FILE, new Dictionary<string, object> { { "guid", pd.guid }, { "deviceId", pd.deviceId }, { "env", pd.env }, { "event", pd.json } });
			return Answer.Text("0");
		}

		private Answer TrackUser(Request r)
		{
			PostData pd = ReadPostData(r);
			AppendLine(USERS_FILE, new Dictionary<string, object> { { "guid", pd.guid }, { "deviceId", pd.deviceId }, { "user", pd.json } });
			return Answer.Text("0");
		}

		private Answer PostLog(Request r)
		{
			PostData pd = ReadPostData(r);
			AppendLine(LOGS_FILE, new Dictionary<string, object>
			{
				{ "guid", pd.guid }, { "deviceId", pd.deviceId }, { "snId", pd.snId }, { "gameVersion", pd.gameVersion },
				{ "type", pd.isError }, { "log", pd.log },
			});
			return Answer.Text("0", pd.isError + ", " + pd.log.Length + " characters");
		}
		#endregion

		#region receipts
		/// <summary>
		/// Checks a store purchase: json is the store's purchase JSON, log its signature (the billing
		/// stand-in signs with the Base64 SHA-256 of the JSON), giftGuid its order id and snId its token,
		/// which must be the JSON's; an order id already seen is not valid again. Answers a signed
		/// ReceiptVerificationResponse either way.
		/// </summary>
		private Answer VerifyReceipt(Request r)
		{
			PostData pd = ReadPostData(r);
			string why = null;
			Dictionary<string, object> purchase = HelperMethods.ParseJson<Dictionary<string, object>>(pd.json);
			string signature;
			using (SHA256 sha = SHA256.Create())
			{
				signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(pd.json)));
			}
			Dictionary<string, string> seen = Load(RECEIPTS_FILE, () => new Dictionary<string, string>());

			if (purchase == null)
			{
				why = "purchase is not JSON";
			}
			else if (pd.log != signature)
			{
				why = "bad signature";
			}
			else if (pd.giftGuid != purchase.SafeGet<string>("orderId") || pd.snId != purchase.SafeGet<string>("purchaseToken"))
			{
				why = "order id or token differ from the purchase";
			}
			else if (!(purchase.TryGetValue("purchaseState", out object state) && Convert.ToInt64(state) == 0))
			{
				why = "not purchased";
			}
			else if (seen.ContainsKey(pd.giftGuid))
			{
				why = "order already seen";
			}

			if (why == null)
			{
				seen[pd.giftGuid] = pd.guid;
				Save(RECEIPTS_FILE, seen);
			}

			var response = new ReceiptVerificationResponse();
			response.guid = pd.guid;
			response.valid = why == null;
			response.deviceId = pd.deviceId;
			response.receiptId = pd.giftGuid;
			response.rid = pd.rid;
			response.SetHash();
			return Answer.Json(response, pd.giftGuid + (why == null ? " valid" : " not valid: " + why));
		}
		#endregion

		#region win notifications
		/// <summary>
		/// The notifications of winNotifs.json (a JSON list of objects; one with a "time" is sent only when
		/// newer than the player's newest, snId), as a signed GuidResponse whose pdJson is the list.
		/// </summary>
		private Answer WinNotifications(Request r)
		{
			PostData pd = ReadPostData(r);
			if (IsLockedElsewhere(pd.guid, pd.deviceId))
			{
				var locked = new GuidResponse();
				locked.guid = GUID_ON_OTHER_DEVICE;
				return Answer.Json(locked, pd.guid + " is registered to another device");
			}
			DateTime newest;
			if (!DateTime.TryParse(pd.snId, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out newest))
			{
				newest = DateTime.MinValue;
			}
			var notifs = new List<Dictionary<string, object>>();
			foreach (Dictionary<string, object> notif in Load(WIN_NOTIFS_FILE, () => new List<Dictionary<string, object>>()))
			{
				DateTime time;
				if (!notif.TryGetValue("time", out object t) || t == null
					|| !DateTime.TryParse(t.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time)
					|| time > newest)
				{
					notifs.Add(notif);
				}
			}
			return Answer.Json(SignedGuidResponse(pd.guid, notifs.Count > 0, pd.deviceId, JsonWriter.Serialize(notifs)), notifs.Count + " notifications, tier " + pd.snType);
		}
		#endregion

		#region friends
		private Dictionary<string, List<object>> LoadInvites()
		{
			return Load(INVITES_FILE, () => new Dictionary<string, List<object>>());
		}

		/// <summary>Adds the invited friends (json, a list) to the player's; "0".</summary>
		private Answer SaveFriendInvites(Request r)
		{
			PostData pd = ReadPostData(r);
			SafeName(pd.guid);
			List<object> invited = HelperMethods.ParseJson<List<object>>(pd.json);
			if (invited == null)
			{
				throw new Rejected(400, "json is not a list");
			}
			Dictionary<string, List<object>> invites = LoadInvites();
			if (!invites.TryGetValue(pd.guid, out List<object> list))
			{
				list = new List<object>();
				invites[pd.guid] = list;
			}
			list.AddRange(invited);
			Save(INVITES_FILE, invites);
			return Answer.Text("0", pd.guid + " invited " + invited.Count);
		}

		/// <summary>How many friends the player has invited, as a signed FriendCount.</summary>
		private Answer FriendInviteCount(Request r)
		{
			PostData pd = ReadPostData(r);
			var count = new FriendCount();
			count.cnt = LoadInvites().TryGetValue(pd.guid, out List<object> list) ? list.Count : 0;
			count.deviceId = pd.deviceId;
			count.SetHash();
			return Answer.Json(count, pd.guid + " invited " + count.cnt);
		}

		/// <summary>
		/// The invite link a friend opens (?senderGuid=Base64 guid, hash=FriendRequest hash, type, gameId):
		/// a valid one is recorded and answered with a short page.
		/// </summary>
		private Answer FriendInvite(Request r)
		{
			byte[] guidBytes = HelperMethods.Base64DecodeIntoBytes(r.QueryValue("senderGuid"));
			int.TryParse(r.QueryValue("type"), out int type);
			var request = new FriendRequest();
			request.senderGuid = guidBytes == null ? null : HelperMethods.GetStringUtf8(guidBytes);
			request.friendRequestType = type;
			request.hash = r.QueryValue("hash");
			if (request.senderGuid == null || !request.ValidateMessage(0))
			{
				throw new Rejected(400, "bad invite");
			}
			AppendLine(INVITE_CLICKS_FILE, new Dictionary<string, object> { { "senderGuid", request.senderGuid }, { "type", type }, { "gameId", r.QueryValue("gameId") } });
			return Answer.Text("You were invited to play by a friend (" + request.senderGuid + ").", "from " + request.senderGuid);
		}
		#endregion

		#region files
		/// <summary>Where to get the game (?platform=).</summary>
		private Answer StoreLink(Request r)
		{
			string platform = r.QueryValue("platform");
			if (platform != "android")
			{
				return Answer.Error(404, "no store link for " + platform);
			}
			return Answer.Text(RemoteSaves.ANDROID_STORE_URL, platform);
		}

		/// <summary>"required,optional" versions; without version.txt the game's own version, so no update is asked.</summary>
		private Answer VersionFile(Request r)
		{
			string path = DataPath(VERSION_FILE);
			if (File.Exists(path))
			{
				return Answer.Text(File.ReadAllText(path).Trim(), VERSION_FILE);
			}
			return Answer.Text(AppVersion.CURRENT_VERSION + "," + AppVersion.CURRENT_VERSION);
		}

		/// <summary>
		/// A theme or promo bundle by its path (bundles-2/... or promos-2/...): from the data folder's
		/// bundles/, else from the bundles shipped with the server.
		/// </summary>
		private Answer GetBundle(Request r)
		{
			string relative = r.Path.TrimStart('/');
			foreach (string part in relative.Split('/'))
			{
				if (part == ".." || part == "." || part.Length == 0)
				{
					throw new Rejected(400, "bad path");
				}
			}
			foreach (string folder in new[] { DataPath(BUNDLES_FOLDER), ShippedBundlesFolder })
			{
				string path = Path.Combine(folder, relative);
				if (File.Exists(path))
				{
					byte[] bytes = File.ReadAllBytes(path);
					return new Answer { Body = bytes, ContentType = "application/octet-stream", Note = bytes.Length + " bytes" };
				}
			}
			return Answer.Error(404, "no bundle " + relative);
		}
		#endregion
	}
}

// Stands in for the game's server: the other routes. Tracking and logs (/utd/event2, /utd/user,
// /logs/postLog: one JSON line each in tracking.jsonl, users.jsonl, logs.jsonl), the receipt check (/rv/a;
// receipts.json holds the order ids already seen), the version file (/version-android2-<n>.txt:
// "required,optional" from version.txt, else the game's own version twice) and the theme and promo
// bundles (GET bundles-2/... and promos-2/... from the data folder's bundles/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
	public partial class Server
	{
		private const string TRACKING_FILE = "tracking.jsonl";
		private const string USERS_FILE = "users.jsonl";
		private const string LOGS_FILE = "logs.jsonl";
		private const string RECEIPTS_FILE = "receipts.json";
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

		#region files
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
		/// A theme or promo bundle by its path (bundles-2/... or promos-2/...) from the data folder's
		/// bundles/ (a bundle file is the JSON stubs/UnityEngine/Networking/AssetBundle.cs reads).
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
			string path = Path.Combine(DataPath(BUNDLES_FOLDER), relative);
			if (!File.Exists(path))
			{
				return Answer.Error(404, "no bundle " + relative);
			}
			byte[] bytes = File.ReadAllBytes(path);
			return new Answer { Body = bytes, ContentType = "application/octet-stream", Note = bytes.Length + " bytes" };
		}
		#endregion
	}
}

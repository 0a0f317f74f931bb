// Stands in for the game's server: the save routes. /saves/new makes a player id (guid) and registers it to
// the asking device, /saves/get hands back the stored save, /saves/put stores a save by its guid with a
// new version number, /saves/addSnId links a social network id to a guid. Data folder: saves/<guid>.json
// (the stored save), devices.json (guid -> the device it is registered to), socialIds.json
// ("<snType>:<snId>" -> guid). /admin/forceCloudSync?guid= marks a guid whose next upload is answered
// "-2", so that device takes the stored save (a cloud sync); forcedSyncs.json: the guids marked so.
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;

namespace GameServer
{
	public partial class Server
	{
		private const string DEVICES_FILE = "devices.json";
		private const string SOCIAL_IDS_FILE = "socialIds.json";
		private const string SAVES_FOLDER = "saves";
		private const string FORCED_SYNCS_FILE = "forcedSyncs.json";

		/// <summary>The answer codes of /saves/put besides a version number.</summary>
		private const string SAVE_NEWER_ON_SERVER = "-2";
		private const string SAVE_FAILED = "-3";
		private const string GUID_ON_OTHER_DEVICE = "-101";
		private const int GUID_ON_OTHER_DEVICE_CODE = -101;

		#region devices
		private Dictionary<string, string> LoadMap(string name)
		{
			return Load(name, () => new Dictionary<string, string>());
		}

		/// <summary>True when the guid is registered to a device and that is not the asking one.</summary>
		private bool IsLockedElsewhere(string guid, string deviceId)
		{
			return !string.IsNullOrEmpty(guid) && LoadMap(DEVICES_FILE).TryGetValue(guid, out string owner) && owner != deviceId;
		}

		private void RegisterDevice(string guid, string deviceId)
		{
			Dictionary<string, string> devices = LoadMap(DEVICES_FILE);
			devices[guid] = deviceId;
			Save(DEVICES_FILE, devices);
		}
		#endregion

		#region stored saves
		private PersistedData LoadSave(string guid)
		{
			string path = DataPath(SAVES_FOLDER, SafeName(guid) + ".json");
			return File.Exists(path) ? JsonReader.Deserialize<PersistedData>(File.ReadAllText(path)) : null;
		}

		/// <summary>The stored save's JSON, answering the request with that random id.</summary>
		private string SaveJson(PersistedData save, int rid)
		{
			save.rid = rid;
			return JsonWriter.Serialize(save);
		}

		private static string SocialKey(int snType, string snId)
		{
			return snType + ":" + snId;
		}

		/// <summary>A signed guid answer, dated now (the game dates a new player from it).</summary>
		private GuidResponse SignedGuidResponse(string guid, bool hasData, string deviceId, string pdJson)
		{
			var response = new GuidResponse();
			response.guid = guid;
			response.hasData = hasData;
			response.deviceId = deviceId;
			response.pdJson = pdJson;
			response.date = Now;
			response.SetHash();
			return response;
		}
		#endregion

		/// <summary>
		/// A new guid, registered to the asking device. With a social network id that is already linked
		/// to a guid holding a save, that guid and its save instead.
		/// </summary>
		private Answer NewGuid(Request r)
		{
			PostData pd = ReadPostData(r);
			Dictionary<string, string> socialIds = LoadMap(SOCIAL_IDS_FILE);
			string socialKey = string.IsNullOrEmpty(pd.snId) ? null : SocialKey(pd.snType, pd.snId);

			if (socialKey != null && socialIds.TryGetValue(socialKey, out string owner))
			{
				PersistedData save = LoadSave(owner);
				if (save != null)
				{
					return Answer.Json(SignedGuidResponse(owner, true, pd.deviceId, SaveJson(save, 0)), "existing guid " + owner);
				}
			}

			string guid = Guid.NewGuid().ToString();
			RegisterDevice(guid, pd.deviceId);
			if (socialKey != null)
			{
				socialIds[socialKey] = guid;
				Save(SOCIAL_IDS_FILE, socialIds);
			}
			return Answer.Json(SignedGuidResponse(guid, false, pd.deviceId, null), "new guid " + guid);
		}

		/// <summary>The stored save of the asking guid, carrying the request's random id; "-1" when there is none.</summary>
		private Answer GetSave(Request r)
		{
			PostData pd = ReadPostData(r);
			PersistedData save = LoadSave(pd.guid);
			if (save == null)
			{
				return Answer.Text("-1", "no save for " + pd.guid);
			}
			return Answer.Text(SaveJson(save, pd.rid), "guid " + pd.guid + " version " + save.versionNumber);
		}

		/// <summary>
		/// The body is the save's JSON (signed by its own hash). It is stored under its guid as sent, and the
		/// answer is the version number the next upload carries: one more than the sent one. So a device whose
		/// answer got lost sends the stored number again, which is taken. "-2" when the server holds a newer
		/// version than the one sent (another device uploaded since) or an admin forced a cloud sync, "-101" when
		/// the guid is registered to another device, "-3" when the save is not a valid signed save.
		/// </summary>
		private Answer PutSave(Request r)
		{
			PersistedData save = HelperMethods.ParseJson<PersistedData>(r.BodyText);
			if (save == null || string.IsNullOrEmpty(save.guid))
			{
				return Answer.Text(SAVE_FAILED, "not a save");
			}
			if (!save.ValidateMessage(0))
			{
				return Answer.Text(SAVE_FAILED, "bad save hash for " + save.guid);
			}
			if (IsLockedElsewhere(save.guid, save.deviceId))
			{
				return Answer.Text(GUID_ON_OTHER_DEVICE, save.guid + " is registered to another device");
			}
			if (!LoadMap(DEVICES_FILE).ContainsKey(save.guid))
			{
				RegisterDevice(save.guid, save.deviceId);
			}

			List<string> forced = Load(FORCED_SYNCS_FILE, () => new List<string>());
			if (forced.Remove(save.guid))
			{
				Save(FORCED_SYNCS_FILE, forced);
				return Answer.Text(SAVE_NEWER_ON_SERVER, "cloud sync forced for " + save.guid);
			}

			PersistedData stored = LoadSave(save.guid);
			int held = stored != null ? stored.versionNumber : 0;
			if (stored != null && save.versionNumber < held)
			{
				return Answer.Text(SAVE_NEWER_ON_SERVER, "sent version " + save.versionNumber + " < held " + held);
			}

			// The stored save carries its version number, so a device that downloads it sends that number back.
			Save(Path.Combine(SAVES_FOLDER, SafeName(save.guid) + ".json"), save);
			int next = save.versionNumber + 1;
			return Answer.Text(next.ToString(), "guid " + save.guid + " version " + save.versionNumber + ", next " + next);
		}

		/// <summary>
		/// An admin's forced cloud sync (?guid): the guid's next upload is answered "-2", so its device downloads
		/// the stored save and loads it in place of its own. Answers the stored save's version number; 404 when
		/// there is no stored save to take.
		/// </summary>
		private Answer ForceCloudSync(Request r)
		{
			string guid = SafeName(r.QueryValue("guid"));
			PersistedData save = LoadSave(guid);
			if (save == null)
			{
				throw new Rejected(404, "no save for " + guid);
			}
			List<string> forced = Load(FORCED_SYNCS_FILE, () => new List<string>());
			if (!forced.Contains(guid))
			{
				forced.Add(guid);
				Save(FORCED_SYNCS_FILE, forced);
			}
			return Answer.Text(save.versionNumber.ToString(), "cloud sync forced for " + guid + ", version " + save.versionNumber);
		}

		/// <summary>
		/// Links the social network id to the asking guid; when another guid with a save already owns it,
		/// answers that guid with hasData and its save instead.
		/// </summary>
		private Answer AddSocialNetworkId(Request r)
		{
			PostData pd = ReadPostData(r);
			if (string.IsNullOrEmpty(pd.snId))
			{
				throw new Rejected(400, "no snId");
			}
			SafeName(pd.guid);
			Dictionary<string, string> socialIds = LoadMap(SOCIAL_IDS_FILE);
			string socialKey = SocialKey(pd.snType, pd.snId);

			if (socialIds.TryGetValue(socialKey, out string owner) && owner != pd.guid)
			{
				PersistedData save = LoadSave(owner);
				if (save != null)
				{
					return Answer.Json(SignedGuidResponse(owner, true, pd.deviceId, SaveJson(save, 0)), socialKey + " belongs to " + owner);
				}
			}

			socialIds[socialKey] = pd.guid;
			Save(SOCIAL_IDS_FILE, socialIds);
			return Answer.Json(SignedGuidResponse(pd.guid, false, pd.deviceId, null), socialKey + " linked to " + pd.guid);
		}
	}
}

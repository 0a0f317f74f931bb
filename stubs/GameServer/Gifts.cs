// Stands in for the game's server: the gift routes. /gifts/getGifts answers the player's unclaimed gifts
// (and the results of ended tournaments the player won a prize in), /gifts/claimGift records a claim, so a
// claimed gift is not answered again. Data folder: gifts/<guid>.json, a JSON list of gifts (FreeGifts
// fields) that a test or an admin drops in (giftGuid, prizeId 0 = coins / 1 = XP, quantity, ...; a missing
// guid, giftGuid or createdDate is filled in and written back), where a progressive jackpot won on a spin
// is kept too (Leaderboards.cs); claims.json (guid -> claimed giftGuids).
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;

namespace GameServer
{
	public partial class Server
	{
		private const string GIFTS_FOLDER = "gifts";
		private const string CLAIMS_FILE = "claims.json";

		private string GiftFile(string guid)
		{
			return Path.Combine(GIFTS_FOLDER, SafeName(guid) + ".json");
		}

		/// <summary>The player's gift file, with the fields a dropped gift may leave out filled in.</summary>
		private List<FreeGifts> LoadGifts(string guid)
		{
			string path = DataPath(GiftFile(guid));
			if (!File.Exists(path))
			{
				return new List<FreeGifts>();
			}
			string text = File.ReadAllText(path);
			List<FreeGifts> gifts = JsonReader.Deserialize<List<FreeGifts>>(text) ?? new List<FreeGifts>();
			foreach (FreeGifts gift in gifts)
			{
				if (string.IsNullOrEmpty(gift.guid))
				{
					gift.guid = guid;
				}
				if (string.IsNullOrEmpty(gift.giftGuid))
				{
					gift.giftGuid = Guid.NewGuid().ToString();
				}
			}
			// Written back once, so the filled-in ids and dates stay the same from then on.
			if (JsonWriter.Serialize(gifts) != text)
			{
				Save(GiftFile(guid), gifts);
			}
			return gifts;
		}

		private Dictionary<string, List<string>> LoadClaims()
		{
			return Load(CLAIMS_FILE, () => new Dictionary<string, List<string>>());
		}

		private static bool IsClaimed(Dictionary<string, List<string>> claims, string guid, string giftGuid)
		{
			return claims.TryGetValue(guid, out List<string> claimed) && claimed.Contains(giftGuid);
		}

		/// <summary>
		/// The player's unclaimed gifts, signed for this request; json holds the results of ended
		/// tournaments with unclaimed prizes (key -> TournamentUserScore). A guid registered to another
		/// device gets json "-101".
		/// </summary>
		private Answer GetGifts(Request r)
		{
			PostData pd = ReadPostData(r);
			var response = new FreeGiftResponse();
			if (IsLockedElsewhere(pd.guid, pd.deviceId))
			{
				response.json = GUID_ON_OTHER_DEVICE;
				return Answer.Json(response, pd.guid + " is registered to another device");
			}

			Dictionary<string, List<string>> claims = LoadClaims();
			response.freeGifts = new List<FreeGifts>();
			foreach (FreeGifts gift in LoadGifts(pd.guid))
			{
				if (!IsClaimed(claims, pd.guid, gift.giftGuid))
				{
					response.freeGifts.Add(gift);
				}
			}
			Dictionary<string, TournamentUserScore> results = UnclaimedTournamentResults(pd.guid, claims);
			response.guid = pd.guid;
			response.deviceId = pd.deviceId;
			response.json = results.Count > 0 ? JsonWriter.Serialize(results) : null;
			response.rid = pd.rid;
			response.SetHash();
			return Answer.Json(response, response.freeGifts.Count + " gifts, " + results.Count + " tournament results");
		}

		/// <summary>
		/// Records the gift as claimed by the player (json carries the amount of a progressive win) and
		/// answers a signed GuidResponse naming the gift. A guid registered to another device gets guid "-101".
		/// </summary>
		private Answer ClaimGift(Request r)
		{
			PostData pd = ReadPostData(r);
			if (IsLockedElsewhere(pd.guid, pd.deviceId))
			{
				var locked = new GuidResponse();
				locked.guid = GUID_ON_OTHER_DEVICE;
				return Answer.Json(locked, pd.guid + " is registered to another device");
			}
			if (string.IsNullOrEmpty(pd.giftGuid))
			{
				throw new Rejected(400, "no giftGuid");
			}
			SafeName(pd.guid);

			Dictionary<string, List<string>> claims = LoadClaims();
			if (!claims.TryGetValue(pd.guid, out List<string> claimed))
			{
				claimed = new List<string>();
				claims[pd.guid] = claimed;
			}
			if (!claimed.Contains(pd.giftGuid))
			{
				claimed.Add(pd.giftGuid);
				Save(CLAIMS_FILE, claims);
			}

			string amount = string.IsNullOrEmpty(pd.json) ? "" : " amount " + pd.json;
			return Answer.Json(SignedGuidResponse(pd.giftGuid, true, pd.deviceId, null), pd.guid + " claimed " + pd.giftGuid + amount);
		}
	}
}

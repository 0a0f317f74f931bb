// Stands in for the game's server: the personal promo route. /PersonalPromo/GetPromos answers the promos of
// the data folder's promos.json that are meant for the asking guid, each signed; "0" when none is.
// promos.json: a JSON list of promos, each with the PromoInfo fields (_id, _segmentName, _url (the
// promo bundle, e.g. "promos-2/1/<name>/<name>.2x.android.0.unity3d"), _triggerTime, _retriggerTime,
// _showTime, _priority, _vipLevel, _startDateUTC, _endDateUTC, _sku, _coinAmount, _vipPoints,
// _coinStoreName, _iapPackageData) and "guids": the players it is for (missing or empty: everyone).
using System.Collections.Generic;
using JsonFx.Json;

namespace GameServer
{
	/// <summary>A promo of promos.json: the promo and the players it is for.</summary>
	public class PromoEntry : PromoInfo
	{
		public List<string> guids;
	}

	public partial class Server
	{
		private const string PROMOS_FILE = "promos.json";

		private Answer GetPromos(Request r)
		{
			PostData pd = ReadPostData(r);
			var promos = new List<PromoInfo>();
			foreach (PromoEntry entry in Load(PROMOS_FILE, () => new List<PromoEntry>()))
			{
				if (entry.guids != null && entry.guids.Count > 0 && !entry.guids.Contains(pd.guid))
				{
					continue;
				}
				// The promo alone, without the list of players.
				PromoInfo promo = JsonReader.Deserialize<PromoInfo>(JsonWriter.Serialize(entry));
				promo.rid = 0;
				promo.SetHash();
				promos.Add(promo);
			}
			if (promos.Count == 0)
			{
				return Answer.Text("0", "no promos for " + pd.guid);
			}
			return Answer.Json(promos, promos.Count + " promos for " + pd.guid);
		}
	}
}

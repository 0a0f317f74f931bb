// Stands in for the game's server: the tuning routes. /tuning/data answers the tuning data file that ships
// with the server (data folder: tuning.json, the TuningData fields), stamped for the asking device with
// the server time and a new random seed, signed and encrypted the game's way; /tuning/time answers the
// server's time (the machine's clock moved on by clock.txt, see Server.Now); /tuning/registerGuid registers
// a guid to the asking device.
using System.IO;
using JsonFx.Json;

namespace GameServer
{
	public partial class Server
	{
		private const string TUNING_FILE = "tuning.json";

		/// <summary>
		/// The tuning data as the game checks it: it decrypts to a TuningData whose hash is valid and whose
		/// deviceId is the asking device. "-101" for a guid registered to another device.
		/// </summary>
		private Answer GetTuningData(Request r)
		{
			PostData pd = ReadPostData(r);
			if (IsLockedElsewhere(pd.guid, pd.deviceId))
			{
				return Answer.Text(GUID_ON_OTHER_DEVICE, pd.guid + " is registered to another device");
			}

			TuningData tuning = JsonReader.Deserialize<TuningData>(File.ReadAllText(DataPath(TUNING_FILE)));
			tuning.deviceId = pd.deviceId;
			tuning.serverTime = Now;
			tuning.rng = _random.Next(1, int.MaxValue);
			tuning.rid = pd.rid;
			tuning.SetHash();
			return Answer.Text(SimpleEncryption.Encrypt(JsonWriter.Serialize(tuning)), "for " + pd.deviceId);
		}

		/// <summary>The server's time (UTC), for the asking device and request.</summary>
		private Answer GetServerTime(Request r)
		{
			PostData pd = ReadPostData(r);
			var time = new ServerTime();
			time.dt = Now;
			time.d = pd.deviceId;
			time.rid = pd.rid;
			time.SetHash();
			return Answer.Json(time);
		}

		/// <summary>The asking device takes the guid over; "0".</summary>
		private Answer RegisterGuid(Request r)
		{
			PostData pd = ReadPostData(r);
			RegisterDevice(SafeName(pd.guid), pd.deviceId);
			return Answer.Text("0", pd.guid + " registered to " + pd.deviceId);
		}
	}
}

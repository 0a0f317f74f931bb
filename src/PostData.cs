using System.Text;
using UnityEngine;

/// <summary>
/// The signed form every request to the game's server sends: who asks (guid, device), the request's
/// random id, the request's own fields and the hash over all of them.
/// </summary>
public class PostData : ValidatingMessage
{
	public string guid;
	public string deviceId;
	public string snId;
	public int snType;
	public string giftGuid;
	public string json;
	public string log;
	public string gameVersion;
	public string isError;
	public string forcePromo;
	public string env;

	/// <summary>A request with rid 0, from the current player and device.</summary>
	public PostData() : this(false)
	{
	}

	/// <summary>
	/// newRid gives the request a new random id, which the server's answer must carry back.
	/// </summary>
	public PostData(bool newRid)
	{
		if (DataPersister.instance != null && DataPersister.instance._data != null)
		{
			guid = DataPersister.instance._data.guid;
		}
		deviceId = HelperMethods.DeviceId;
		rid = newRid ? Random.Range(1, int.MaxValue) : 0;
	}

	public override string GetHashMessage()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(guid);
		sb.Append(COMMA);
		sb.Append(deviceId);
		sb.Append(COMMA);
		sb.Append(rid.ToString("d"));
		sb.Append(COMMA);
		sb.Append(snId);
		sb.Append(COMMA);
		sb.Append(snType.ToString("d"));
		sb.Append(COMMA);
		sb.Append(giftGuid);
		sb.Append(COMMA);
		sb.Append(json);
		sb.Append(COMMA);
		sb.Append(log);
		sb.Append(COMMA);
		sb.Append(gameVersion);
		sb.Append(COMMA);
		sb.Append(isError);
		sb.Append(COMMA);
		sb.Append(forcePromo);
		sb.Append(COMMA);
		sb.Append(env);
		return sb.ToString();
	}

	/// <summary>Signs the request and returns the form with every field and the hash.</summary>
	public WWWForm HashMessageAndGetForm()
	{
		SetHash();

		WWWForm form = new WWWForm();
		form.AddField("guid", guid);
		form.AddField("deviceId", deviceId);
		form.AddField("rid", rid);
		form.AddField("snId", snId);
		form.AddField("snType", snType);
		form.AddField("giftGuid", giftGuid);
		form.AddField("json", json);
		form.AddField("log", log);
		form.AddField("gameVersion", gameVersion);
		form.AddField("isError", isError);
		form.AddField("forcePromo", forcePromo);
		form.AddField("env", env);
		form.AddField("hash", hash);
		return form;
	}

	public override string ToString()
	{
		return string.Format("guid={0}, deviceId={1}, rid={2}, snId={3}, snType={4}, giftGuid={5}, json={6}, gameVersion={7}, isError={8}, forcePromo={9}, env={10}, hash={11}",
			guid, deviceId, rid, snId, snType, giftGuid, json, gameVersion, isError, forcePromo, env, hash);
	}
}

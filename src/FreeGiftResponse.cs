/*
 * Holds the server's free-gift reply for a player guid and device, with optional JSON that
 * ParseTournamentUserScore turns into tournament scores. GetHashMessage joins all of this into the
 * text that ValidatingMessage checks.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

public class FreeGiftResponse : ValidatingMessage
{
	public FreeGiftResponse() { }

	public static StringBuilder sb = new StringBuilder();
	public List<FreeGifts> freeGifts;
	public string guid;
	public string deviceId;
	public string json;

	public Dictionary<string, TournamentUserScore> ParseTournamentUserScore()
	{
		if (!string.IsNullOrEmpty(json))
		{
			return HelperMethods.ParseJson<Dictionary<string, TournamentUserScore>>(json);
		}
		return null;
	}

	/// <summary>
	/// The order is guid, deviceId, each gift's own hash text, rid in "d" format, then json only
	/// when it is non-empty. Gifts build their text with FreeGifts' own static builder, so this
	/// builder is not cleared mid-build.
	/// </summary>
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(guid);
		sb.Append(",");
		sb.Append(deviceId);

		if (freeGifts != null)
		{
			for (int i = 0; i < freeGifts.Count; i++)
			{
				sb.Append(",");
				sb.Append(freeGifts[i].GetHashMessage());
			}
		}
		sb.Append(",");
		sb.Append(rid.ToString("d"));

		if (!string.IsNullOrEmpty(json))
		{
			sb.Append(",");
			sb.Append(json);
		}

		return sb.ToString();
	}
}

/*
 * Carries a Facebook request's prize type, quantity and sender id as pipe-separated text.
 * HashAndSerializeToCsv writes it as "prizeType|quantity|senderId|hash" after SetHash, and
 * CreateFromCsv reads it back. Checking the hash is left to ValidatingMessage.ValidateMessage.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using FC;

public class FacebookRequestData : ValidatingMessage
{
	public TreasurePrizeType _prizeType;
	public ulong _quantity;
	public string _senderFbId;

	public FacebookRequestData() { }

	/// <summary>
	/// One builder is shared by every instance and cleared at the start of each GetHashMessage
	/// call.
	/// </summary>
	public static StringBuilder sb = new StringBuilder();

	public override string ToString()
	{
		return string.Format("{0}-{1}", _prizeType, _senderFbId);
	}

	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append((int)_prizeType);
		sb.Append("|");
		sb.Append(_quantity);
		sb.Append("|");
		sb.Append(_senderFbId);
		return sb.ToString();
	}

	/// <summary>
	/// Needs at least four pieces and ignores any extra ones. For example, "3|500|12345|abc" gives
	/// prize 3, quantity 500, sender "12345" and hash "abc". It returns null on too few pieces or a
	/// non-numeric prize or quantity.
	/// </summary>
	public static FacebookRequestData CreateFromCsv(string csv)
	{
		string[] pieces = csv.Split('|');
		if (pieces.Length < 4)
		{
			Debug.LogError("FacebookRequestData.CreateFromCsv: error 1: " + csv);
			return null;
		}

		var frd = new FacebookRequestData();

		int prizeType;
		if (int.TryParse(pieces[0], out prizeType))
		{
			frd._prizeType = (TreasurePrizeType)prizeType;
		}
		else
		{
			Debug.LogError("FacebookRequestData.CreateFromCsv: error 2: " + csv);
			return null;
		}

		if (!ulong.TryParse(pieces[1], out frd._quantity))
		{
			Debug.LogError("FacebookRequestData.CreateFromCsv: error 3: " + csv);
			return null;
		}

		frd._senderFbId = pieces[2];
		frd.hash = pieces[3];
		return frd;
	}

	public string HashAndSerializeToCsv()
	{
		SetHash();
		string csv = string.Format("{0}|{1}", GetHashMessage(), hash);
		// The whole string is capped at 255 characters. Anything longer is logged and replaced by
		// the literal "error".
		if (csv.Length > 255)
		{
			Debug.LogError("FacebookRequestData.HashAndSerializeToCsv: FB only supports 255 chars and we're " + csv.Length + "! " + csv);
			return "error";
		}
		return csv;
	}
}

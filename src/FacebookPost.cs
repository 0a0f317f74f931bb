/*
 * Describes a Facebook post of a treasure prize, filled from the player's persisted identity, and
 * builds the text that ValidatingMessage hashes.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public class FacebookPost : ValidatingMessage
{
	public FacebookPost() {}
	/// <summary>
	/// postGuid joins the player guid with postTime ticks, so it is unique per player only while
	/// post times differ. The first name falls back to the Facebook id when it is empty.
	/// </summary>
	public FacebookPost(TreasurePrizeType prize, ulong prizeAmount, string trackingEvent, DateTime postTime)
	{
		postGuid = DataPersister.instance._data.guid + "_" + postTime.Ticks;
		postDate = postTime;
		prizeId = (int)prize;
		this.prizeAmount = prizeAmount;
		playerFbId = DataPersister.instance._FacebookUserId;
		playerGuid = DataPersister.instance._data.guid;
		playerFN = DataPersister.instance._FirstName;
		if (string.IsNullOrEmpty(playerFN))
		{
			playerFN = playerFbId;
		}
		postTrackingEvent = trackingEvent;
	}

	public string postGuid { get; set; }
	public string playerGuid { get; set; }
	public string playerFbId { get; set; }
	public string playerFN { get; set; }
	public DateTime postDate { get; set; }
	public int prizeId { get; set; }
	public ulong prizeAmount { get; set; }
	public string postTrackingEvent { get; set; }

	public override string ToString()
	{
		return string.Format("postGuid({0}) fbName({1}) fbId({2}) prizeAmt({3:N0}) prizeId({4})", postGuid, playerFN, playerFbId, prizeAmount, prizeId);
	}

	/// <summary>
	/// Covers the player guid, Facebook id, date, prize id, amount and tracking event, but not
	/// postGuid or playerFN, so those two can change without affecting the hash. The field order
	/// and separators must match on whichever side checks the hash.
	/// </summary>
	public override string GetHashMessage()
	{
		var sb = new StringBuilder();
		sb.Append(playerGuid);
		sb.Append("-");
		sb.Append(playerFbId);
		sb.Append(",");
		sb.AppendSpecial(postDate);
		sb.Append("|");
		sb.Append(prizeId);
		sb.Append(",");
		sb.Append(prizeAmount);
		sb.Append(".");
		sb.Append(postTrackingEvent);
		return sb.ToString();
	}
}

/*
 * Represents one gift record. GetHashMessage supplies its part of the FreeGiftResponse hash text.
 * ClaimGiftComplete marks the gift claimed, routes it through FreeGiftManager, and uploads a
 * tracking event when the claim succeeded.
 */
using System;
using UnityEngine;
using System.Text;

public class FreeGifts
{
	public string sku;
	public int realPrizeId;
	public ulong realQuantity;

	public static StringBuilder sb = new StringBuilder();

	/// <summary>
	/// New gifts start stamped with the current UTC time and unclaimed.
	/// </summary>
	public FreeGifts()
	{
		createdDate = DateTime.UtcNow;
		claimed = false;
	}

	public string guid { get; set; }
	public string giftGuid { get; set; }
	public int? versionNumber { get; set; }
	public DateTime createdDate { get; set; }
	public int prizeId { get; set; }
	public ulong quantity { get; set; }
	public string giftDescription { get; set; }
	public bool claimed { get; set; }
	public bool isAdmin { get; set; }
	public bool isTournament { get; set; }
	public bool isProgressive { get; set; }
	public string giftSource { get; set; }
	public string senderFirstName { get; set; }
	public string senderLastName { get; set; }
	public string senderSnId { get; set; }
	public string senderAvatarUrl { get; set; }
	public bool isClientOnly { get; set; }
	public bool bypassGiftLimits { get; set; }

	/// <summary>
	/// Quantity comes before the prize type here, so a gift reads as "prize(500 x Type)".
	/// </summary>
	public override string ToString()
	{
		return string.Format("playerGuid({0}) giftGuid({1}) prize({2} x {3}) admin({4}) tourney({5}) giftSource({6}) desc({7}) claimed({8}) progressive({9})",
			this.guid, this.giftGuid, this.quantity, (TreasurePrizeType)this.prizeId, this.isAdmin, this.isTournament, this.giftSource, this.giftDescription, this.claimed, this.isProgressive);
	}

	/// <summary>
	/// Fields are joined with commas in a fixed order, and a null versionNumber adds nothing
	/// between its commas. isProgressive is added only when true, and the sku, realPrizeId and
	/// realQuantity trio only when sku is non-empty. A gift with those unset therefore yields the
	/// same text as one without the fields.
	/// </summary>
	public string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(guid);
		sb.Append(",");
		sb.Append(giftGuid);
		sb.Append(",");
		sb.Append(versionNumber);
		sb.Append(",");
		sb.AppendSpecial(createdDate);
		sb.Append(",");
		sb.Append(prizeId);
		sb.Append(",");
		sb.Append(quantity);
		sb.Append(",");
		sb.Append(giftDescription);
		sb.Append(",");
		sb.Append(claimed);
		sb.Append(",");
		sb.Append(isAdmin);
		sb.Append(",");
		sb.Append(giftSource);
		if (isProgressive)
		{
			sb.Append(",");
			sb.Append(isProgressive);
		}

		// optional fields
		if (sku.IsNotEmpty())
		{
			sb.Append(",");
			sb.Append(sku);
			sb.Append(",");
			sb.Append(realPrizeId);
			sb.Append(",");
			sb.Append(realQuantity);
		}

		return sb.ToString();
	}

	/// <summary>
	/// Uses the global FreeGiftManager and Brain instances.
	/// </summary>
	public void ClaimGiftComplete(bool claimSuccess)
	{
		FC.Debug.Log(string.Format("FreeGifts.ClaimGiftComplete: {0}, success={1}", giftGuid, claimSuccess));
		ClaimGiftComplete(claimSuccess, FreeGiftManager.instance, Brain.instance);
	}

	/// <summary>
	/// Marking the gift claimed and routing it happen even when claimSuccess is false; only the
	/// tracking upload depends on it. Tournament gifts also go through ClaimTournamentGift before
	/// the client-only or server branch. Server claims send quantity for progressive gifts and 0
	/// otherwise.
	/// </summary>
	public void ClaimGiftComplete(bool claimSuccess, FreeGiftManager freeGiftManager, Brain brain)
	{
		claimed = true;

		if (isTournament)
		{
			freeGiftManager.ClaimTournamentGift(this);
		}

		if (isClientOnly)
		{
			freeGiftManager.RemovePendingClientGift(this);
		}
		else
		{
			brain._pd.claimedGifts.Add(this.giftGuid);
			freeGiftManager.ClaimFreeGiftOnServer(this.giftGuid, isProgressive ? this.quantity : 0);
		}

		if (claimSuccess)
		{
			// Progressive overrides every other source, then admin, then tournament, else
			// "facebook". For example, a gift that is both admin and progressive is tracked as
			// progressive.
			string giftSource = isAdmin ? TrackingEventSub5.admin.ToString() : isTournament ? TrackingEventSub5.tournament.ToString() : "facebook";
			if (isProgressive)
			{
				giftSource = TrackingEventSub5.progressive.ToString();
			}
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
			{
				sub2 = TrackingEventSub2.gift,
				sub3 = ((TreasurePrizeType)prizeId).ToString(),
				sub5 = giftSource,
				sub4 = TrackingEventSub4.client.ToString(),
				sub6 = TrackingEventSub6.claim.ToString(),
				val = this.quantity,
				txt_val = this.giftGuid + ", " + this.giftDescription,
				target_fbId = this.senderSnId,
				cnt = 1,
			}, true);
		}
	}
}

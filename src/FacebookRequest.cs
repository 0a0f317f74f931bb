using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Used to represent SocialRequests sent via Facebook
/// </summary>
public class FacebookRequest
{
	/// <summary>
	/// Create an invalid Facebook Request
	/// This is useful so methods can operate on requests when they don't exist
	/// In that case, the call is just ignored / treated as a no-op
	/// </summary>
	public FacebookRequest() { }

	/// <summary>
	/// Create a new Facebook Request given a json representation
	/// </summary>
	public FacebookRequest(Dictionary<string, object> json)
	{
		isValid = false;

		requestId = json.SafeGet<string>("id");
		if (requestId == null)
		{
			FC.Debug.LogWarning("FacebookRequest: could not parse request id");
			isValid = false;
			return;
		}

		string actionString = json.SafeGet<string>("action_type");
		if (actionString != null)
		{
			actionType = (SocialNetworkActionType)Enum.Parse(typeof(SocialNetworkActionType), UppercaseFirstLetter(actionString));
		}

		var from = json.SafeGet<Dictionary<string, object>>("from");
		if (from != null)
		{
			fromUserName = (from as Dictionary<string, object>)["name"] as string;
			fromUserId = (from as Dictionary<string, object>)["id"] as string;
		}

		message = json.SafeGet<string>("message");

		var time = json.SafeGet<string>("created_time");
		if (!(String.IsNullOrEmpty(time) || !DateTime.TryParse(time, out createdTime)))
		{
			createdTime = createdTime.ToUniversalTime();
		}
		else
		{
			isValid = false;
			FC.Debug.LogWarning("FacebookRequest: not a valid request because date is missing or invalid. " + requestId + ", " + time);
			return;
		}

		data = json.SafeGet<string>("data");
		if (data != null)
		{
			FacebookRequestData frd = FacebookRequestData.CreateFromCsv(data);
			if (frd == null)
			{
				FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed to parse. " + requestId + ", " + data);
			}
			else if (!frd.ValidateMessage(0))
			{
                #if !SPEEDTEST
                FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed security check. " + requestId + ", " + data);
                #endif
			}
			else if (frd._senderFbId != fromUserId)
			{
				FC.Debug.LogWarning("FacebookRequest: not a valid request because request sender id's dont match. " + fromUserId + ", " + data);
			}
			else
			{
				isValid = true;
				this.prizeType = frd._prizeType;
				this.quantity = frd._quantity;
			}
		}
		else
		{
			FC.Debug.LogWarning("FacebookRequest: not a valid request because data is missing. " + requestId);
		}
	}

	#region Properties

	public SocialNetworkActionType actionType;
	public TreasurePrizeType prizeType;
	public ulong quantity;
	public string fromUserName;
	public string fromUserId;
	public string requestId;
	public string objectId;
	public string message; // extra text
	public string data;
	public DateTime createdTime;
	public bool isValid;
	public bool dummyGift;
	#endregion

	public string prizeName
	{
		get
		{
			switch (prizeType)
			{
				case TreasurePrizeType.CoinVariableAmount:
					{
						return string.Format("gold x{0}", quantity);
					}
				default:
					{
						return this.prizeType.ToString();
					}
			}
		}
	}

	private string UppercaseFirstLetter(string str)
	{
		if (string.IsNullOrEmpty(str))
		{
			return string.Empty;
		}
		return string.Format("{0}{1}", (char.ToUpper(str[0])), str.Substring(1));
	}

	public override string ToString()
	{
		return string.Format("Request <{0}> of type {1} from {2} : {3} with data: {4}", requestId, this.actionType.ToString(), this.fromUserName, this.message, this.data);
	}

	public void ClaimGiftComplete(bool claimSuccess, TreasurePrizeType prizeId)
	{
		FC.Debug.Log(string.Format("FacebookRequest.ClaimGiftComplete: reqId({0}) success({1})", requestId, claimSuccess));
		if (claimSuccess)
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
			{
				sub2 = TrackingEventSub2.gift,
				sub3 = prizeId.ToString(),
				sub5 = TrackingEventSub5.facebook.ToString(),
				sub4 = TrackingEventSub4.client.ToString(),
				sub6 = TrackingEventSub6.claim.ToString(),
				val = quantity,
				cnt = 1,
				txt_val = this.message,
				target_fbId = this.fromUserId,
				fb_req_id = this.requestId,
				playerFbId = DataPersister.instance._FacebookUserId,
			}, true);
		}
	}
}

/*
 * Represents a friend request from a sender guid to a receiver, with user data, a request type and
 * a creation date, and builds the hash text for ValidatingMessage.
 */
using System;
using System.Linq;
using System.Text;



public class FriendRequest : ValidatingMessage
{
    public FriendRequest()
    {

    }
    public static StringBuilder sb = new StringBuilder();
    public string senderGuid { get; set; }
    public string receiverIpOrId { get; set; }
    public string userData { get; set; }
    public int friendRequestType { get; set; }
    public DateTime createdDate { get; set; }

    /// <summary>
    /// Joins the five fields with commas in this order, formatting the date through AppendSpecial,
    /// and reuses the shared static builder.
    /// </summary>
    public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(senderGuid);
		sb.Append(",");
		sb.Append(receiverIpOrId);
		sb.Append(",");
		sb.Append(userData);
		sb.Append(",");
		sb.Append(friendRequestType);
		sb.Append(",");
		sb.AppendSpecial(createdDate);

		return sb.ToString();
	}
}

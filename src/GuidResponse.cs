/*
 * Server reply giving a player guid, a data flag, a device id, a date and optional persisted-data
 * JSON, hashed through ValidatingMessage.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public class GuidResponse : ValidatingMessage
{
	public GuidResponse() { }
	public static StringBuilder sb = new StringBuilder();
	public string guid;
	public bool hasData;
	public string deviceId;
	public string pdJson;
	public DateTime date;

	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(guid);
		sb.Append(",");
		sb.Append(hasData);
		sb.Append(",");
		sb.Append(deviceId);
		sb.Append(",");
		sb.AppendSpecial(date);
		// pdJson, with its comma, is added only when non-empty, so a reply without it hashes as
		// guid,hasData,deviceId,date.
		if(pdJson.IsNotEmpty())
		{
			sb.Append(",");
			sb.Append(pdJson);
		}
		return sb.ToString();
	}
}

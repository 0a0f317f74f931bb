using System;
using System.Collections.Generic;
using JsonFx.Json;
using Xunit;

/// <summary>The signed messages the server sends: checked with their hash, and carried encrypted.</summary>
public class MessageTests
{
	[Fact]
	public void ServerMessageValidatesWithItsHashAndFailsWhenAltered()
	{
		var sent = new GuidResponse { rid = 7, guid = "guid-1", hasData = true, deviceId = "device-1", pdJson = "{\"numCoins\":5}", date = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc) };
		sent.SetHash();
		string json = JsonWriter.Serialize(sent);

		Assert.True(HelperMethods.ParseJson<GuidResponse>(json).ValidateMessage(7));
		// an answer to another request, or one changed on the way
		Assert.False(HelperMethods.ParseJson<GuidResponse>(json).ValidateMessage(8));
		Assert.False(HelperMethods.ParseJson<GuidResponse>(json.Replace("guid-1", "guid-2")).ValidateMessage(7));
	}

	[Fact]
	public void EncryptedMessageDecryptsToTheSignedMessage()
	{
		var sent = new TuningData
		{
			xpLevels = "0,0\n1,100", betAmounts = "1-9:100,200", levelCap = 50, xpPowerMod = 0.35f, rng = 42,
			serverTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc),
			vipNames = new List<string> { "Bronze", "Émeraude" },
		};
		sent.SetHash();

		// as RemoteSaves reads the tuning the server sends
		TuningData got = EncryptedMessage.DecryptMessage<TuningData>(SimpleEncryption.Encrypt(JsonWriter.Serialize(sent)), false);

		Assert.True(got.ValidateMessage(0));
		Assert.Equal(sent.betAmounts, got.betAmounts);
		Assert.Equal(sent.vipNames, got.vipNames);
	}
}

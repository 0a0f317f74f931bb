/// <summary>
/// A signed message that travels encrypted: SimpleEncryption over Base64 around the JSON of the
/// message.
/// </summary>
public abstract class EncryptedMessage : ValidatingMessage
{
	/// <summary>
	/// The message the encrypted text holds, or null when it does not decrypt or parse. utf8 says
	/// how the decrypted bytes are read (UTF-8, or the two-byte form SimpleEncryption.Encrypt
	/// writes).
	/// </summary>
	public static T DecryptMessage<T>(string text, bool utf8) where T : EncryptedMessage
	{
		string json = SimpleEncryption.Decrypt(text, utf8);
		if (json == null)
		{
			return null;
		}
		return HelperMethods.ParseJson<T>(json);
	}
}

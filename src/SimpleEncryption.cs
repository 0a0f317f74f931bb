using System;
using System.Text;

/// <summary>
/// Repeating-key XOR. Applying the same key bytes again restores the input, so Decrypt reverses
/// Encrypt.
/// </summary>
public static class SimpleEncryption
{
	private static string password1 = "YOUR_KEY_PART_1";
    private static string password2 = "YOUR_KEY_PART_2";
    private static string password3 = "YOUR_KEY_PART_3";
	
	private static byte[] binaryPassword;
	private static int passwordLength;

	public const int numPrimes = 95;
	public static int[] primes = {467, 271, 257, 293, 499, 193, 223, 53, 461, 17, 149, 373, 137, 251, 41, 409, 19, 263, 103, 233, 163, 439, 433, 11, 443, 463, 47, 5, 29, 31, 431, 101, 307, 179, 383, 73, 83, 127, 67, 71, 43, 241, 487, 13, 277, 23, 347, 139, 181, 479, 311, 199, 283, 79, 331, 197, 349, 61, 59, 3, 113, 211, 239, 131, 227, 151, 379, 167, 313, 229, 389, 421, 281, 89, 401, 269, 367, 491, 157, 2, 317, 7, 457, 37, 359, 337, 109, 353, 449, 191, 97, 173, 419, 107, 397 };

    /// <summary>
    /// The key has password1's length, and the other parts repeat cyclically over it. For example,
    /// with password2 four bytes long, key byte 5 is mixed with pass2[1].
    /// </summary>
    static SimpleEncryption()
    {
        binaryPassword = HelperMethods.GetBytes(password1);
        byte[] pass2 = HelperMethods.GetBytes(password2);
		byte[] pass3 = HelperMethods.GetBytes(password3);
        
        // XOR it all together
        for (int a = 0; a < binaryPassword.Length; a++)
        {
	        binaryPassword[a] ^= pass2[a % pass2.Length];
			binaryPassword[a] ^= pass3[a % pass3.Length];
        }

        passwordLength = binaryPassword.Length;
    }

	/// <summary>
	/// Encrypts a string using the simple encryption and returns a byte array.
	/// </summary>
	/// <returns>The encrypted byte array.</returns>
	/// <param name="input">String to encrypt.</param>
    public static byte[] EncryptBytes(string input)
	{
	    // Output has the same length as the encoded input. Byte b uses key byte b %
	    // passwordLength, so with a 15-byte key, byte 17 uses key byte 2.
	    byte[] output = HelperMethods.GetBytes(input);

		for (int b = 0; b < output.Length; b++)
        {
            output[b] ^= binaryPassword[b % passwordLength];
        }
        return output;
	}

	/// <summary>
	/// Encrypts a string using the simple encryption and returns a Base64 encoded string.
	/// </summary>
	/// <returns>String from the encrypted byte array.</returns>
	/// <param name="input">String to encrypt.</param>
	public static string Encrypt(string input)
	{
		byte[] output = HelperMethods.GetBytes(input);

		for (int b = 0; b < output.Length; b++)
		{
			output[b] ^= binaryPassword[b % passwordLength];
		}
		// Same bytes as EncryptBytes, returned as Base64.
		return HelperMethods.ToBase64(output);
	}

	/// <summary>
	/// Decrypts a Base64 encoded string that was encrypted using the simple encryption
	/// </summary>
	/// <returns>String from the decrypted byte array.</returns>
	/// <param name="input">String to decrypt.</param>
    public static string Decrypt(string input, bool utf8=false)
    {
		// Null passes through unchanged, and invalid Base64 is logged and returns null.
		if (input == null)
		{
			return input;
		}
        byte[] data = HelperMethods.Base64DecodeIntoBytes(input);
		if (data == null)
		{
			ZENLANIX.Debug.LogError("Decrypt failed because base64 decode failed. "+input);
			return null;
		}
        for (int b = 0; b < data.Length; b++)
        {
            data[b] ^= binaryPassword[b % passwordLength];
        }
		// utf8 must match how the plaintext was turned into bytes before encryption, or the text
		// comes out garbled.
		if (utf8)
		{
			return HelperMethods.GetStringUtf8(data);
		}
		else
		{
			return HelperMethods.GetString(data);
		}
    }
}

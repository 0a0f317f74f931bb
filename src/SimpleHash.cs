using UnityEngine;
 
public static class SimpleHash
{
    private static ISeededHashAlgorithm instance;
 	private static uint seed1;
	private static uint seed2;
	
    // Constructors
    static SimpleHash()
    {
        // We are creating this using inline bit converter to remove dependency on IL2CPP stripping in byte order conversion
        instance = new MurmurHash2InlineBitConverter();

        // Seeds: http://www.random.org/cgi-bin/randbyte?nbytes=4&format=d
        seed1 = (uint)1616289077;
        // Changing either seed changes every hash produced.
        seed2 = (uint)2007798261;
    }
 
    // Static methods
    public static string Hash(byte[] data)
    {
        // The two decimal strings are joined before Base64, so output length varies with digit
        // count.
        return HelperMethods.Base64Encode(instance.Hash(data, seed1).ToString() + instance.Hash(data, seed2).ToString());
    }
	
	public static uint GetHashCode(byte[] data)
	{
		return instance.Hash(data, seed1) + instance.Hash(data, seed2);
	}
}

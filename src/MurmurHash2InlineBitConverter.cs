/// <summary>
/// Computes a 32-bit MurmurHash2-style hash of a byte array. Each four-byte block is mixed with the
/// multiplier and shift constants, then any leftover bytes are folded in. A final run of shifts and
/// multiplies spreads the bits across the result. The one-argument overload passes a fixed default
/// seed to the seeded overload.
/// </summary>
public class MurmurHash2InlineBitConverter : IHashAlgorithm,ISeededHashAlgorithm
{
    #region Constants

    private const uint m = 1540483477;

    private const int r = 24;

    #endregion // Constants

    #region Ctors and/or Dtors

    public MurmurHash2InlineBitConverter()
    {
    }

    #endregion // Ctors and/or Dtors

    #region ISeededHashAlgorithm Members

    public uint Hash(byte[] data)
    {
        return Hash(
            data,
            3314489979);
    }

    public uint Hash(
        byte[] data,
        uint seed)
    {
        int remaining = (int)data.Length;
		// Empty input returns 0 for every seed and skips the final mix; a null array throws when
		// Length is read.
		if (remaining == 0)
		{
			return 0;
		}
        uint hash = seed ^ ((uint)remaining);
        int index = 0;
        while (remaining >= 4)
        {
            // The bytes are assembled little-endian in code, so the hash does not depend on the
            // platform's byte order.
            uint k = (uint)((data[index++] | (data[index++] << 8) | (data[index++] << 16) | (data[index++] << 24)));

            k *= m;
            k ^= k >> r;
            k *= m;

            hash *= m;
            hash ^= k;
            remaining -= 4;
        }

        // One to three tail bytes can remain; for example, a 7-byte array mixes one block, then
        // case 3 reads indices 4, 5 and 6.
        switch (remaining) {
            
            case 3:
                hash ^= (ushort)(data[index++] | (data[index++] << 8));
                hash ^= ((uint)data[index]) << 16;
                hash *= m;
                break;

            case 2:
                hash ^= (ushort)(data[index++] | (data[index] << 8));
                hash *= m;
                break;

            case 1:
                hash ^= data[index];
                hash *= m;
                break;
            default:
                break;
        }


        hash ^= hash >> 13;
        hash *= m;
        hash ^= hash >> 15;

        return hash;
    }

    #endregion
}

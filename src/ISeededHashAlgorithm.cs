/// <summary>
/// A hash algorithm that takes a seed.
/// </summary>
public interface ISeededHashAlgorithm : IHashAlgorithm {
	/// <summary>
	/// The unseeded Hash(byte[]) is inherited too, so implementers must provide both overloads.
	/// </summary>
	uint Hash(byte[] data, uint seed);
}

/// <summary>
/// Defines the basic API for a hashing algorithm.
/// </summary>
public interface IHashAlgorithm {
	/// <summary>
	/// The result has only 32 bits, so different inputs can collide; equal hashes don't prove equal
	/// data.
	/// </summary>
	uint Hash(byte[] data);
}

using System;
/// <summary>
/// Each value is a distinct power of two, so flags combine with bitwise OR; AssetBundle |
/// SpritePacking | CacheToMemory is 1 + 4 + 32 = 37.
/// </summary>
[Flags]
public enum DownloadFlags {
	/// <summary>
	/// Zero sets no bit, so test for it with equality; HasFlag(None) is true for every value.
	/// </summary>
	None = 0,
	/// <summary>
	/// The specified file is an AssetBundle and should be treated as such.
	/// </summary>
	AssetBundle = 1,
	/// <summary>
	/// The specified file is a Texture and it is the caller's responsibility to apply it.
	/// </summary>
	Texture = 2,
	/// <summary>
	/// Only valid when specified with AssetBundle. This will cause Downloader to attempt texture-packing of 2D AssetBundles.
	/// </summary>
	SpritePacking = 4,
	/// <summary>
	/// The <param name="fileName"/> parameter refers to the full path of the file to download. Invalid in the WebPlayer.
	/// </summary>
	External = 8,
	/// <summary>
	/// Cache the download result to disk. iOS progressive disables this behavior. This feature also requires a non-zero versionNumber parameter.
	/// </summary>
	CacheToDisk = 16,
	/// <summary>
	/// Cache the download result to memory. This is useful to avoid processing on the same file multiple times.
	/// </summary>
	CacheToMemory = 32,
	/// <summary>
	/// This ensures that only one HTTP request is active at a time. By default, the Downloader can process multiple concurrent requests, but in cases where server load is a concern, it may be less error-prone to simply process one at a time.
	/// </summary>
	DownloadOneAtATime = 64,
	/// <summary>
	/// [iOS Only] Denotes a file as promotional content to be downloaded in the background.
	/// </summary>
	Promo = 128,
	/// <summary>
	/// [iOS Only] Denotes a file that should have a <i>skip_backup</i> attribute applied at all times. Files with this attribute will not be backed up by iCloud. If the file already exists, the downloader will set the <i>skip_backup</i> attribute.
	/// </summary>
	Theme = 256,
}

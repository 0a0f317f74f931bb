/*
 * Builds the relative paths of asset bundle files from a manifest that maps bundle names to CRC
 * strings. A static constructor fills the map once with ReadLocalManifest, so lookups can run at
 * any time, and calling ReadLocalManifest again rebuilds it from scratch. In play mode the
 * manifest comes from a Resources text asset; in the editor it is read straight from the file
 * under Assets/Resources. GetAssetBundleFileName looks up the CRC and passes it to the overload
 * that formats the path.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Debug = FC.Debug;

public static class AssetBundleUtility
{
	public const string ASSET_BUNDLE_FOLDER_NAME = "bundles-2";
	public const string PROMO_BUNDLE_VERSION = "1";
	public const int PROMO_BUNDLE_VERSION_INT = 1;
	public const string ASSET_BUNDLE_FOLDER_NAME_PROMOS_ROOT = "promos-2";
	public const string ASSET_BUNDLE_FOLDER_NAME_PROMOS = ASSET_BUNDLE_FOLDER_NAME_PROMOS_ROOT + "/" + PROMO_BUNDLE_VERSION;

    /// <summary>
    /// Editor-only absolute path of the manifest, keyed by platform; play mode loads the same name
    /// through Resources instead.
    /// </summary>
    static private string Filename
    {
        get { return string.Format("{0}/Resources/assetBundleManifest.{1}.txt", Application.dataPath, HelperMethods.Platform); }
    }

	/// <summary>
	/// Bundle name to CRC string; key form differs between play mode (name only) and editor
	/// (name.platform).
	/// </summary>
	static private Dictionary<string,string> _assetBundleMap;

	static AssetBundleUtility()
	{
		ReadLocalManifest();
	}

	public static void ReadLocalManifest()
	{
		// A new dictionary is made before any early return, so a missing manifest leaves an empty
		// map rather than stale entries.
		_assetBundleMap = new Dictionary<string, string>();
		
		string[] lines = null;
		if (Application.isPlaying)
		{
			//get from the Resources...
			string filename = string.Format("assetBundleManifest.{0}", HelperMethods.Platform);
			TextAsset textAsset = Resources.Load<TextAsset>(filename);
			if (textAsset != null)
			{
				lines = textAsset.text.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
			}
			else
			{
				return;
			}
		}
		else
		{
			lines = File.ReadAllLines(Filename); //used for editor tools, and such...
        }

		foreach (string line in lines)
		{
			if (line.IsEmpty())
			{
				continue;
			}
			
			// Each line must have at least three dot-separated fields, or indexing throws; a
			// repeated key makes Add throw.
			string[] split = line.Split('.');
			string bundleName = null;
			if (Application.isPlaying)
			{
				bundleName = split[0];
			}
			else
			{
				bundleName = string.Format("{0}.{1}", split[0], split[1]);//bundlename must contain platform
			}
			// The third field is always the CRC, whatever key form is used.
			string crc = split[2];
			_assetBundleMap.Add(bundleName, crc);
		}
	}

	public static string GetAssetBundleFileName(string bundleName)
	{
		string crc = null;
		// Missing entries still produce a usable path; e.g. "ui" on platform P gives
		// "bundles-2/ui/ui.2x.P.CrcError.unity3d".
		if (_assetBundleMap == null || !_assetBundleMap.TryGetValue(bundleName, out crc))
		{
			Debug.LogWarningFormat("AssetBundleUtility.GetAssetBundleFileName: '{0}' not found in bundle manifest. If running without asset bundles, this is acceptable.", bundleName);

            crc = "CrcError";
		}

		return GetAssetBundleFileName(bundleName, crc, HelperMethods.Platform);
	}

	public static string GetAssetBundleFileName(string bundleName, string crc, string platform
	                                            , bool isPromo = false, string resolution = "2x")
	{
		// Promo paths use a fixed "0" in place of the CRC, e.g. "promos-2/1/ui/ui.2x.P.0.unity3d".
		if (isPromo) crc = "0";
		return string.Format("{0}/{1}/{1}.{2}.{3}.{4}.unity3d", isPromo ? ASSET_BUNDLE_FOLDER_NAME_PROMOS : ASSET_BUNDLE_FOLDER_NAME, bundleName, resolution, platform, crc);
	}

	public static string GetAssetBundleFolder(string bundleName, bool isPromo = false)
	{
		return string.Format("{0}/{1}", (isPromo ? ASSET_BUNDLE_FOLDER_NAME_PROMOS : ASSET_BUNDLE_FOLDER_NAME), bundleName);
	}
}

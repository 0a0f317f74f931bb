using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The static methods go through Instance, which is the last manager constructed, so one must exist
/// before they are called.
/// </summary>
public sealed class AssetBundleManager
{
	public static AssetBundleManager Instance = null;
	
	public AssetBundleManager()
	{
		_assetBundles = new List<AssetBundle>();
		Instance = this;
	}

	public static void addBundle(AssetBundle bundle)
	{
		// Duplicate adds are ignored, so each bundle is listed once.
		if (!Instance._assetBundles.Contains(bundle)) {
			Instance._assetBundles.Add (bundle);
		}

		ZENLANIX.Debug.Log(string.Format("AssetBundleManager: now have {0} loaded bundles.", Instance._assetBundles.Count));
	}

	public static void removeBundle(AssetBundle bundle)
	{
		Instance._assetBundles.Remove (bundle);
	}

	public static void removeAllBundles()
	{
		for (int i = 0; i < Instance._assetBundles.Count; i++) {
			if (Instance._assetBundles[i] != null)
			{
				// Unload(true) also destroys objects already loaded from the bundle. Destroyed
				// entries are skipped.
				Instance._assetBundles[i].Unload(true);
			}
		}
		Instance._assetBundles.Clear ();
		UiManager.instance.UnloadAssets (0, true);
	}
	
	public string GetBundleNames()
	{
		// Destroyed bundles are dropped first, so the loop can read mainAsset and name without a
		// null check.
		_assetBundles.RemoveAll(bundle => bundle == null);
		StringBuilder name = new StringBuilder();
		for(int i = 0, max = _assetBundles.Count; i < max; i++) 
		{
			AssetBundle bundle = _assetBundles[i];
			name.Append(bundle.mainAsset != null ? bundle.mainAsset.name : bundle.name);
			if(i < max - 1)
			{
				name.Append(", ");
			}
		}
		return name.ToString();
	}
	
	public T getTk2dResourceForGuid<T>(string path) where T : UnityEngine.Object
	{
		System.Type tk2dType = typeof(tk2dResource);
		for(int i = 0; i < _assetBundles.Count; i++)
		{
			AssetBundle bundle = _assetBundles[i];
			if (bundle == null)
			{
				_assetBundles.RemoveAt (i);
				// Removal shifts later entries down, so the scan restarts at index 0 after the
				// increment.
				i = -1;
				continue;
			}
			// The first bundle in list order that has a non-null reference wins. A null reference
			// is logged and the search goes on.
			tk2dResource tk2dResObj = bundle.LoadAsset(path, tk2dType) as tk2dResource;
			if(tk2dResObj != null)
			{
				if(tk2dResObj.objectReference == null) 
				{
					ZENLANIX.Debug.LogError("resource has a null object reference: "+path);					
				}
				else
				{
			        return (tk2dResObj.objectReference) as T;
				}
			}
		}

		return null;
	}

	private List<AssetBundle>_assetBundles;
}

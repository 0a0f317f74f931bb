/*
 * Debug helper that downloads a promo from PromoURL, when the component starts if LoadOnStart is
 * set and whenever LoadOnKey is pressed. The download goes through DownloadManager in two callback
 * steps: success loads the asset bundle, and the loaded bundle is passed to PromoManager.AddPromo.
 */
using UnityEngine;

using System;

public class PromoDownloaderTest : MonoBehaviour {

	public string PromoURL = String.Empty;
	public int Version;
	public bool LoadOnStart;
	public KeyCode LoadOnKey = KeyCode.P;
	// Use this for initialization
	void Start () {
		if ( LoadOnStart ) {
            DownloadPromo();
        }
	}
	
	// Update is called once per frame
	void Update () {
		if ( Input.GetKeyDown( LoadOnKey ) ) {
            DownloadPromo();
        }
	}
	
	void DownloadPromo ()
	{
		DownloadRequestCallbackGroup callbackGroup = new DownloadRequestCallbackGroup();
		callbackGroup._successCb = OnPromoDownloaded;
		callbackGroup._assetBundleLoadedCb = OnBundleLoaded;
		DownloadManager.instance.DownloadPromo( PromoURL, DownloadRequestSource.Promo, callbackGroup);
		
	}

	public bool OnPromoDownloaded( DownloadRequest request )
	{
		ZENLANIX.Debug.Log ("Attempted to downloaded promo " + request + " with path " + request._path);
		// Loading the bundle here leads to OnBundleLoaded once it is ready. This callback always
		// returns true.
		request.LoadAssetBundle( DownloadRequestSource.Promo );
		return true;
	}

	public void OnBundleLoaded( DownloadRequest request )
	{
		//go to promo manager to add
		PromoManager.instance.AddPromo( request._assetBundle, null, null, null );
		// Unload(false) releases the bundle after AddPromo has used it, but objects already loaded
		// from it stay alive.
		request._assetBundle.Unload (false);
	}
}

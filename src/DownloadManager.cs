using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Fetches the files the game does not ship with (theme bundles and pictures from the game's
/// content host, promo bundles from the promo's address) one at a time, and keeps them on disk under
/// Application.persistentDataPath, in the folders AssetBundleUtility names. A file already on disk
/// is not fetched again. Requesters hear of progress, success and errors through their
/// DownloadRequestCallbackGroup, always on a later frame than the request.
/// </summary>
public class DownloadManager : MonoBehaviour
{
	public static DownloadManager instance;

	/// <summary>Requests waiting for their turn.</summary>
	public Queue<DownloadRequest> _queue = new Queue<DownloadRequest>();
	/// <summary>Every request known, by its path under the download folder.</summary>
	public Dictionary<string, DownloadRequest> _downloads = new Dictionary<string, DownloadRequest>();
	/// <summary>The request being fetched now.</summary>
	public DownloadRequest _currentDownload;

	// the cleanup after the last bundle unload, which a bundle load waits for
	private static AsyncOperation _unloadOperation;

	private void Awake()
	{
		instance = this;
	}

	private static string DownloadRoot
	{
		get { return Application.persistentDataPath; }
	}

	private static string LocalPath(string relativePath)
	{
		return Path.Combine(DownloadRoot, relativePath);
	}

	#region Requests
	/// <summary>
	/// A theme's bundle, from the content host (bundle names are the theme id in lower case).
	/// </summary>
	public DownloadRequest DownloadTheme(string themeId, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks)
	{
		string relativePath = ThemeBundlePath(themeId);
		DownloadRequest request = Download(RemoteSaves.VERSION_HOST + "/" + relativePath, relativePath, source, callbacks);
		request._theme = themeId;
		return request;
	}

	public bool IsThemeDownloaded(string themeId)
	{
		return File.Exists(LocalPath(ThemeBundlePath(themeId)));
	}

	private static string ThemeBundlePath(string themeId)
	{
		return AssetBundleUtility.GetAssetBundleFileName(themeId.ToLowerInvariant());
	}

	/// <summary>
	/// A promo's bundle from its address (an address without a host is on the content host), kept
	/// in the promo folder under its file name.
	/// </summary>
	public DownloadRequest DownloadPromo(string url, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks)
	{
		Uri uri;
		if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
		{
			uri = new Uri(RemoteSaves.VERSION_HOST + "/" + url.TrimStart('/'));
		}
		string relativePath = AssetBundleUtility.ASSET_BUNDLE_FOLDER_NAME_PROMOS + "/" + Path.GetFileName(uri.AbsolutePath);
		return Download(uri.ToString(), relativePath, source, callbacks);
	}

	/// <summary>
	/// Any file on the content host, kept on disk under the same path.
	/// </summary>
	public DownloadRequest DownloadFile(string relativePath, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks)
	{
		relativePath = relativePath.TrimStart('/');
		return Download(RemoteSaves.VERSION_HOST + "/" + relativePath, relativePath, source, callbacks);
	}

	/// <summary>
	/// One request per file: a new requester joins the request for the file, and a file already
	/// fetched is reported again (on its turn) to the requesters waiting for it.
	/// </summary>
	private DownloadRequest Download(string url, string relativePath, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks)
	{
		DownloadRequest request;
		if (!_downloads.TryGetValue(relativePath, out request))
		{
			request = new DownloadRequest(url, relativePath, LocalPath(relativePath));
			_downloads.Add(relativePath, request);
		}
		request.AddCallbacks(source, callbacks);

		if (!request._queued && request != _currentDownload)
		{
			request._queued = true;
			_queue.Enqueue(request);
		}
		return request;
	}

	private void Update()
	{
		if (_currentDownload == null && _queue.Count > 0)
		{
			DownloadRequest request = _queue.Dequeue();
			request._queued = false;
			_currentDownload = request;
			StartCoroutine(DownloadCor(request));
		}
	}

	private IEnumerator DownloadCor(DownloadRequest request)
	{
		if (File.Exists(request._path))
		{
			yield return null;
		}
		else
		{
			FC.Debug.Log("DownloadManager: fetching " + request._url);
			WWW www = new WWW(request._url);
			int lastStatus = -1;
			while (!www.isDone)
			{
				int status = Mathf.RoundToInt(www.progress * 100f);
				if (status != lastStatus)
				{
					lastStatus = status;
					request.ReportStatus(status);
				}
				yield return null;
			}

			if (!string.IsNullOrEmpty(www.error))
			{
				FC.Debug.LogError("DownloadManager: could not fetch " + request._url + ": " + www.error);
				_downloads.Remove(request._relativePath);
				_currentDownload = null;
				request.ReportError(www.error);
				yield break;
			}

			Directory.CreateDirectory(Path.GetDirectoryName(request._path));
			File.WriteAllBytes(request._path, www.bytes);
			FC.Debug.Log("DownloadManager: saved " + request._path + " (" + www.bytes.Length + " bytes)");
		}

		_currentDownload = null;
		request.ReportStatus(100);
		request.ReportSuccess();
	}

	/// <summary>
	/// Drops a request and its file (a file that turned out broken is fetched again next time).
	/// </summary>
	public void Forget(DownloadRequest request)
	{
		_downloads.Remove(request._relativePath);
		if (File.Exists(request._path))
		{
			File.Delete(request._path);
		}
		request._complete = false;
	}
	#endregion

	#region Disk
	/// <summary>
	/// Deletes everything under a folder of the download folder (all of it for an empty path) and
	/// forgets the requests for those files.
	/// </summary>
	public void DeleteDirectory(string relativePath)
	{
		string path = string.IsNullOrEmpty(relativePath) ? DownloadRoot : LocalPath(relativePath);
		FC.Debug.Log("DownloadManager.DeleteDirectory: " + path);
		if (Directory.Exists(path))
		{
			foreach (string file in Directory.GetFiles(path))
			{
				File.Delete(file);
			}
			foreach (string dir in Directory.GetDirectories(path))
			{
				Directory.Delete(dir, true);
			}
		}

		List<string> gone = new List<string>();
		foreach (KeyValuePair<string, DownloadRequest> kvp in _downloads)
		{
			if (string.IsNullOrEmpty(relativePath) || kvp.Key.StartsWith(relativePath.TrimEnd('/') + "/"))
			{
				gone.Add(kvp.Key);
			}
		}
		foreach (string key in gone)
		{
			_downloads[key]._complete = false;
			_downloads.Remove(key);
		}
	}

	/// <summary>
	/// Deletes the downloaded promo bundles (all promo versions).
	/// </summary>
	public void DeletePromoFolder()
	{
		DeleteDirectory(AssetBundleUtility.ASSET_BUNDLE_FOLDER_NAME_PROMOS_ROOT);
	}
	#endregion

	#region Bundles
	/// <summary>
	/// Unloads a bundle no one uses (keeping the objects made from it) and frees what it left behind.
	/// </summary>
	public static void UnloadAssetBundle(AssetBundle bundle)
	{
		if (AssetBundleManager.Instance != null)
		{
			AssetBundleManager.removeBundle(bundle);
		}
		bundle.Unload(false);
		_unloadOperation = Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Waits until the last bundle unload has been cleaned up, so a bundle is not loaded twice.
	/// </summary>
	public static IEnumerator WaitForAssetBundleUnloaded()
	{
		while (_unloadOperation != null && !_unloadOperation.isDone)
		{
			yield return null;
		}
		_unloadOperation = null;
	}
	#endregion
}

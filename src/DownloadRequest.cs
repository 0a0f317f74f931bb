using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One file fetched by DownloadManager (a theme or promo bundle, or a picture) and kept on disk.
/// Each requester registers a callback group under its source. Once the file is on disk, the
/// groups waiting for it hear success; a source that wants the bundle calls LoadAssetBundle, and
/// DoneWithAssetBundle when it no longer needs it: the bundle is unloaded when no source uses it.
/// </summary>
public class DownloadRequest
{
	/// <summary>The theme id, for a theme bundle.</summary>
	public string _theme;
	/// <summary>Where the file is fetched from.</summary>
	public string _url;
	/// <summary>The file's path under the download folder (its key in DownloadManager._downloads).</summary>
	public string _relativePath;
	/// <summary>The file's name.</summary>
	public string _filename;
	/// <summary>The file's full path on disk.</summary>
	public string _path;
	/// <summary>True once the file is on disk.</summary>
	public bool _complete;
	/// <summary>The last download error, or null.</summary>
	public string _error;
	/// <summary>Download progress, 0 to 100.</summary>
	public int _progress;
	/// <summary>The loaded bundle, while a source uses it.</summary>
	public AssetBundle _assetBundle;

	/// <summary>Waiting in DownloadManager's queue.</summary>
	public bool _queued;

	private class Registration
	{
		public DownloadRequestSource _source;
		public DownloadRequestCallbackGroup _callbacks;
		public bool _waiting;   // to hear the next success or error
	}

	private readonly List<Registration> _registrations = new List<Registration>();
	private readonly HashSet<DownloadRequestSource> _bundleUsers = new HashSet<DownloadRequestSource>();

	public DownloadRequest(string url, string relativePath, string path)
	{
		_url = url;
		_relativePath = relativePath;
		_filename = System.IO.Path.GetFileName(relativePath);
		_path = path;
	}

	/// <summary>
	/// Registers a requester (once per source and requester: a requester asking again with a new group
	/// of the same callbacks replaces its old group); it waits to hear the next success or error.
	/// </summary>
	public void AddCallbacks(DownloadRequestSource source, DownloadRequestCallbackGroup callbacks)
	{
		Registration registration = _registrations.Find(r => r._source == source && (r._callbacks == callbacks
			|| (callbacks._successCb != null && Equals(r._callbacks._successCb, callbacks._successCb))));
		if (registration == null)
		{
			registration = new Registration { _source = source };
			_registrations.Add(registration);
		}
		registration._callbacks = callbacks;
		registration._waiting = true;
	}

	#region Reports from DownloadManager
	public void ReportStatus(int progress)
	{
		_progress = progress;
		foreach (Registration registration in _registrations.ToArray())
		{
			if (registration._waiting && registration._callbacks._statusCb != null)
			{
				registration._callbacks._statusCb(progress);
			}
		}
	}

	/// <summary>
	/// The file is on disk: each waiting requester hears it; one that does not accept it is dropped.
	/// </summary>
	public void ReportSuccess()
	{
		_complete = true;
		_error = null;
		foreach (Registration registration in _registrations.ToArray())
		{
			if (!registration._waiting)
			{
				continue;
			}
			registration._waiting = false;
			if (registration._callbacks._successCb != null && !registration._callbacks._successCb(this))
			{
				FC.Debug.Log("DownloadRequest: " + registration._source + " did not take " + _filename);
				_registrations.Remove(registration);
			}
		}
	}

	public void ReportError(string error)
	{
		_error = error;
		foreach (Registration registration in _registrations.ToArray())
		{
			if (!registration._waiting)
			{
				continue;
			}
			registration._waiting = false;
			if (registration._callbacks._errorCb != null)
			{
				registration._callbacks._errorCb(this);
			}
		}
	}
	#endregion

	#region Asset bundle
	/// <summary>
	/// Loads the file as an asset bundle for the source (over a frame, as bundle loads are); the
	/// source's requesters then hear _assetBundleLoadedCb, or _errorCb if the file is no bundle.
	/// </summary>
	public void LoadAssetBundle(DownloadRequestSource source)
	{
		DownloadManager.instance.StartCoroutine(LoadAssetBundleCor(source));
	}

	private IEnumerator LoadAssetBundleCor(DownloadRequestSource source)
	{
		yield return DownloadManager.WaitForAssetBundleUnloaded();
		yield return null;

		if (_assetBundle == null)
		{
			_assetBundle = AssetBundle.LoadFromFile(_path);
		}

		if (_assetBundle == null)
		{
			// a broken file: it goes, so the next request fetches it again
			FC.Debug.LogError("DownloadRequest: could not load the bundle " + _path);
			DownloadManager.instance.Forget(this);
			_error = "The download could not be loaded.";
			foreach (Registration registration in _registrations.ToArray())
			{
				if (registration._source == source && registration._callbacks._errorCb != null)
				{
					registration._callbacks._errorCb(this);
				}
			}
			yield break;
		}

		_bundleUsers.Add(source);
		foreach (Registration registration in _registrations.ToArray())
		{
			if (registration._source == source && registration._callbacks._assetBundleLoadedCb != null)
			{
				registration._callbacks._assetBundleLoadedCb(this);
			}
		}
	}

	/// <summary>
	/// The source no longer needs the bundle; when no source does, it is unloaded.
	/// </summary>
	public void DoneWithAssetBundle(DownloadRequestSource source)
	{
		_bundleUsers.Remove(source);
		if (_bundleUsers.Count == 0 && _assetBundle != null)
		{
			DownloadManager.UnloadAssetBundle(_assetBundle);
			_assetBundle = null;
		}
	}
	#endregion

	public override string ToString()
	{
		return string.Format("DownloadRequest({0}, complete={1}, progress={2}{3})", _relativePath, _complete, _progress,
			_error != null ? ", error=" + _error : string.Empty);
	}
}

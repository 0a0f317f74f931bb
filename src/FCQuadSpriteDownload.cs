using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts a picture from the network into a RawImage: a picture from outside (a profile picture) is
/// kept in memory for the session; one of the game's own (a theme icon) comes through
/// DownloadManager and is kept on disk. When a newer picture is asked for before an older one
/// arrives, the older one is dropped.
/// </summary>
public class FCQuadSpriteDownload : MonoBehaviour
{
	public RawImage _image;

	private static readonly Dictionary<string, Texture2D> _memoryCache = new Dictionary<string, Texture2D>();

	// the picture asked for last
	private string _wanted;
	private DownloadRequestCallbackGroup _callbacks;

	/// <summary>
	/// Shows the picture at url, fetching it once per session.
	/// </summary>
	public void DownloadAndReplaceExternalTextureCacheToMemory(string url)
	{
		_wanted = url;

		Texture2D cached;
		if (_memoryCache.TryGetValue(url, out cached) && cached != null)
		{
			_image.texture = cached;
			return;
		}

		StartCoroutine(DownloadToMemoryCor(url));
	}

	private IEnumerator DownloadToMemoryCor(string url)
	{
		WWW www = new WWW(url);
		yield return www;

		if (!string.IsNullOrEmpty(www.error))
		{
			FC.Debug.LogWarning("FCQuadSpriteDownload: could not fetch " + url + ": " + www.error);
			yield break;
		}

		Texture2D texture = www.texture;
		_memoryCache[url] = texture;
		if (_wanted == url)
		{
			_image.texture = texture;
		}
	}

	/// <summary>
	/// Shows one of the game's pictures, fetched from the content host once and kept on disk.
	/// </summary>
	public void DownloadAndReplaceInternalTextureCacheToDisk(string filename, DownloadRequestSource source)
	{
		_wanted = filename;
		if (_callbacks == null)
		{
			_callbacks = new DownloadRequestCallbackGroup();
			_callbacks._successCb = OnPictureDownloaded;
			_callbacks._errorCb = OnPictureError;
		}
		DownloadManager.instance.DownloadFile(filename, source, _callbacks);
	}

	private bool OnPictureDownloaded(DownloadRequest request)
	{
		// the view may be gone by the time the picture arrives
		if (this == null)
		{
			return false;
		}

		if (request._relativePath == _wanted.TrimStart('/'))
		{
			Texture2D texture = new Texture2D(2, 2);
			texture.LoadImage(File.ReadAllBytes(request._path));
			_image.texture = texture;
		}
		return true;
	}

	private void OnPictureError(DownloadRequest request)
	{
		FC.Debug.LogWarning("FCQuadSpriteDownload: could not fetch " + request._url + ": " + request._error);
	}
}

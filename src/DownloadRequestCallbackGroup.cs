using System;

/// <summary>
/// What a requester of a download wants to hear: progress (0 to 100), success (return true to
/// accept the file; a group that returns false hears nothing more of this request), the asset
/// bundle loaded (after DownloadRequest.LoadAssetBundle), and failure.
/// </summary>
public class DownloadRequestCallbackGroup
{
	public Func<DownloadRequest, bool> _successCb;
	public Action<DownloadRequest> _assetBundleLoadedCb;
	public Action<DownloadRequest> _errorCb;
	public Action<int> _statusCb;
}

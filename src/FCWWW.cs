using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A WWW request that gives up: when nothing has arrived after the first time-out, or when the
/// whole request takes longer than the second.
/// </summary>
public class FCWWW
{
	/// <summary>What a request ended with: the request itself, its text, or the error.</summary>
	public class FCWWWResult
	{
		public WWW www;
		public string error;
		public string text;
	}

	private const string TIMEOUT_ERROR = "timeout";

	/// <summary>
	/// Runs the request (a GET when form is null, else a POST of the form) and fills result when it
	/// ends. headers is not used: every caller passes null. noProgressTimeout: seconds without any
	/// progress before giving up; totalTimeout: seconds for the whole request.
	/// </summary>
	public IEnumerator Post(FCWWWResult result, string url, WWWForm form, Dictionary<string, string> headers, float noProgressTimeout, float totalTimeout)
	{
		WWW www = form == null ? new WWW(url) : new WWW(url, form);
		result.www = www;
		result.error = null;
		result.text = null;

		float start = Time.realtimeSinceStartup;
		float lastProgressTime = start;
		float lastProgress = 0f;
		while (!www.isDone)
		{
			float now = Time.realtimeSinceStartup;
			if (www.progress > lastProgress)
			{
				lastProgress = www.progress;
				lastProgressTime = now;
			}
			if (now - lastProgressTime > noProgressTimeout || now - start > totalTimeout)
			{
				FC.Debug.Log(string.Format("FCWWW: {0} after {1:N1}s: {2}", TIMEOUT_ERROR, now - start, url));
				result.error = TIMEOUT_ERROR;
				www.Dispose();
				yield break;
			}
			yield return null;
		}

		result.error = www.error;
		if (string.IsNullOrEmpty(result.error))
		{
			result.text = www.text;
		}
	}
}

// Stand-in for UnityEngine.WWW: real HTTP with one HttpClient, on a background task. isDone turns true
// when the response is in, never in the frame the request was made (a coroutine that yields the WWW
// waits until then). While a request is out, each later frame that asks about it waits up to one frame
// of real time for the answer, so the simulated clock does not run ahead of the network (a local answer arrives within a frame or two, as in Unity).
//
// WHERE REQUESTS GO (HostMap, fixed): nothing ever goes to the host the code names. Every host ending
// in ".example", every IP-address host and "localhost" (the game's own servers and local-server
// addresses) go to the game-server stand-in on 127.0.0.1:<port>, https becoming http, where <port> is
// GAME_SERVER_PORT (default 8642). Any other host (a link shortener, any outside site) fails at once as
// if offline. "file://" URLs read the local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		/// <summary>Where each host the code names is sent (see the top of this file).</summary>
		static class HostMap
		{
			/// <summary>The game-server stand-in's port on 127.0.0.1.</summary>
			static int Port
			{
				get { return int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int p) ? p : 8642; }
			}

			/// <summary>"127.0.0.1:port" for a host the game names as its own, or null for any other host.</summary>
			static string Target(string host)
			{
				if (host.EndsWith(".example", StringComparison.OrdinalIgnoreCase)
					|| IPAddress.TryParse(host.Trim('[', ']'), out _)
					|| string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
					return "127.0.0.1:" + Port;
				return null;
			}

			/// <summary>The URL the request really goes to (always http to a mapped address), or null.</summary>
			public static Uri Map(Uri url)
			{
				string target = Target(url.Host);
				return target == null ? null : new Uri("http://" + target + url.PathAndQuery);
			}
		}

		static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false })
		{
			Timeout = TimeSpan.FromSeconds(60),
		};

		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		readonly Task _task;
		volatile bool _done;
		int _waitedFrame = -1;
		// As in Unity, a request is never done in the frame it is made.
		readonly int _madeFrame = Time.frameCount;
		byte[] _bytes = new byte[0];
		string _error;
		long _received, _expected;
		Texture2D _texture;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_task = Task.Run(() => Send(url, postData, headers));
		}

		#region Request
		async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
					throw new WwwException("<url> malformed");
				if (uri.IsFile)
				{
					if (!File.Exists(uri.LocalPath))
						throw new WwwException("Couldn't open file " + uri.LocalPath);
					_bytes = File.ReadAllBytes(uri.LocalPath);
					return;
				}
				for (int redirects = 0; ; redirects++)
				{
					Uri target = HostMap.Map(uri);
					if (target == null)
						throw new WwwException("Cannot resolve destination host");
					using (var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target))
					{
						if (postData != null)
						{
							request.Content = new ByteArrayContent(postData);
							request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
						}
						if (headers != null)
							foreach (var h in headers)
							{
								if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
								{
									request.Content.Headers.Remove(h.Key);
									request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
								}
								else
									request.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						using (HttpResponseMessage response = await s_client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
						{
							int status = (int)response.StatusCode;
							if (status >= 300 && status < 400 && response.Headers.Location != null && redirects < 5)
							{
								uri = new Uri(uri, response.Headers.Location);
								postData = null;
								continue;
							}
							_expected = response.Content.Headers.ContentLength ?? 0;
							_bytes = await Read(response);
							if (status >= 400)
								_error = status + " " + response.ReasonPhrase;
							return;
						}
					}
				}
			}
			catch (WwwException e)
			{
				_error = e.Message;
			}
			catch (OperationCanceledException) when (_cancel.IsCancellationRequested)
			{
				_error = "Aborted";
			}
			catch (TaskCanceledException)
			{
				_error = "Request timeout";
			}
			catch (HttpRequestException e)
			{
				_error = e.InnerException?.Message ?? e.Message;
			}
			catch (Exception e)
			{
				_error = e.Message;
			}
			finally
			{
				_done = true;
			}
		}

		/// <summary>Reads the body, counting what has come in (for progress).</summary>
		async Task<byte[]> Read(HttpResponseMessage response)
		{
			using (Stream body = await response.Content.ReadAsStreamAsync(_cancel.Token))
			using (var all = new MemoryStream())
			{
				var buffer = new byte[16384];
				int n;
				while ((n = await body.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
				{
					all.Write(buffer, 0, n);
					Interlocked.Add(ref _received, n);
				}
				return all.ToArray();
			}
		}

		sealed class WwwException : Exception
		{
			public WwwException(string message) : base(message) { }
		}
		#endregion

		#region Result
		/// <summary>True once the response (or the failure) is in, from the frame after the request was made; a pending request holds the frame up to a frame's length of real time.</summary>
		public bool isDone
		{
			get
			{
				if (Time.frameCount == _madeFrame)
					return false;
				if (!_done && _waitedFrame != Time.frameCount)
				{
					_waitedFrame = Time.frameCount;
					try
					{
						_task.Wait(TimeSpan.FromSeconds(StandIn.Player.FrameTime));
					}
					catch (AggregateException)
					{
					}
				}
				return _done;
			}
		}

		public override bool keepWaiting { get { return !isDone; } }

		/// <summary>The share of the body received so far (0 until its length is known), 1 when done.</summary>
		public float progress
		{
			get
			{
				if (isDone)
					return 1f;
				long expected = Interlocked.Read(ref _expected);
				return expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref _received) / expected) : 0f;
			}
		}

		public string error { get { return isDone ? _error : null; } }
		public byte[] bytes { get { return isDone ? _bytes : new byte[0]; } }

		public string text
		{
			get
			{
				if (!isDone)
					return "";
				return Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');
			}
		}

		/// <summary>The downloaded image (its size read from the PNG/JPEG header).</summary>
		public Texture2D texture
		{
			get
			{
				if (_texture == null && isDone)
				{
					_texture = new Texture2D(2, 2);
					_texture.LoadImage(bytes);
				}
				return _texture;
			}
		}

		public void Dispose()
		{
			if (!_done)
				_cancel.Cancel();
		}
		#endregion

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}
}

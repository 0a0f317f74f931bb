// Stand-in for the game's own HTTP server: a small program on http://127.0.0.1:<port>/ that answers the
// routes the game calls (saves, guids, tuning data, server time, gifts, tracking, receipts, promos,
// leaderboards, the version file, theme and promo downloads, an admin's forced cloud sync) by doing the
// plain work on what it receives.
// Its signed answers are made with the game's own message classes (ValidatingMessage.SetHash,
// SimpleEncryption) and JSON (JsonFx), so the game's checks pass. It keeps its state as plain JSON files
// in a data folder, which starts from the files shipped in data/. It never calls another host.
// This file: the console start, the listener loop, the routing, and what every route shares (reading a
// request, checking a signed form, the data folder).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using JsonFx.Json;

namespace GameServer
{
	public static class Program
	{
		public const int DEFAULT_PORT = 8642;

		/// <summary>
		/// GameServer [--port N] [--data FOLDER]: the port defaults to GAME_SERVER_PORT or 8642, the data
		/// folder to ./run/server. Runs until Ctrl+C or SIGTERM.
		/// </summary>
		public static int Main(string[] args)
		{
			int port = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int envPort) ? envPort : DEFAULT_PORT;
			string data = Path.Combine("run", "server");
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out int p))
				{
					port = p;
					i++;
				}
				else if (args[i] == "--data" && i + 1 < args.Length)
				{
					data = args[++i];
				}
				else
				{
					Console.Error.WriteLine("usage: GameServer [--port N] [--data FOLDER]");
					return 2;
				}
			}

			var server = new Server();
			try
			{
				server.Start(port, data);
			}
			catch (HttpListenerException e)
			{
				Console.Error.WriteLine("GameServer: cannot listen on port " + port + ": " + e.Message);
				return 1;
			}

			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
			{
				stop.Wait();
			}
			server.Stop();
			return 0;
		}
	}

	/// <summary>
	/// The server. Start listens and answers on a thread of its own, one request at a time; Stop ends it.
	/// Tests run it as its own process (GameServer.dll --port N --data FOLDER), as host/start.sh does.
	/// </summary>
	public partial class Server
	{
		/// <summary>Where the shipped data files sit next to the build.</summary>
		public static string TemplateDataFolder { get { return Path.Combine(AppContext.BaseDirectory, "server-data"); } }

		private static readonly Random _random = new Random();

		private HttpListener _listener;
		private Thread _thread;
		private string _data;
		private Dictionary<string, Func<Request, Answer>> _routes;

		/// <summary>
		/// The server's clock: the machine's UTC time, moved on by the seconds in the data folder's
		/// clock.txt when there is one (an admin or a test sets the server's time that way).
		/// </summary>
		public DateTime Now
		{
			get
			{
				string file = Path.Combine(_data, "clock.txt");
				double seconds = File.Exists(file) ? double.Parse(File.ReadAllText(file).Trim(), System.Globalization.CultureInfo.InvariantCulture) : 0;
				return DateTime.UtcNow.AddSeconds(seconds);
			}
		}

		/// <summary>
		/// Fills the data folder with the shipped files it does not have yet, then listens on
		/// http://127.0.0.1:port/.
		/// </summary>
		public void Start(int port, string dataFolder)
		{
			_data = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(_data);
			CopyMissingFiles(TemplateDataFolder, _data);
			_routes = MakeRoutes();

			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();

			_thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
			_thread.Start();
			Console.WriteLine("GameServer: listening on http://127.0.0.1:" + port + "/ with data in " + _data);
		}

		public void Stop()
		{
			if (_listener == null)
			{
				return;
			}
			_listener.Stop();
			_listener.Close();
			_thread.Join(5000);
			_listener = null;
			Console.WriteLine("GameServer: stopped");
		}

		private Dictionary<string, Func<Request, Answer>> MakeRoutes()
		{
			var routes = new Dictionary<string, Func<Request, Answer>>(StringComparer.OrdinalIgnoreCase);
			// Saves.cs
			routes["/saves/new"] = NewGuid;
			routes["/saves/get"] = GetSave;
			routes["/saves/put"] = PutSave;
			routes["/saves/addSnId"] = AddSocialNetworkId;
			routes["/admin/forceCloudSync"] = ForceCloudSync;
			// Tuning.cs
			routes["/tuning/data"] = GetTuningData;
			routes["/tuning/time"] = GetServerTime;
			routes["/tuning/registerGuid"] = RegisterGuid;
			// Gifts.cs
			routes["/gifts/getGifts"] = GetGifts;
			routes["/gifts/claimGift"] = ClaimGift;
			// Promos.cs
			routes["/PersonalPromo/GetPromos"] = GetPromos;
			// Leaderboards.cs
			routes["/leaderboard/List"] = ListTournaments;
			routes["/leaderboard/PostScore"] = PostScore;
			routes["/leaderboard/PostProgressiveScore"] = PostProgressiveScore;
			routes["/leaderboard/PostScoreFinal"] = PostScoreFinal;
			routes["/leaderboard/Results"] = Results;
			// Misc.cs
			routes["/utd/event2"] = TrackEvent;
			routes["/utd/user"] = TrackUser;
			routes["/logs/postLog"] = PostLog;
			routes["/rv/a"] = VerifyReceipt;
			return routes;
		}

		/// <summary>The route for a path: a fixed one, or one of the file routes (version, bundles).</summary>
		private Func<Request, Answer> FindRoute(string path)
		{
			if (_routes.TryGetValue(path, out Func<Request, Answer> route))
			{
				return route;
			}
			if (path.StartsWith("/version-android2-", StringComparison.OrdinalIgnoreCase) && path.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
			{
				return VersionFile;
			}
			if (path.StartsWith("/bundles-2/", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/promos-2/", StringComparison.OrdinalIgnoreCase))
			{
				return GetBundle;
			}
			return null;
		}

		#region listener
		private void Loop()
		{
			// The game's hash texts are built with the current culture; the game runs with the invariant one.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				Handle(context);
			}
		}

		private void Handle(HttpListenerContext context)
		{
			Request request = null;
			Answer answer;
			try
			{
				request = new Request(context.Request);
				Func<Request, Answer> route = FindRoute(request.Path);
				answer = route != null ? route(request) : Answer.Error(404, "no route " + request.Path);
			}
			catch (Rejected e)
			{
				answer = Answer.Error(e.Status, e.Message);
			}
			catch (Exception e)
			{
				answer = Answer.Error(500, e.GetType().Name + ": " + e.Message);
			}

			Console.WriteLine(string.Format("GameServer: {0} {1} -> {2}{3}", context.Request.HttpMethod, request != null ? request.RawPath : context.Request.RawUrl, answer.Status,
				string.IsNullOrEmpty(answer.Note) ? "" : " " + answer.Note));
			try
			{
				HttpListenerResponse response = context.Response;
				response.StatusCode = answer.Status;
				response.ContentType = answer.ContentType;
				response.ContentLength64 = answer.Body.Length;
				response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
				response.Close();
			}
			catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
			{
				// The client went away before the answer, or the listener has already answered it (a request
				// it could not read); nothing to do.
			}
		}
		#endregion

		#region signed forms
		/// <summary>
		/// The PostData form the game signs every request with (PostData.HashMessageAndGetForm); a form
		/// whose hash does not match its fields is rejected.
		/// </summary>
		private static PostData ReadPostData(Request r)
		{
			PostData pd = new PostData(false);
			pd.guid = r.Form("guid");
			pd.deviceId = r.Form("deviceId");
			pd.rid = r.FormInt("rid");
			pd.snId = r.Form("snId");
			pd.snType = r.FormInt("snType");
			pd.giftGuid = r.Form("giftGuid");
			pd.json = r.Form("json");
			pd.log = r.Form("log");
			pd.gameVersion = r.Form("gameVersion");
			pd.isError = r.Form("isError");
			pd.forcePromo = r.Form("forcePromo");
			pd.env = r.Form("env");
			pd.hash = r.Form("hash");
			if (!pd.ValidateMessage(0))
			{
				throw new Rejected(400, "bad hash");
			}
			return pd;
		}

		/// <summary>A player id (guid) as a file name: letters, digits, '-' and '_' only.</summary>
		private static string SafeName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new Rejected(400, "no guid");
			}
			foreach (char c in name)
			{
				if (!char.IsLetterOrDigit(c) && c != '-' && c != '_')
				{
					throw new Rejected(400, "bad name " + name);
				}
			}
			return name;
		}
		#endregion

		#region data folder
		private string DataPath(params string[] parts)
		{
			string path = _data;
			foreach (string part in parts)
			{
				path = Path.Combine(path, part);
			}
			return path;
		}

		/// <summary>A JSON file of the data folder, or the default when it is not there.</summary>
		private T Load<T>(string name, Func<T> missing)
		{
			string path = DataPath(name);
			if (!File.Exists(path))
			{
				return missing();
			}
			T value = JsonReader.Deserialize<T>(File.ReadAllText(path));
			return value == null ? missing() : value;
		}

		/// <summary>Writes a JSON file of the data folder (whole, through a temporary file).</summary>
		private void Save(string name, object value)
		{
			string path = DataPath(name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temp = path + ".tmp";
			File.WriteAllText(temp, JsonWriter.Serialize(value));
			File.Move(temp, path, true);
		}

		/// <summary>Adds one JSON line to a log file of the data folder.</summary>
		private void AppendLine(string name, Dictionary<string, object> entry)
		{
			entry["time"] = Now;
			File.AppendAllText(DataPath(name), JsonWriter.Serialize(entry) + "\n");
		}

		private static void CopyMissingFiles(string from, string to)
		{
			if (!Directory.Exists(from))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(to, Path.GetRelativePath(from, file));
				if (!File.Exists(target))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(file, target);
				}
			}
		}
		#endregion
	}

	/// <summary>One request: method, path (double slashes folded, no trailing slash), query, body and form.</summary>
	public sealed class Request
	{
		public readonly string Method;
		public readonly string RawPath;
		public readonly string Path;
		public readonly NameValueCollection Query;
		public readonly byte[] Body;
		private readonly Dictionary<string, string> _form = new Dictionary<string, string>();

		public Request(HttpListenerRequest request)
		{
			Method = request.HttpMethod;
			string raw = request.RawUrl ?? "/";
			int query = raw.IndexOf('?');
			RawPath = Uri.UnescapeDataString(query < 0 ? raw : raw.Substring(0, query));
			string path = RawPath;
			while (path.Contains("//"))
			{
				path = path.Replace("//", "/");
			}
			Path = path.Length > 1 ? path.TrimEnd('/') : path;
			Query = request.QueryString;
			using (var body = new MemoryStream())
			{
				request.InputStream.CopyTo(body);
				Body = body.ToArray();
			}
			if (request.HttpMethod == "POST")
			{
				foreach (string pair in BodyText.Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
					_form[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}
		}

		public string BodyText { get { return Encoding.UTF8.GetString(Body); } }

		/// <summary>A form field; a field the form does not have is empty, as the game sends null.</summary>
		public string Form(string name)
		{
			return _form.TryGetValue(name, out string value) ? value : "";
		}

		public int FormInt(string name)
		{
			string text = Form(name);
			if (text.Length == 0)
			{
				return 0;
			}
			if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
			{
				throw new Rejected(400, "bad number in " + name);
			}
			return value;
		}

		public double FormDouble(string name)
		{
			if (!double.TryParse(Form(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
			{
				throw new Rejected(400, "bad number in " + name);
			}
			return value;
		}

		public string QueryValue(string name)
		{
			return Query[name] ?? "";
		}
	}

	/// <summary>What the server answers: a status, a body and its type, and a note for the log line.</summary>
	public sealed class Answer
	{
		public int Status = 200;
		public byte[] Body;
		public string ContentType = "text/plain; charset=utf-8";
		public string Note;

		public static Answer Text(string text, string note = null)
		{
			return new Answer { Body = Encoding.UTF8.GetBytes(text), Note = note };
		}

		/// <summary>The JSON of a message (through the game's JSON writer, as the game reads it back).</summary>
		public static Answer Json(object message, string note = null)
		{
			return new Answer { Body = Encoding.UTF8.GetBytes(JsonWriter.Serialize(message)), ContentType = "application/json; charset=utf-8", Note = note };
		}

		public static Answer Error(int status, string text)
		{
			return new Answer { Status = status, Body = Encoding.UTF8.GetBytes(text), Note = text };
		}
	}

	/// <summary>A request the server turns down, with the status it answers.</summary>
	public sealed class Rejected : Exception
	{
		public readonly int Status;

		public Rejected(int status, string message) : base(message)
		{
			Status = status;
		}
	}
}

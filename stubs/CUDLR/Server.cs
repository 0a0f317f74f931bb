// Stand-in for the CUDLR remote console's server (CUDLR.Server): a component that, once added, listens
// on http://127.0.0.1:Port/ and answers /console/run?command=... with the log lines the command wrote.
// Commands run on the main thread, from this component's Update.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;

namespace CUDLR
{
	public class Server : MonoBehaviour
	{
		/// <summary>The port the next server listens on.</summary>
		public static int Port = 55055;

		/// <summary>True while a server is listening.</summary>
		public static bool Enabled
		{
			get { return s_listener != null; }
		}

		// How long a request waits for the main thread to run its command.
		const int MainThreadWaitMs = 30000;

		static HttpListener s_listener;

		class Pending
		{
			public string Line;
			public string Output;
			public bool Taken;   // by Update, or given up by its request
			public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);
		}

		readonly Queue<Pending> _queue = new Queue<Pending>();
		HttpListener _listener;

		void Awake()
		{
			if (Enabled)
			{
				UnityEngine.Debug.Log("CUDLR: a server is already listening on port " + Port);
				Destroy(this);
				return;
			}
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			try
			{
				listener.Start();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("CUDLR: can't listen on port " + Port + ": " + e.Message);
				listener.Close();
				Destroy(this);
				return;
			}
			Console.RegisterCommands();
			_listener = listener;
			s_listener = listener;
			Application.logMessageReceived += OnLog;
			var thread = new Thread(() => Listen(listener));
			thread.IsBackground = true;
			thread.Name = "CUDLR";
			thread.Start();
		}

		void OnDestroy()
		{
			if (_listener == null)
			{
				return;
			}
			Application.logMessageReceived -= OnLog;
			if (s_listener == _listener)
			{
				s_listener = null;
			}
			_listener.Close();
			_listener = null;
			lock (_queue)
			{
				while (_queue.Count > 0)
				{
					Pending p = _queue.Dequeue();
					p.Taken = true;
					p.Output = "Not run: the console server stopped.\n";
					p.Done.Set();
				}
			}
		}

		void Update()
		{
			while (true)
			{
				Pending p;
				lock (_queue)
				{
					if (_queue.Count == 0)
					{
						return;
					}
					p = _queue.Dequeue();
					if (p.Taken)
					{
						// Given up by its request (it waited too long); nobody wants its output.
						continue;
					}
					p.Taken = true;
				}
				p.Output = Console.Run(p.Line);
				p.Done.Set();
			}
		}

		static void OnLog(string condition, string stackTrace, LogType type)
		{
			Console.Log(type == LogType.Log ? condition : type + ": " + condition);
		}

		void Listen(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			int status = 200;
			string body;
			try
			{
				switch (context.Request.Url.AbsolutePath.TrimEnd('/'))
				{
					case "/console/run":
						string line = context.Request.QueryString["command"];
						body = string.IsNullOrWhiteSpace(line) ? "No command given.\n" : RunCommand(line.Trim());
						break;
					default:
						status = 404;
						body = "Not found: " + context.Request.Url.AbsolutePath + "\n";
						break;
				}
			}
			catch (Exception e)
			{
				status = 500;
				body = e.Message + "\n";
			}
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				context.Response.StatusCode = status;
				context.Response.ContentType = "text/plain; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The client went away.
			}
		}

		/// <summary>Runs the command on the main thread and returns the lines it logged.</summary>
		string RunCommand(string line)
		{
			var p = new Pending { Line = line };
			lock (_queue)
			{
				_queue.Enqueue(p);
			}
			if (p.Done.Wait(MainThreadWaitMs))
			{
				return p.Output;
			}
			lock (_queue)
			{
				if (!p.Taken)
				{
					// Still queued: Update drops it, so it doesn't run later with nobody waiting.
					p.Taken = true;
					return "Not run: the game ran no frame within " + (MainThreadWaitMs / 1000) + " s.\n";
				}
			}
			p.Done.Wait();
			return p.Output;
		}
	}
}

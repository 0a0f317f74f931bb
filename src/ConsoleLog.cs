using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Keeps the most recent lines of the game's log (everything that reaches Unity's log), so they can
/// be replayed to the remote console and uploaded with an error report.
/// </summary>
public class ConsoleLog : MonoBehaviour
{
	public static ConsoleLog instance;

	/// <summary>How many lines are kept; older lines are dropped first.</summary>
	private const int MAX_LINES = 500;

	private readonly Queue<string> _lines = new Queue<string>();

	/// <summary>The kept lines, oldest first.</summary>
	public IEnumerable<string> _logs
	{
		get { return _lines.ToArray(); }
	}

	private void Awake()
	{
		instance = this;
		Application.logMessageReceived += OnLogMessageReceived;
	}

	private void OnDestroy()
	{
		Application.logMessageReceived -= OnLogMessageReceived;
		if (instance == this)
		{
			instance = null;
		}
	}

	private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
	{
		StringBuilder line = new StringBuilder();
		line.AppendFormat("[{0:N2}] ", Time.realtimeSinceStartup);
		if (type != LogType.Log)
		{
			line.Append(type.ToString());
			line.Append(": ");
		}
		line.Append(condition);
		// Errors carry where they came from; ordinary lines do not need it.
		if ((type == LogType.Error || type == LogType.Exception || type == LogType.Assert) && !string.IsNullOrEmpty(stackTrace))
		{
			line.Append('\n');
			line.Append(stackTrace);
		}

		_lines.Enqueue(line.ToString());
		while (_lines.Count > MAX_LINES)
		{
			_lines.Dequeue();
		}
	}

	public void Clear()
	{
		_lines.Clear();
	}

	/// <summary>The kept lines, oldest first, one a line.</summary>
	public string GetLogDump()
	{
		StringBuilder dump = new StringBuilder();
		foreach (string line in _lines)
		{
			dump.Append(line);
			dump.Append('\n');
		}
		return dump.ToString();
	}
}

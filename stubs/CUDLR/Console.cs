// Stand-in for the CUDLR remote console's log and command table (CUDLR.Console): the lines the
// console shows, and the [Command] methods found in the loaded assemblies, run by the longest name
// that starts the typed line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CUDLR
{
	public static class Console
	{
		static readonly List<string> s_lines = new List<string>();
		static Dictionary<string, MethodInfo> s_commands;

		/// <summary>Adds a line to the console's log (not to the game's log, which printed its lines already).</summary>
		public static void Log(string line)
		{
			lock (s_lines)
			{
				s_lines.Add(line);
			}
		}

		internal static int LineCount
		{
			get
			{
				lock (s_lines)
				{
					return s_lines.Count;
				}
			}
		}

		/// <summary>The log from the given line on, one line each.</summary>
		internal static string LinesFrom(int first)
		{
			lock (s_lines)
			{
				var sb = new StringBuilder();
				for (int i = Math.Max(0, first); i < s_lines.Count; i++)
				{
					sb.Append(s_lines[i]).Append('\n');
				}
				return sb.ToString();
			}
		}

		/// <summary>Finds the [Command] methods of every loaded assembly that can use the attribute.</summary>
		internal static void RegisterCommands()
		{
			var found = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
			Assembly own = typeof(CommandAttribute).Assembly;
			string ownName = own.GetName().Name;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic || (a != own && !a.GetReferencedAssemblies().Any(n => n.Name == ownName)))
				{
					continue;
				}
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (Type t in types)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						foreach (CommandAttribute attr in m.GetCustomAttributes(typeof(CommandAttribute), false))
						{
							ParameterInfo[] ps = m.GetParameters();
							bool usable = ps.Length == 0 || (ps.Length == 1 && ps[0].ParameterType == typeof(string[]));
							string name = Normalize(attr.m_command);
							if (!usable)
							{
								UnityEngine.Debug.LogWarning("CUDLR: command \"" + attr.m_command + "\" skipped: " + t.Name + "." + m.Name + " must take string[] or nothing");
							}
							else if (found.ContainsKey(name))
							{
								UnityEngine.Debug.LogWarning("CUDLR: command \"" + attr.m_command + "\" is declared twice; " + t.Name + "." + m.Name + " skipped");
							}
							else
							{
								found[name] = m;
							}
						}
					}
				}
			}
			s_commands = found;
		}

		/// <summary>Finds the command the line names (the longest run of leading words that is a
		/// command's name); the other words are its arguments. False when no command matches.</summary>
		static bool Find(string line, out MethodInfo method, out string[] args)
		{
			string[] words = (line ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			for (int n = words.Length; n > 0; n--)
			{
				string name = string.Join(" ", words, 0, n);
				if (s_commands.TryGetValue(name, out method))
				{
					args = words.Skip(n).ToArray();
					return true;
				}
			}
			method = null;
			args = null;
			return false;
		}

		/// <summary>Runs the command the line names and returns the log lines written meanwhile.</summary>
		internal static string Run(string line)
		{
			int first = LineCount;
			if (!Find(line, out MethodInfo method, out string[] args))
			{
				Log("Command not found: " + line);
			}
			else
			{
				try
				{
					method.Invoke(null, method.GetParameters().Length == 0 ? null : new object[] { args });
				}
				catch (TargetInvocationException e)
				{
					UnityEngine.Debug.LogException(e.InnerException ?? e);
				}
			}
			return LinesFrom(first);
		}

		static string Normalize(string name)
		{
			return string.Join(" ", (name ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
		}
	}
}

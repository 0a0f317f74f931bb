// Stand-in for the CUDLR remote console's command attribute (CUDLR.CommandAttribute): marks a static
// method, taking string[] args or nothing, that the console runs when its name is typed.
using System;

namespace CUDLR
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class CommandAttribute : Attribute
	{
		internal readonly string m_command;
		internal readonly string m_help;
		internal readonly bool m_runOnMainThread;

		public CommandAttribute(string command, string help, bool runOnMainThread = true)
		{
			m_command = command;
			m_help = help;
			m_runOnMainThread = runOnMainThread;
		}
	}
}

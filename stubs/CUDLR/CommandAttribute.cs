// Stand-in for the CUDLR remote console's command attribute (CUDLR.CommandAttribute): marks a static
// method, taking string[] args or nothing, that the console runs when its name is typed.
using System;

namespace CUDLR
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class CommandAttribute : Attribute
	{
		internal readonly string m_command;

		/// <summary>The help text and runOnMainThread go unused: there is no command list, and every command
		/// runs on the main thread.</summary>
		public CommandAttribute(string command, string help, bool runOnMainThread = true)
		{
			m_command = command;
		}
	}
}

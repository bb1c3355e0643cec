using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Collections.ObjectModel;

namespace Ellavan.Powershell
{
	/// <summary>
	/// Interface to communicate with powershell command layers
	/// </summary>
	public interface IPowershellCommand : IDisposable
	{
		/// <summary>
		/// Executes the script
		/// </summary>
		/// <param name="script">The script to execute in its own context</param>
		Collection<PSObject> Execute(string script);

		/// <summary>
		/// Executes the script and a command
		/// </summary>
		/// <param name="script">The script to execute</param>
		/// <param name="command">The command line to execute in script context</param>
		Collection<PSObject> Execute(string script, string command);

		/// <summary>
		/// Executes the script and list of commands
		/// </summary>
		/// <param name="script">The script to execute initially</param>
		/// <param name="commands">Commands to execute with context of <paramref name="script"/></param>
		Collection<PSObject> Execute(string script, IEnumerable<string> commands);
	}
}

using System;

using System.Management.Automation;
using System.Security;
using System.Management.Automation.Runspaces;

namespace Ellavan.Powershell
{
	/// <summary>
	/// Represents a powershell connection runspace with some kind of helper methods capable of creating Ellavan AuditAssitant module powershell session
	/// </summary>
	/// <remarks>
	/// Maybe this should be part of BusinessLogic instead. Because this consumes AAWPS_Session modules
	/// on AA-Host, makes BLogic heavy.
	/// </remarks>
	public interface IPowershellConnection:IDisposable
	{
		/// <summary>
		/// importCommands defaults to empty, meaning no extra commands are requested when opening.
		/// </summary>
		void Open(string importCommands = "");
		IPowershellCommand CreateCommand();
		/// <summary>
		/// Exposes the runspace state directly rather than PowershellConnectionState.
		/// </summary>
		RunspaceState State { get; }
	}
}

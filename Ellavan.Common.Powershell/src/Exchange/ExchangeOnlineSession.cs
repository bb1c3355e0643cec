using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Ellavan.Common.Powershell.Exchange
{
	/// <summary>
	/// Manages new Exchange Online Powershell session.
	/// </summary>
	class ExchangeOnlineSession
	{
		/// <summary>
		/// Removes the session for the closed powershell connection.
		/// </summary>
		/// <param name="connection">Powershell connection.</param>
		internal static void RemoveSession(ExchangeOnlineConnection connection)
		{
			ExchangeOnlineSession.RemoveSession(connection.InternalConnection.Powershell, connection.Options.IdleTimeoutMs);
		}

		/// <summary>
		/// Removes the session for the powershell runspace.
		/// </summary>
		/// <param name="powershell">Powershell runspace.</param>
		internal static void RemoveSession(PowershellProxy powershell, int sessionIdleTimeoutMs)
		{
			// The script removes every session in the runspace, not only this connection's; the
			// idle timeout parameter is not used.
			PowerShell command = powershell.AddScript("get-pssession | remove-pssession");

			PowershellHelper.Invoke(powershell);
		}

		/// <summary>
		/// Removes the session for the powershell runspace.
		/// </summary>
		/// <param name="powershell">Powershell runspace.</param>
		internal static void RemoveSessionV2(PowershellProxy powershell, int sessionIdleTimeoutMs)
		{
			var command = new PSCommand();
			var disconnectSessionCommand = new Command("Disconnect-ExchangeOnline");
			// Passing Confirm as false keeps the cmdlet from prompting, which would block a
			// non-interactive host.
			disconnectSessionCommand.Parameters.Add("Confirm", false);
			command.AddCommand(disconnectSessionCommand);
			powershell.Commands = command;
			PowershellHelper.Invoke(powershell);
		}

	}
}

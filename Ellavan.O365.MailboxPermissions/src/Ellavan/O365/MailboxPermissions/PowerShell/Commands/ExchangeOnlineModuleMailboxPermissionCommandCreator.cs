/*
 * Builds, without running it, a Get-MailboxPermission command for one mailbox on the supplied
 * PowerShell connection, passing the mailbox as the Identity parameter.
 */
using Ellavan.Common.Powershell;
using System;

namespace Ellavan.O365.MailboxPermissions.PowerShell.Commands
{
	public class ExchangeOnlineModuleMailboxPermissionCommandCreator : IMailboxPermissionCommandCreator
	{
		private readonly IPowershellConnection _powershellSession;

		public ExchangeOnlineModuleMailboxPermissionCommandCreator(IPowershellConnection connection)
		{
			_powershellSession = connection;
		}

		public IPowershellCommand CreateCommand(string identity)
		{
			// Null, empty or whitespace identities are rejected before any command object is
			// created on the session.
			if (string.IsNullOrWhiteSpace(identity))
			{
				throw new ArgumentException("Identity is not valid.", nameof(identity));
			}
			var command = _powershellSession.CreateCommand();
			command.CommandText = "Get-MailboxPermission";
			command.Parameters.Add(new PowershellCommandParameter("Identity", identity));
			return command;
		}
	}
}

/*
 * Collects SendAs recipient permissions from Exchange Online over a pooled PowerShell connection
 * and appends each parsed entry to the shared snapshot's RecipientPermissions store. CollectSendAs
 * hands CollectRecipientPermissions and the pool to ThreadPoolHelper.RunInBackground and blocks on
 * Wait until that work ends. Any exception reaching it is traced as an error and reported as a
 * false result instead of being thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using Ellavan.Common.Powershell;
using Ellavan.ADA.ExchangeServer;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.MailboxPermissions
{
	public class SendAsCollector
	{
		private readonly IExchangeOnlineSnapshot snapshot;

		private readonly IPowershellConnectionPool pool;

		public SendAsCollector(IExchangeOnlineSnapshot snapshot, IPowershellConnectionPool pool)
		{
			this.snapshot = snapshot;
			this.pool = pool;
		}

		public bool CollectSendAs()
		{
			bool result;
			try
			{
				// Wait blocks the calling thread, so CollectSendAs returns only after the
				// background collection has finished or failed.
				ThreadPoolHelper.RunInBackground(this.pool, new Action<IPowershellConnection>(this.CollectRecipientPermissions), 0).Wait();
				result = true;
			}
			catch (Exception ex)
			{
				string message = "Error collecting SendAs permissions: " + ex.ToString();
				Trace.TraceError(message);
				result = false;
			}
			return result;
		}

		private void CollectRecipientPermissions(IPowershellConnection connection)
		{
			Trace.TraceInformation("SendAsCollector.CollectSendAs->Get-RecipientPermission");
			IPowershellCommand powershellCommand = connection.CreateCommand();
			powershellCommand.CommandText = "Get-RecipientPermission";
			// Filtering by AccessRights SendAs leaves the cmdlet to return only SendAs grants, so
			// nothing else is filtered in the loop.
			powershellCommand.Parameters.Add(new PowershellCommandParameter("AccessRights", "SendAs"));
			// Each returned object is parsed and appended in the order Execute yields it, without
			// being held in a list first.
			foreach (PSObject obj in powershellCommand.Execute())
			{
				PSRecipientPermission psrecipientPermission = PSRecipientPermissionParser.Parse(obj);
				this.snapshot.RecipientPermissions.Append(psrecipientPermission);
			}
			Trace.TraceInformation("SendAsCollector.CollectSendAs -> Successfully finished");
		}
	}
}

/*
 * A work item named "Retention" that cleans the mailbox permissions path. It first removes temp
 * files from the path and all its subdirectories, then prunes outdated permissions snapshots,
 * keeping the newest one.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.MailboxPermissions;

namespace Ellavan.O365.MailboxAudit
{
	public class RetentionWorkItem : IWorkItem
	{
		public RetentionWorkItem(PermissionsSnapshotPathManager pathManager, int retentionDays)
		{
			this.pathManager = pathManager;
			this.retentionDays = retentionDays;
		}
		
		public void Process()
		{
			try
			{
				var path = pathManager.GetMailboxPermissionsPath();
				// Temp files are cleaned before snapshot pruning, so the cleanup runs even when no
				// snapshot is outdated.
				TempFilesCleaner.CleanTempFilesSafe(path, SearchOption.AllDirectories);

				var snapshotRetention = new PermissionsSnapshotRetention(retentionDays);
				snapshotRetention.RetainExceptLast(path);
			}
			catch (Exception e)
			{
				// Any failure is traced and swallowed, so Process does not pass exceptions on to
				// its caller.
				Trace.TraceError("Exception was occured during task executing\n" + e.ToString());
			}
		}

		public string Name => "Retention";

		private readonly PermissionsSnapshotPathManager pathManager;
		private readonly int retentionDays;
	}
}

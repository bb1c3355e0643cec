/*
 * Uploads Exchange Online mailbox-permission snapshots into the state-in-time database and checks
 * whether an item already has its zero session there. UploadSession works through the given
 * sessions in order. For each one it opens a fresh upload context on the shared bulk copy manager,
 * then locates that session's snapshot under the short-term archive path and hands it to an
 * uploader built by SnapshotUploaderFactory. ItemZeroSessionExists reaches the database operator
 * through the same manager and delegates the lookup to StateInTimeDatabaseHelper.
 */
using System;
using System.Collections.Generic;

using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.DatabaseServices.StateInTime;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.StateInTime;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
	public class ExchangeOnlineDatabaseManager : StateInTimeDatabaseManager<Snapshot>
	{
		private readonly CommonContainerConfiguration configuration;
		
		/// <summary>Lost from the tree: the manager with the container's own bulk copy manager (SnapshotUploaderFactory.CreateDbManager).</summary>
		public ExchangeOnlineDatabaseManager(CommonContainerConfiguration configuration)
			: this(configuration, SnapshotUploaderFactory.CreateDbManager(configuration))
		{
		}

		/// <summary>
		/// The product id from the configuration's metadata goes to the base class and is later
		/// read back as ProductId.
		/// </summary>
		public ExchangeOnlineDatabaseManager(CommonContainerConfiguration configuration, SnapshotBulkCopyManager manager)
			: base(manager, configuration.CommonSettings.Meta.ProductId)
		{
			this.configuration = configuration;
		}
		
		public override void UploadSession(IEnumerable<SessionInfo<Snapshot>> sessions, DateTime session, bool currentSession, ICancellationToken cancellationToken = null)
		{
			// At most one context is open at a time. Before a new one is opened, the previous one
			// is closed, and the last one is closed after the loop. If sessions is empty, no
			// context is created and nothing is closed.
			ISnapshotUploaderContext uploadContext = null;
			foreach (SessionInfo<Snapshot> sessionInfo in sessions)
			{
				if (uploadContext != null)
				{
					if (uploadContext.IsOpen)
					{
						uploadContext.Close();
					}
				}
				uploadContext = new PermissionSnapshotUploaderContext(this.Manager);
				uploadContext.Open();
				// The snapshot location is built from the scope's id and the archive root, so each
				// scope reads from its own repository folder.
				RepositoryPathManager repositoryPathManager = new RepositoryPathManager(sessionInfo.ScopeSettings.Id, this.configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
				// The same session timestamp is used for every scope in the batch. The snapshot is
				// disposed right after its upload, before the next scope is processed.
				using (ExchangeOnlineSnapshot snapshot = new ExchangeOnlineSnapshot(new PermissionsSnapshotPathManager(repositoryPathManager.GetMailboxPermissionsItemPath(), session)))
				{
					SnapshotUploaderFactory.CreateUploader(snapshot, this.configuration, sessionInfo.ScopeSettings, sessionInfo.Session, currentSession).Upload();
				}
			}
			if (uploadContext != null)
			{
				uploadContext.Close();
			}
		}
		
		public override bool ItemZeroSessionExists(string itemName)
		{
			// The cast expects Manager to be a ConfRepGeneralWorkflow; any other manager type
			// makes this cast throw InvalidCastException.
			DatabaseOperator databaseOperator = ((ConfRepGeneralWorkflow)this.Manager).DatabaseOperator;
			return StateInTimeDatabaseHelper.ItemZeroSessionExists(databaseOperator, itemName, this.ProductId, this.configuration.AuditSystemSettings.ContainerId, this.configuration.AuditSystemSettings.ContainerName);
		}
	}
}

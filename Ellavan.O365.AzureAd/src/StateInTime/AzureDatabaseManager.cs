/*
 * Uploads Azure AD snapshots into a state-in-time database and deletes or checks the sessions
 * already stored there. Every database call is keyed by the container id, container name and
 * product id from the one configuration given to the constructor. UploadSession handles each
 * session entry in turn. It builds per-item metadata, copies the shared snapshot options and
 * switches group membership off for that entry when its membership data fails the health check. It
 * then builds a snapshot from the decompressed archive and passes it to a new
 * AzureSnapshotUploader.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common;
using Ellavan.Common.DatabaseServices.StateInTime;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;





namespace Ellavan.O365.AzureAd.StateInTime
{
	public class AzureDatabaseManager : StateInTimeSessionManager<SnapshotInformation>
	{
		/// <summary>
		/// Supplies the container id, container name, product id and archive path used by every
		/// call below.
		/// </summary>
		private readonly CommonContainerConfiguration containerConfiguration;

		/// <summary>
		/// Template options built once in the constructor; uploads work on copies so they never
		/// change this instance.
		/// </summary>
		private readonly AzureSnapshotOptions snapshotOptions;

		private readonly AzureAdMembershipSettings membershipSettings;

		/// <summary>
		/// The base metadata gets its container id, container name and product id from the same
		/// configuration used by the delete and exists calls below.
		/// </summary>
		// Lost from the tree (AuditCoreSnapshotSync's form): the container's own state-in-time
		// database, opened as StateInTimeSnapshotUploadHelper opens it.
		public AzureDatabaseManager(CommonContainerConfiguration configuration)
			: this(configuration, StateInTimeSnapshotUploadHelper.CreateDbManager(configuration))
		{
		}

		public AzureDatabaseManager(CommonContainerConfiguration configuration, DatabaseOperator @operator) : base(@operator, new Ellavan.Common.DatabaseServices.StateInTime.StateInTimeMetadata()
		{
			ContainerId = configuration.AuditSystemSettings.ContainerId,
			ContainerName = configuration.AuditSystemSettings.ContainerName,
			ProductId = configuration.CommonSettings.Meta.ProductId
		})
		{
			this.containerConfiguration = configuration;
			// Membership settings are read from the short-term archive path; only
			// MembershipCollectingEnabled is used, to seed the template options.
			this.membershipSettings = AzureAdMembershipSettingsManager.GetSettings(configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
			// Apart from GroupMembershipEnabled, every option is a fixed true for all uploads made
			// by this manager.
			this.snapshotOptions = new AzureSnapshotOptions()
			{
				GroupMembershipEnabled = this.membershipSettings.MembershipCollectingEnabled,
				EffectiveRoleMembership = true,
				FilterRoleMembershipByUsers = true,
				FilterEmptyUsers = true,
				FilterEmptyGroups = true,
				UseTemplatesForMissingRoles = true
			};
		}

		public override void DeleteSession(IConfRepSession session, ICancellationToken cancellationToken = null)
		{
			// Only the session's date is used to find the rows to delete, and the cancellation
			// token is not consulted.
			base.DatabaseOperator.DeleteAzureSession(session.SessionDate, this.containerConfiguration.AuditSystemSettings.ContainerName, this.containerConfiguration.CommonSettings.Meta.ProductId, this.containerConfiguration.AuditSystemSettings.ContainerId);
		}

		public override void DeleteZeroSession()
		{
			base.DatabaseOperator.DeleteAzureZeroSession(this.containerConfiguration.AuditSystemSettings.ContainerName, this.containerConfiguration.CommonSettings.Meta.ProductId, this.containerConfiguration.AuditSystemSettings.ContainerId);
		}

		private AzureSnapshotInfo CreateSnapshotInfo(ISnapshotInformation snapshotInformation, ScopeCommonSettings scopeSettings, bool groupMembershipEnabled)
		{
			// The snapshot is read from the short-term archive under the scope id, with membership
			// data included only when the caller's flag allows it.
			AzureSnapshotInfo azureSnapshotInfo = AzureSnapshotInfoFactory.CreateDecompressedSnapshot(snapshotInformation, this.containerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath, scopeSettings.Id, false, groupMembershipEnabled);
			return azureSnapshotInfo;
		}

		public override bool ItemZeroSessionExists(string itemName)
		{
			return StateInTimeDatabaseHelper.ItemZeroSessionExists(base.DatabaseOperator, itemName, this.containerConfiguration.CommonSettings.Meta.ProductId, this.containerConfiguration.AuditSystemSettings.ContainerId, this.containerConfiguration.AuditSystemSettings.ContainerName);
		}

		public override void UploadSession(IEnumerable<SessionInfo<SnapshotInformation>> sessions, System.DateTime session, bool currentSession, ICancellationToken cancellationToken = null)
		{
			foreach (SessionInfo<SnapshotInformation> onItemSessions in sessions)
			{
				StateInTimeMetadata stateInTimeMetadatum = new StateInTimeMetadata()
				{
					CurrentSession = currentSession,
					ItemName = SitDatabaseHelper.GetFullItemName(onItemSessions.ScopeSettings.Name, null),
					ManagedObjectId = this.containerConfiguration.AuditSystemSettings.ContainerId,
					ManagedObjectName = this.containerConfiguration.AuditSystemSettings.ContainerName,
					Product = this.containerConfiguration.CommonSettings.Meta.ProductId,
					Session = session
				};
				// A fresh copy per entry, so membership disabled for one unhealthy entry does not
				// carry over to later entries.
				AzureSnapshotOptions azureSnapshotOption = new AzureSnapshotOptions(this.snapshotOptions);
				if (azureSnapshotOption.GroupMembershipEnabled)
				{
					string membershipDirectory = SnapshotRepositoryPathManager.GetMembershipDirectory(onItemSessions.Snapshot);
					MembershipSnapshotHealthManager membershipSnapshotHealthManager = new MembershipSnapshotHealthManager(membershipDirectory, null, traceResult: true);
					// A failed health check does not stop the upload; the entry is uploaded
					// without group membership instead.
					if (!membershipSnapshotHealthManager.CheckHealth(true))
					{
						azureSnapshotOption.GroupMembershipEnabled = false;
					}
				}
				// The same flag goes to both the snapshot info and the options, so the reader and
				// the snapshot agree on whether membership is present.
				AzureSnapshot azureSnapshot = AzureSnapshotFactory.CreateSnapshot(this.CreateSnapshotInfo(onItemSessions.Snapshot, onItemSessions.ScopeSettings, azureSnapshotOption.GroupMembershipEnabled), azureSnapshotOption);
				(new AzureSnapshotUploader(base.DatabaseOperator)).Upload(stateInTimeMetadatum, azureSnapshot);
			}
		}
	}
}

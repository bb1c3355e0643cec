/*
 * Publishes a scope's newest full Group Policy snapshot into the long-term archive, then prunes
 * that archive by retention period. UploadItemSnapshotToLta finds the snapshot folder and builds a
 * destination under the scope's archive repository named from the publish time. It then copies the
 * folder and always applies retention afterwards, even when the copy throws. The copy runs under
 * the archive account passed to the base class; retention failures are only logged.
 */
using Ellavan.Common.SitLib.Management.Common.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCore.Node.Workflow;
using Ellavan.AuditCore.Services.LogUtilities.InternalExceptionHandling;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Impersonation;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    /// <summary>
    /// Archive handler for one container; the scope-to-snapshot map and publish time are fixed at
    /// construction and shared by every upload.
    /// </summary>
    internal class GpContainerLtaHandler : LongTermArchiveManager
    {
        private readonly CommonContainerConfiguration configuration;
        /// <summary>
        /// Snapshot lookup by scope, read by GpSnapshotRepositoryHelper to find each scope's newest
        /// full snapshot.
        /// </summary>
        private readonly Dictionary<string, SnapshotInformation> scopesSnapshot;
        private LongTermArchiveManager reverter;
        /// <summary>
        /// Publish time used to name the archive file, so every scope uploaded by this instance
        /// gets the same name.
        /// </summary>
        private readonly DateTime publishSnapshotDateTime;

        /// <summary>
        /// The base class receives the archive's custom-account flag, account and password, plus
        /// the impersonator name used for file access.
        /// </summary>
        public GpContainerLtaHandler(
            CommonContainerConfiguration configuration,
            Dictionary<string, SnapshotInformation> scopesSnapshot,
            DateTime publishSnapshotDateTime)
            : base(
                configuration.CommonSettings.AuditArchive.UseCustomAccount,
                configuration.CommonSettings.AuditArchive.Account,
                configuration.CommonSettings.AuditArchive.Password,
                CommonResourceIds.AdCollectionServiceImpersonatorName)
        {
            this.configuration = configuration;
            this.scopesSnapshot = scopesSnapshot;
            this.publishSnapshotDateTime = publishSnapshotDateTime;
        }

        /// <summary>
        /// Runtime type name, so subclasses report their own name.
        /// </summary>
        public string Name => this.GetType().Name;

        /// <summary>
        /// Returns false without copying when there is no new full snapshot, when its Name is
        /// empty, or when no directory exists at that path; Name is treated as the snapshot's
        /// directory. Returns true once the copy completes; a copy failure propagates instead.
        /// </summary>
        public bool UploadItemSnapshotToLta(ScopeCommonSettings scopeItem)
        {
            Trace.TraceInformation("Uploading snapshot to state-in-time database for scope {0}", scopeItem.Name);
            SnapshotInformation scopeSnapshot;
            if (!GpSnapshotRepositoryHelper.TryGetNewFullGpSnapshot(
                scopeItem,
                configuration.CommonSettings.AuditArchive,
                scopesSnapshot,
                out scopeSnapshot) || string.IsNullOrEmpty(scopeSnapshot.Name) ||
                !Directory.Exists(scopeSnapshot.Name))
            {
                Trace.TraceWarning("Snapshot directory wasn't found, or containers setting disabled");
                return false;
            }

            // новый снимок
            var archivePath = Path.Combine(
                RepositoryHelper.CreateRepositoryPath(RepositoryHelper.ConstructLtaPath(this.configuration.CommonSettings.AuditArchive), scopeItem.Name),
                GPSnapshot.ConstructFileName(this.publishSnapshotDateTime));

            // The destination combines the archive repository path for this scope with a file name
            // built from publishSnapshotDateTime.
            try
            {
                Trace.TraceInformation("Moving snapshot from {0}", scopeSnapshot.Name);
                
                CopyFiles(scopeSnapshot.Name, archivePath);
            }
            finally
            {
                 // Retention sits in finally so pruning happens after both successful and failed
                 // copies. It catches its own errors, so a copy exception still reaches the
                 // caller.
                 ApplyArchiveRetentionPolicy(LongTermStorageRepository.Create(scopeItem, this.configuration.CommonSettings.AuditArchive));
            }

            return true;
        }

        /// <summary>
        /// Overrides the base copy step. Missing or empty source, or empty destination, returns
        /// quietly and nothing is copied or logged.
        /// </summary>
        protected override void CopySnapshot(string sourcePath, string destPath)
        {
            if (string.IsNullOrEmpty(sourcePath) || !Directory.Exists(sourcePath) || string.IsNullOrEmpty(destPath))
                return;

            try
            {
                // The directory copy runs inside the impersonator configured by the constructor,
                // so it uses the archive account when one is set.
                ImpersonatorInvoker.TryImpersonate(
                    () => {RetryFileHelper.CopyDirectoryWithRetry(sourcePath, destPath, true);}, Impersonator);
                Trace.TraceInformation("The snapshot has been published.");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to move the snapshot file.<br />{0}", ex);
                // Rethrown after logging, so the uploader's finally block still runs and the
                // caller sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Computes a cutoff from the configured retention months and the current UTC time, then
        /// applies it to the Group Policy part of the repository. Any exception becomes a warning,
        /// so retention never fails an upload.
        /// </summary>
        private void ApplyArchiveRetentionPolicy(LongTermStorageRepository stateInTimeStorage)
        {
            try
            {
                var date = RetentionHelper.CreateRetentionDateFromMonths(
                    this.configuration.CommonSettings.AuditArchive.RetentionPeriodForAuditedData, DateTime.UtcNow);

                stateInTimeStorage.GroupPolicy.DoRetention(date);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Failed to apply data retention policy to the long-term archive.<br />{0}", e);
            }
        }
    }
}

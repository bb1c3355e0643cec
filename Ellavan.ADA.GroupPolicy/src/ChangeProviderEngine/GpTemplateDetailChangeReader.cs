/*
 * Turns directory change records for Group Policy objects into policy version details and checks
 * each against the version that can be read now. It also ties the batch to a snapshot. A subclass
 * supplies the parsing step. CreateSnapshotByAdChanges then validates the details and passes
 * unsynced changes to the lost-changes pocket. That order matters because the removal step reads
 * the Synced flags that validation sets. The policy history cache is shared state: validation
 * reads it to avoid repeat snapshots, and writes and saves it whenever a new snapshot is
 * collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Serialization;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.ChangeProviders;
using Ellavan.ADA.GroupPolicy.Snapshot;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Services.EllavanLogging.AuditTrail;
using Ellavan.Common.ActiveDirectory.AttributesSource;
using Ellavan.Common.ActiveDirectory.Collections;
using Ellavan.Common.ActiveDirectory.Configuration;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;



namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal abstract class GpTemplateDetailChangeReader
    {
        private readonly GroupPolicySettings settings;
        private readonly IGpSnapshotCollector snapshotCollector;
        private readonly IUnsyncedAdChangesPocketAccessor lostAdChangesPocketAccessor;
        private readonly IGpoVersionReader gpoVersionReader;
        private readonly IPolicyHistoryCacheConfiguration policyCache;
        private readonly ILogger logger;
        private readonly ICancellationTokenSource cancellationToken;
        private readonly ISnapshotInformationManager snapshotManager;
        private readonly IGpReportReader gpReportReader;
        private readonly PolicySnapshotReader snapshotReader;
        private readonly Repository repository;

        protected GroupPolicySettings GpSettings
        {
            get { return settings; }
        }

        protected IGpSnapshotCollector GpSnapshotCollector
        {
            get { return snapshotCollector; }
        }

        protected IGpoVersionReader GpoVersionReader
        {
            get { return gpoVersionReader; }
        }

        protected IPolicyHistoryCacheConfiguration PolicyCache
        {
            get { return policyCache; }
        }

        protected ILogger Logger
        {
            get { return logger; }
        }

        protected ICancellationTokenSource CancellationToken
        {
            get { return cancellationToken; }
        }

        protected ISnapshotInformationManager SnapshotManager
        {
            get { return snapshotManager; }
        }

        protected IGpReportReader GpReportReader
        {
            get { return gpReportReader; }
        }

        protected PolicySnapshotReader SnapshotReader
        {
            get { return snapshotReader; }
        }

        protected IUnsyncedAdChangesPocketAccessor LostAdChangesPocketAccessor
        {
            get { return lostAdChangesPocketAccessor; }
        }

        protected Repository Repository
        {
            get { return repository; }
        }

        protected GpTemplateDetailChangeReader(
            GroupPolicySettings groupPolicySettings,
            IGpSnapshotCollector gpSnapshotCollector,
            ILogger logger,
            ICancellationTokenSource cancellationToken,
            IGpoVersionReader gpoVersionReader,
            IPolicyHistoryCacheConfiguration policyCache,
            ISnapshotInformationManager snapshotInformationManager,
            IGpReportReader gpReportReader, 
            IUnsyncedAdChangesPocketAccessor lostAdChangesPocketAccessor,
            Repository repository)
        {
            this.settings = groupPolicySettings;
            this.snapshotCollector = gpSnapshotCollector;            
            this.logger = logger;
            this.cancellationToken = cancellationToken;
            this.gpoVersionReader = gpoVersionReader;
            this.policyCache = policyCache;
            this.snapshotManager = snapshotInformationManager;
            this.gpReportReader = gpReportReader;
            // The snapshot reader is built here from the report reader and snapshot manager, so it
            // works over the same two instances the other members use.
            this.snapshotReader = new PolicySnapshotReader(gpReportReader, snapshotInformationManager);
            this.lostAdChangesPocketAccessor = lostAdChangesPocketAccessor;
            this.repository = repository;
        }

        /// <summary>
        /// Returns every parsed detail, unsynced ones included, so callers must filter on Synced.
        /// policySnapshot is the last snapshot assigned during validation, or null when none was
        /// collected or found in the cache.
        /// </summary>
        protected IEnumerable<PolicyDetailInformation> CreateSnapshotByAdChanges(IList<ADChangeElem> changes, DateTime beforeProcessChanges, out ISnapshotInformation policySnapshot)
        {            
            List<PolicyDetailInformation> policyVersionDetails = ReadPolicyVersionDetails(changes);
            ValidateChanges(policyVersionDetails, beforeProcessChanges, out policySnapshot);
            RemoveUnsyncedVersions(policyVersionDetails);
            return policyVersionDetails;
        }

        /// <summary>
        /// Logs found against parsed revisions as computer.user pairs; for example, found=4.2
        /// parsed=4.3 when the readable policy still lags the directory change.
        /// </summary>
        private static void TraceUnsyncedPolicy(PolicyDetailInformation unsyncedPolicyDetail, GroupPolicyVersion version)
        {
            ADChangeElem change = unsyncedPolicyDetail.Source;
            PolicyVersionDetail policyVersionDetail = unsyncedPolicyDetail.PolicyVersionDetail;
            Trace.TraceWarning(
                    string.Format(
                        "PolicyID {0} [{1}] found version={2}.{3} parsed={4}.{5}", 
                        policyVersionDetail.PolicyId,
                        change.ObjectPath,
                        version.ComputerRevision,
                        version.UserRevision,
                        policyVersionDetail.Version.ComputerRevision,
                        policyVersionDetail.Version.UserRevision));
        }

        /// <summary>
        /// One snapshot reference is shared across the whole loop. Each policy whose version is not
        /// already known collects a fresh snapshot and overwrites it, and the cache fallback runs
        /// only while nothing has been assigned yet.
        /// </summary>
        private void ValidateChanges(List<PolicyDetailInformation> versionsSync, DateTime timeOfSnapshot, out ISnapshotInformation snapshotInformation)
        {
            snapshotInformation = null;
            List<PolicyVersionDetail> processedVersions = new List<PolicyVersionDetail>();

            foreach (PolicyDetailInformation changedPolicyDetails in versionsSync)
            {
                PolicyVersionDetail changedPolicyVersionDetail = changedPolicyDetails.PolicyVersionDetail;
                GroupPolicyVersion freshVersion;
                // When the current version cannot be read, the detail keeps Synced false and so
                // ends up in the lost-changes pocket; -1.-1 is logged as the found version.
                if (!gpoVersionReader.TryReadPolicyVersion(changedPolicyVersionDetail.PolicyId, out freshVersion))
                {
                    TraceUnsyncedPolicy(changedPolicyDetails, new GroupPolicyVersion { ComputerRevision = -1, UserRevision = -1 });
                    continue;
                }

                bool isSynced = IsVersionSynced(freshVersion, changedPolicyVersionDetail.Version);
                changedPolicyDetails.Synced = isSynced;
                if (!isSynced)
                {
                    TraceUnsyncedPolicy(changedPolicyDetails, freshVersion);
                }

                // A new snapshot is taken unless this policy was handled earlier in the batch or
                // the cache already holds exactly this fresh version. Unsynced policies also reach
                // this check.
                if (!IsActual(processedVersions, changedPolicyVersionDetail, freshVersion))
                {
                    snapshotInformation = GpSnapshotCollector.Collect(timeOfSnapshot, changedPolicyVersionDetail.PolicyId);

                    // A failed snapshot leaves the policy out of processedVersions and the cache,
                    // so a later change for it retries. snapshotInformation still keeps what was
                    // collected.
                    if (GPSnapshotCollector.IsFailedPolicy(GpSnapshotCollector, changedPolicyVersionDetail.PolicyId))
                    {
                        Trace.TraceError("Unable to skip unchanged policy {0}, because the snapshot is failed.", changedPolicyVersionDetail.PolicyId);
                        continue;
                    }

                    processedVersions.Add(changedPolicyVersionDetail);

                    // Recording the version only after a successful collection is what lets
                    // IsActual skip this policy later.
                    SetNewPolicyVersion(changedPolicyVersionDetail.PolicyId, freshVersion, snapshotInformation);
                }

                // Falls back to the cached snapshot for this version; the reference stays null
                // when no entry matches or the manager no longer lists that snapshot.
                if (snapshotInformation == null)
                {
                    ChangedGpTemplateBySnapshot(changedPolicyVersionDetail, freshVersion, out snapshotInformation);
                }
            } 
        }

        /// <summary>
        /// Example: the cache holds 3.5 for a policy and the fresh read is 3.5, so this returns
        /// true and no snapshot is taken; a fresh 3.6 returns false.
        /// </summary>
        private bool IsActual(IList<PolicyVersionDetail> versionsSync, PolicyVersionDetail changedPolicyVersionDetail, GroupPolicyVersion freshVersion)
        {
            if (versionsSync.Any(policyVersionDetail => policyVersionDetail.PolicyId.Equals(changedPolicyVersionDetail.PolicyId)))
            {
                return true;
            }

            PolicyHistoryCache policyFromHistory;
            return policyCache.TryGet(changedPolicyVersionDetail.PolicyId, out policyFromHistory) && policyFromHistory.Version.Equals(freshVersion);
        }

        private bool ChangedGpTemplateBySnapshot(PolicyVersionDetail policyVersionDetail, GroupPolicyVersion version, out ISnapshotInformation policySnapshot)
        {
            Trace.TraceInformation("The policy {0} is missing from the change list, checking the policy cache for version {1}.{2}...", policyVersionDetail.PolicyId, version.ComputerRevision, version.UserRevision);

            policySnapshot = null;
            PolicyHistoryCache cachedVersion;
            if (!policyCache.TryGet(policyVersionDetail.PolicyId, out cachedVersion) || !cachedVersion.Version.Equals(version))
            {
                return false;
            }

            // The cache keeps only the file name, so the repository base directory is added back
            // before comparing with the manager's snapshots. The time is parsed from that path.
            var cachedSnapshotName = Path.Combine(repository.BaseDirectory, cachedVersion.SnapshotName);
            SnapshotInformation cachedSnapshotInformation = new SnapshotInformation
            {
                Name = cachedSnapshotName,
                TimeOfSnapshot = ADSnaps_Shared_functions.ParseSnapshotDateTime(cachedSnapshotName)
            };      
            // Returns true even when no listed snapshot matches, and then policySnapshot stays
            // null.
            policySnapshot = snapshotManager.Snapshots.FirstOrDefault(c => c.Equals(cachedSnapshotInformation));

            return true;
        }

        private void SetNewPolicyVersion(Guid policyId, GroupPolicyVersion version, ISnapshotInformation snapshot)
        {
            policyCache.Add(
                new PolicyHistoryCache { PolicyId = policyId, SnapshotName = Path.GetFileName( snapshot.Name ), Version = version },
                snapshot);
            
            // Saved after every addition, so versions recorded earlier in the batch survive a
            // later failure.
            policyCache.Save();
        }

        /// <summary>
        /// Both disk revisions must be at least the parsed ones: disk 4.2 against request 4.3 is
        /// unsynced because the user revision lags, while disk 5.3 against 4.3 counts as synced.
        /// </summary>
        private static bool IsVersionSynced(GroupPolicyVersion disk, GroupPolicyVersion request)
        {
            return disk.ComputerRevision >= request.ComputerRevision && disk.UserRevision >= request.UserRevision;
        }

        /// <summary>
        /// Writes the source changes of all unsynced details in one call, and nothing when all are
        /// synced. The details themselves stay in the list.
        /// </summary>
        private void RemoveUnsyncedVersions(List<PolicyDetailInformation> versions)
        {
            List<ADChangeElem> unsyncedChanges = new List<ADChangeElem>();

            foreach (PolicyDetailInformation policyVersionDetail in versions.Where(c => !c.Synced))
            {
                unsyncedChanges.Add(policyVersionDetail.Source);
            }

            if (unsyncedChanges.Any())
            {
                LostAdChangesPocketAccessor.Write(unsyncedChanges);
            }
        }

        /// <summary>
        /// Subclasses choose which directory changes to keep and parse each one; validation then
        /// mutates the returned list in place.
        /// </summary>
        protected abstract List<PolicyDetailInformation> ReadPolicyVersionDetails(IList<ADChangeElem> changes);

        /// <summary>
        /// Pairs a parsed policy version with the directory change it came from. Synced starts
        /// false and is set only when the current version could be read.
        /// </summary>
        internal class PolicyDetailInformation
        {
            private PolicyVersionDetail policyVersionDetail;
            private ADChangeElem source;
            private bool synced;
            
            public PolicyVersionDetail PolicyVersionDetail
            {
                get { return policyVersionDetail; }
                set { policyVersionDetail = value; }
            }

            public ADChangeElem Source
            {
                get { return source; }
                set { source = value; }
            }

            public bool Synced
            {
                get { return synced; }
                set { synced = value; }
            }
        }
    }
}

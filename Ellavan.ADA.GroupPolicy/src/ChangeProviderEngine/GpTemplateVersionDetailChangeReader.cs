/*
 * Builds Group Policy change records for GPOs whose version number changed in Active Directory, by
 * comparing each policy's report in the snapshot before the change with the one taken for it. Read
 * drives the flow: the inherited CreateSnapshotByAdChanges yields version-detail entries and the
 * snapshot information, PerformInitialChanges turns each usable entry into a change, and
 * ExceptConvertibleChanges drops changes the AD change mapper treats as convertible. For each
 * entry, a previous/current snapshot pair is resolved, both reports are read and matched by policy
 * GUID, and the report reader fills the entry's Change. Read also records the snapshot time in
 * TimeOfSnapshot, so callers should read it after Read returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Utils;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal class GpTemplateVersionDetailChangeReader : GpTemplateDetailChangeReader
    {
        public GpTemplateVersionDetailChangeReader(GroupPolicySettings groupPolicySettings, Ellavan.ADA.GroupPolicy.Snapshot.IGpSnapshotCollector gpSnapshotCollector, ILogger logger,
            Ellavan.Common.Services.Threading.ICancellationTokenSource cancellationToken, IGpoVersionReader gpoVersionReader, IPolicyHistoryCacheConfiguration policyCache,
            ISnapshotInformationManager snapshotInformationManager, IGpReportReader gpReportReader, IUnsyncedAdChangesPocketAccessor lostAdChangesPocketAccessor,
            Ellavan.ADA.Common.Repository.Repository repository)
            : base(groupPolicySettings, gpSnapshotCollector, logger, cancellationToken, gpoVersionReader, policyCache, snapshotInformationManager, gpReportReader, lostAdChangesPocketAccessor, repository)
        {
        }

        /// <summary>
        /// Set by each Read call: the time of the snapshot it used, or DateTime.MinValue when no
        /// snapshot information came back.
        /// </summary>
        public DateTime TimeOfSnapshot { get; set; }

        public GPChanges Read(IList<ADChangeElem> gpoChanges, DateTime adCollectionTime)
        {
            var changes = new GPChanges();
            ISnapshotInformation snapshotInformation;
            var policyVersionDetailChanges = CreateSnapshotByAdChanges(gpoChanges, adCollectionTime, out snapshotInformation);
            // The changes are computed even when no snapshot information was returned, but they
            // are only kept when it is non-null.
            var initialFileChanges = ExceptConvertibleChanges(PerformInitialChanges(policyVersionDetailChanges, snapshotInformation));

            if (snapshotInformation != null)
            {
                changes.AddRange(initialFileChanges);
            }

            TimeOfSnapshot = snapshotInformation == null ? DateTime.MinValue : snapshotInformation.TimeOfSnapshot;

            return changes;
        }

        public static bool HasVersionNumber(ADChangeDetails details)
        {
            // Case-insensitive, so a detail whose property name differs from the version-number
            // attribute only in letter case still counts.
            return details.strPropName.EqualsCaseInsensitive(AttributeNames.VERSIONNUMBER);
        }

        private List<ADChangeDetails> GetTemplateVersionChanges(ADChangeElem gpoChange)
        {
            // OfType keeps only ADChangeDetails elements of arrDetails, dropping nulls and other
            // types, before the version-number filter.
            return new List<ADChangeDetails>(gpoChange.arrDetails.OfType<ADChangeDetails>().Where(HasVersionNumber));
        }

        /// <summary>
        /// Yields one entry per version-number detail, not one per GPO: a change with two such
        /// details gives two entries, and a change with none gives none.
        /// </summary>
        protected override List<PolicyDetailInformation> ReadPolicyVersionDetails(IList<ADChangeElem> gpoChanges)
        {
            var policyDetailInformations = new List<PolicyDetailInformation>();
            foreach (var gpoChange in gpoChanges)
            {
                foreach (var detail in GetTemplateVersionChanges(gpoChange))
                {
                    var gpTemplateVersionDetail = new PolicyDetailInformation()
                    {
                        Source = gpoChange,
                        PolicyVersionDetail = PolicyVersionDetailConvertor.ConvertTo(gpoChange, detail)
                    };
                    policyDetailInformations.Add(gpTemplateVersionDetail);
                }
            }
            return policyDetailInformations;
        }

        private IEnumerable<GPChangeElem> ExceptConvertibleChanges(GPChanges gpoChanges)
        {
            return ExceptPolicyChanges.Except(gpoChanges, AdChangeDetailMapper.IsConvertible);
        }

        private GPChanges PerformInitialChanges(IEnumerable<PolicyDetailInformation> policyVersionDetails, ISnapshotInformation snapshotInformation)
        {
            var changes = new GPChanges();
            foreach (var policyVersionDetail in policyVersionDetails)
            {
                var versionDetail = policyVersionDetail.PolicyVersionDetail;
                // Unsynced entries are logged and skipped, so they never reach the snapshot lookup
                // or the report comparison.
                if (!policyVersionDetail.Synced)
                {
                    Trace.TraceWarning($"Unable to find matching change property for policy with id: {versionDetail.PolicyId}");
                    continue;
                }

                SnapshotInfoProvider snapshotInfoProvider;
                // A policy with no usable snapshot pair is logged and contributes nothing, while
                // the other policies are still processed.
                if (!TryGetSnapshotInfoProvider(GpSettings, versionDetail, snapshotInformation, out snapshotInfoProvider))
                {
                    Trace.TraceWarning($"Unable to find snapshot intervals for policy with id: {versionDetail.PolicyId}");
                }
                else
                {
                    changes.AddRange(PerformInitialChangesByPathes(snapshotInfoProvider, versionDetail));
                }
            }
            return changes;
        }

        private bool TryGetSnapshotInfoProvider(GroupPolicySettings gpSettings, PolicyVersionDetail policyVersionDetail, ISnapshotInformation snapshotInformation, out SnapshotInfoProvider snapshotInfoProvider)
        {
            snapshotInfoProvider = null;
            // Looks up the manager's own snapshot entry equal to the one from Read, so the name
            // comes from the stored list.
            var firstSnapshot = SnapshotManager.Snapshots.FirstOrDefault(snapshot => snapshot.Equals(snapshotInformation));
            var beforeChageSnapshot = GetPreviousSnapshot(SnapshotManager, firstSnapshot, policyVersionDetail);
            // Both snapshots must exist; if either is missing the out value stays null and the
            // method returns false.
            if (firstSnapshot == null || beforeChageSnapshot == null)
            {
                Trace.TraceError($"Unable to find necessary snapshots for report Group Policy {policyVersionDetail.PolicyId}");
                return false;
            }
            // Argument order is previous snapshot name first, then current; GetSnapshotInfo later
            // hands them back as Previous and Current.
            snapshotInfoProvider = new SnapshotInfoProvider(beforeChageSnapshot?.Name, firstSnapshot.Name);
            return true;
        }

        private SnapshotInformation GetPreviousSnapshot(ISnapshotInformationManager snapshotInformationManager, SnapshotInformation snapshotInformation, PolicyVersionDetail policyVersionDetail)
        {
            // The snapshot that comes before the given one is chosen for this policy's id, so
            // different policies can pair with different earlier snapshots.
            return SnapshotReader.ReadPrevious(snapshotInformation, policyVersionDetail.PolicyId);
        }

        private GPChanges PerformInitialChangesByPathes(SnapshotInfoProvider snapshotInfoProvider, PolicyVersionDetail policyVersionDetail)
        {
            Trace.TraceInformation(GpTemplateDetailChangeReaderResources.CreatingOfSnapshotGpoChanges);
            string currentTempPath = null;
            var gpoChanges = new GPChanges();
            // Any failure while reading or comparing the reports is caught, logged as a trace and
            // a FailedCollectGpChanges service record, and yields an empty result, so one bad
            // policy does not stop the rest.
            try
            {
                var snapshotPairInfo = snapshotInfoProvider.GetSnapshotInfo();

                var currentSnapshotName = snapshotPairInfo.Current.Name;
                currentTempPath = currentSnapshotName;
                var previousSnapshotName = snapshotPairInfo.Previous.Name;

                Trace.TraceInformation(string.Format(GpTemplateDetailChangeReaderResources.GpoChangesCreationForGpo, policyVersionDetail.PolicyId));
                Trace.TraceInformation("Current Path = " + currentTempPath + "\\");
                Trace.TraceInformation("Previous Path = " + previousSnapshotName + "\\");

                var policyReportFromCurrentSnapshot = GetPolicyReportByGuid(GpReportReader, currentTempPath, policyVersionDetail);

                var policyReportFromPreviousSnapshot = GetPolicyReportByGuid(GpReportReader, previousSnapshotName, policyVersionDetail);

                // Fills policyVersionDetail.Change from the difference between the previous and
                // current reports; the order of the two reports decides which side counts as old
                // and which as new.
                GpReportReader.ReadChanges(policyVersionDetail.Change, policyReportFromPreviousSnapshot, policyReportFromCurrentSnapshot);

                // At most one change is returned per policy: the entry's own Change, added only
                // after ReadChanges succeeds.
                gpoChanges.Add(policyVersionDetail.Change);

                Trace.TraceInformation(string.Format(GpTemplateDetailChangeReaderResources.GpoChangesCreatedWithCountFromGpoSnapshotsOfGpo, gpoChanges.Count, policyVersionDetail.PolicyId));
            }
            catch (Exception ex)
            {
                Trace.TraceError(GpTemplateDetailChangeReaderResources.AnErrorOccuredOnGpoChangesCollectionFromGpoSnapshot + ex);
                Logger.LogRecord(new ServiceRecord(
                    EllavanLoggingRecords.FailedCollectGpChanges,
                    GpSettings.TaskInfo.DomainName,
                    Status.error,
                    ChangeProviderType.GpTemplate.ToString()));
            }

            Trace.TraceInformation(GpTemplateDetailChangeReaderResources.CreatingOfSnapshotGpoChangesFinished);

            return gpoChanges;
        }

        private static BACKUPEDGPO GetPolicyReportByGuid(IGpReportReader reader, string path, PolicyVersionDetail policyVersionDetail)
        {
            var policyReport =
                reader.Read(path).First(
                    gpo => policyVersionDetail.PolicyId.Equals(new Guid(gpo.m_strGUID)));
            return policyReport;
        }
    }
}

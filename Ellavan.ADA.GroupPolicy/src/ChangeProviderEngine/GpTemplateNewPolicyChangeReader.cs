/*
 * Produces detailed change records for Group Policy objects newly added to the directory. Read
 * keeps only add-type Group Policy changes and parses each into a policy id and revision. It then
 * lets the base class validate them and pick a snapshot. For each synced policy, it finds that
 * policy's data in the snapshot report and fills the change from it. Read sets TimeOfSnapshot as a
 * side effect, so that value is only meaningful after a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Serialization;
using Ellavan.ADA.GroupPolicy.ChangeProviders;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Services.EllavanLogging.AuditTrail;
using Ellavan.Common.ActiveDirectory.AttributesSource;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal class GpTemplateNewPolicyChangeReader : GpTemplateDetailChangeReader
    {
        public GpTemplateNewPolicyChangeReader(GroupPolicySettings groupPolicySettings, Ellavan.ADA.GroupPolicy.Snapshot.IGpSnapshotCollector gpSnapshotCollector, IGpoVersionReader gpoVersionReader, ILogger logger,
            Ellavan.Common.Services.Threading.ICancellationTokenSource cancellationToken, IPolicyHistoryCacheConfiguration policyCache,
            ISnapshotInformationManager snapshotInformationManager, IGpReportReader gpReportReader, IUnsyncedAdChangesPocketAccessor lostAdChangesPocketAccessor,
            Ellavan.ADA.Common.Repository.Repository repository)
            : base(groupPolicySettings, gpSnapshotCollector, logger, cancellationToken, gpoVersionReader, policyCache, snapshotInformationManager, gpReportReader, lostAdChangesPocketAccessor, repository)
        {
        }

        public DateTime TimeOfSnapshot { get; set; }

        public GPChanges Read(IList<ADChangeElem> changes, DateTime beforeProcessChanges)
        {
            GPChanges gpChanges = new GPChanges();

            ISnapshotInformation snapshot;
            GPChanges details = ProduceDetailChanges(CreateSnapshotByAdChanges(changes, beforeProcessChanges, out snapshot), snapshot);

            gpChanges.AddRange(details);
            // DateTime.MinValue marks that no snapshot was chosen for this batch.
            TimeOfSnapshot = snapshot != null ? snapshot.TimeOfSnapshot : DateTime.MinValue;

            return gpChanges;
        }

        protected override List<PolicyDetailInformation> ReadPolicyVersionDetails(IList<ADChangeElem> changes)
        {
            List<PolicyDetailInformation> policyVersionDetails = new List<PolicyDetailInformation>();
                        
            foreach ( ADChangeElem change in GetChanges(changes))
            {
                GroupPolicyChangeConvertor.ConvertTo(change);

                PolicyDetailInformation policyDetailInformation = new PolicyDetailInformation
                    {
                        Source = change,
                        PolicyVersionDetail = ReadPolicyVersion(change)
                    };

                policyVersionDetails.Add(policyDetailInformation);
            }

            return policyVersionDetails;
        }

        /// <summary>
        /// new Guid throws FormatException when the change's GPO id string is not a valid GUID, and
        /// nothing here catches it, so the whole read stops.
        /// </summary>
        private static PolicyVersionDetail ReadPolicyVersion(ADChangeElem change)
        {
            GPChangeElem gpChange = GroupPolicyChangeConvertor.ConvertTo(change);

            return new PolicyVersionDetail
            {
                PolicyId = new Guid(gpChange.strGPOGuid),
                Change = gpChange,
                Version = ParseRevisionFromAction(change)
            };
        }

        /// <summary>
        /// Returns a newly constructed version instead of failing when the revision property is
        /// missing or not an integer. Otherwise the integer is converted by
        /// GroupPolicyVersion.Parse.
        /// </summary>
        private static GroupPolicyVersion ParseRevisionFromAction(ADChangeElem change)
        {
            GroupPolicyVersion groupPolicyVersion = new GroupPolicyVersion();

            if (!change.htRWObjProps.Contains(ADPropNames.cvt_revision_number))
            {
                return groupPolicyVersion;
            }

            int revision;
            if (!int.TryParse((change.htRWObjProps[ADPropNames.cvt_revision_number] as ADProp).m_value, out revision))
            {
                return groupPolicyVersion;
            }

            return GroupPolicyVersion.Parse(revision);
        }

        private IEnumerable<ADChangeElem> GetChanges(IList<ADChangeElem> changes)
        {
            bool IsNewGpTemplateChange(ADChangeElem elem)
            {
                // Only additions whose object type the Group Policy matcher accepts pass. Where is
                // lazy, so this predicate runs while ReadPolicyVersionDetails enumerates.
                return elem.ctChangeType == ChangeType.ChangeTypeAdd && GroupPolicyChangeMatcher.IsGroupPolicyChange(elem.strObjectType);
            }

            return changes.Where(IsNewGpTemplateChange);
        }

        /// <summary>
        /// Excludes the policy GPO link changes from the given changes
        /// </summary>
        /// <param name="changes">GroupPolicy changes collection</param>
        /// <returns>The range of GPChangeElem items to be reported</returns>
        private IEnumerable<GPChangeElem> SearchForIdleGpTemplateChanges(GPChanges changes)
        {
            return GpoLinkChangeConvertor.ExceptPolicyGpoLinkChanges(changes);
        }

        /// <summary>
        /// Skips unsynced policies with a warning. Every policy is skipped when the chosen snapshot
        /// is not among the manager's snapshots. Both checks run per policy, although the second
        /// depends only on the snapshot.
        /// </summary>
        private GPChanges ProduceDetailChanges(IEnumerable<PolicyDetailInformation> policyVersionDetails, ISnapshotInformation snapshot)
        {
            PolicyVersionDetail policyVersionDetail;
            GPChanges gpChanges = new GPChanges();

            foreach (PolicyDetailInformation policyVersionDetailWithRange in policyVersionDetails)
            {
                policyVersionDetail = policyVersionDetailWithRange.PolicyVersionDetail;

                if (!policyVersionDetailWithRange.Synced)
                {
                    Trace.TraceWarning("The version of the policy {0} is not synchronized, the policy will not be reported in the next state.", policyVersionDetail.PolicyId);
                    continue;
                }

                if (!IsPolicySnapshotIncluded(GpSettings, snapshot))
                {
                    Trace.TraceWarning("Change of policy {0} has been skipped, because it is out of the scope or wrong period of time for anyone's snapshot the latest or synchronized.", policyVersionDetail.PolicyId);
                    continue;
                }

                gpChanges.AddRange(ProduceDetailChanges(policyVersionDetail.Change, snapshot)); 
            }

            return gpChanges;
        }

        /// <summary>
        /// A GPO missing from the snapshot report, or a failing report read, yields an empty
        /// collection instead of an exception, so one bad policy does not stop the rest.
        /// </summary>
        private GPChanges ProduceDetailChanges(GPChangeElem change, ISnapshotInformation snapshotInformation)
        {

            Trace.TraceInformation("Processing new GPO object");
            GPChanges detailGroupPolicyChanges = new GPChanges();

            BACKUPEDGPO gpoInformation;
            if ( !IsGpoInformationFoundInSnapshot(change, snapshotInformation, out gpoInformation) )
                {
                    Trace.TraceWarning("Could not find data for Group policy {0} in snapshot, skipping the GPO's data Dump...", change.strGPOGuid);
                    return detailGroupPolicyChanges;
                }

            Trace.TraceInformation(string.Concat("Determining GPO details for template object with Id: [", change.strGPOGuid, "]"));
            Trace.TraceInformation("today's dump folder is: " + snapshotInformation.Name);

            try
            {
                GpReportReader.ReadChanges(change, gpoInformation, ChangeType.ChangeTypeAdd);
                // The change is added only after ReadChanges has filled it with the add details.
                detailGroupPolicyChanges.Add(change);
            }
            catch (Exception ex)
            {
                // Failures go both to the dumps error log and into a failure service record tagged
                // with the scope name.
                BaseSnapshotGroupPolicyChangesProvider.LogDumpsError(Logger, GpSettings.ScopeSettings.Name, ex.Message);
                Logger.LogRecord(new ServiceRecord(ex.Message, GpSettings.ScopeSettings.Name, Status.Failure, ChangeProviderType.ActiveDirectory.ToString()));
            }

            return detailGroupPolicyChanges;
        }

        /// <summary>
        /// The result comes only from whether the manager still lists a snapshot equal to the given
        /// one.
        /// </summary>
        private bool IsPolicySnapshotIncluded(GroupPolicySettings groupPolicySettings, ISnapshotInformation snapshotInformation)
        {
            return SnapshotManager.Snapshots.FirstOrDefault(c => c.Equals(snapshotInformation)) != null;
        }

        private bool IsGpoInformationFoundInSnapshot(GPChangeElem gpChange, ISnapshotInformation snapshot, out BACKUPEDGPO gpoInformation)
        {
            // The report is read from the snapshot path on every call. GUIDs are matched ignoring
            // case, and the first hit is taken.
            gpoInformation = GpReportReader.Read(snapshot.Name).FirstOrDefault(c => gpChange.strGPOGuid.EqualsCaseInsensitive(c.m_strGUID));
            return gpoInformation != null;
        }
    }
}

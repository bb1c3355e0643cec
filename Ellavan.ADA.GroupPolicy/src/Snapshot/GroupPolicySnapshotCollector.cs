/*
 * Collects a Group Policy snapshot tied to an existing Active Directory snapshot: it saves the GP
 * snapshot at the AD snapshot's time with no policy filter. It then names the result after the AD
 * snapshot and parses its time from that AD snapshot name. Only the error log name comes from the
 * save call itself.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.GroupPolicy.Snapshot
{
    #region class GroupPolicySnapshotCollector

    internal class GroupPolicySnapshotCollector :ISnapshotCollector
    {
        private CTaskInfo m_oTaskInfo;
        private ISnapshotInformation m_oADSnapInfo;
        private DataCollectionType dataCollectionType;

        public GroupPolicySnapshotCollector(CTaskInfo oTaskInfo, ISnapshotInformation oADSnapInfo, DataCollectionType dataCollectionType)
        {
            m_oTaskInfo = oTaskInfo;
            m_oADSnapInfo = oADSnapInfo;
            this.dataCollectionType = dataCollectionType;
        }

        public ISnapshotInformation Collect()
        {
            string sGPSnapshotFileName;
            string sErrorFileName;

            IEnumerable<GroupPolicyResult> policyResults;

            GPSnapshot.SaveSnapshotAndHandleErrors(m_oTaskInfo, m_oADSnapInfo.TimeOfSnapshot,
                out sGPSnapshotFileName, out sErrorFileName, out policyResults, this.dataCollectionType,
                false, null);

            ISnapshotInformation oSnapInfo = new SnapshotInformation
            {
                Name = GPSnapshot.GetGPSnapshotFromADSnapshot(m_oADSnapInfo.Name),
                TimeOfSnapshot = ADSnaps_Shared_functions.ParseSnapshotDateTime(m_oADSnapInfo.Name),
                ErrorLogName = sErrorFileName
            };

            return oSnapInfo;
        }
    }

    #endregion
}

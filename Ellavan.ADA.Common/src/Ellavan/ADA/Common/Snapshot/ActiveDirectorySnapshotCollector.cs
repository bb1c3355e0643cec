/*
 * Takes an Active Directory snapshot for one task through ADSnapshot.SaveSnapshot and reports its
 * name, error log name and time.
 */
using Ellavan.Auditing.Workflow; 

namespace Ellavan.ADA.Common.Snapshot
{
    public class ActiveDirectorySnapshotCollector : ISnapshotCollector
    {
        private CTaskInfo
            taskInfo;

        public ActiveDirectorySnapshotCollector(CTaskInfo taskInfo)
        {
            this.taskInfo = taskInfo;
        }

        public ISnapshotInformation Collect()
        {
            string sn, errlog;

            ADSnapshot.SaveSnapshot(taskInfo, out sn, out errlog, taskInfo.LogonSessionStorageEnabled, 3);

            // The time is parsed from the returned snapshot name.
            return new SnapshotInformation()
            {
                ErrorLogName = errlog,
                Name = sn,
                TimeOfSnapshot = ADSnaps_Shared_functions.ParseSnapshotDateTime(sn)
            };
        }
    }
}

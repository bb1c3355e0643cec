/*
 * Plain holder for the snapshot information and status file path that ConveyorSettingsManager
 * fills in for Exchange server conveyor runs.
 */
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Workflow.Common
{
    public class ExchangeServersConveyorSettings
    {
        private SnapshotInformation snapshot;
        private string statusFilePath;

        public SnapshotInformation Snapshot
        {
            get { return snapshot; }
            set { snapshot = value; }
        }

        public string StatusFilePath
        {
            get { return statusFilePath; }
            set { statusFilePath = value; }
        }
    }
}

/*
 * Pairs snapshot information with a status file path as settable properties.
 */
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Workflow.Common
{
    public class GroupPolicyConveyorSettings
    {
        public SnapshotInformation Snapshot { get; set; }
        public string StatusFilePath { get; set; }
    }
}

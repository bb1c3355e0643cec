/*
 * Carries the settings, report reader and snapshot manager that GpContainerChangeReader hands to
 * each change convertor as a single argument.
 */
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal class GpConvertorData
    {
        public GroupPolicySettings GpSettings { get; set; }

        public IGpReportReader GpReportReader { get; set; }

        public ISnapshotInformationManager SnapshotManager { get; set; }
    }
}

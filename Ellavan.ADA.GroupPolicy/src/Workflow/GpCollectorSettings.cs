// Added: lost from the tree; written from its callers (GroupPolicyWorkflowManager,
// GroupPolicySnapshotWorkItem, GpValidationComponentCreator): the scope's GP collector settings in
// the short-term archive, kept as 014's AdCollectorSettings are, under the name "GpCollector". The
// callers read EventsAnalyzeContinuous and DisableValidation, both of CommonCollectorSettings.
using Ellavan.ADA.Common.Settings;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpCollectorSettings : CommonCollectorSettings
    {
    }

    public class GpCollectorSettingsManager : CollectorSettingsManager<GpCollectorSettings>
    {
        public GpCollectorSettingsManager(string shortTermPath, string scopeName)
            : base(shortTermPath, scopeName, "GpCollector")
        {
        }
    }
}

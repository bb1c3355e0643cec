// Added: lost from the tree; written from its callers (ExchangeCollectorWorkItemFactory,
// WorkflowComponentFactory, ExchangeCollectWorkItem): the scope's Exchange collector settings in the
// short-term archive, kept as 014's AdCollectorSettings and 017's GpCollectorSettings are, under the
// name "ExchCollector" (011's CollectorType names ExchCollectorSettings beside them). The callers read
// EventsAnalyzeContinuous and DisableValidation, both of CommonCollectorSettings.
using Ellavan.ADA.Common.Settings;

namespace Ellavan.ADA.Exchange
{
    public class ExchCollectorSettings : CommonCollectorSettings
    {
    }

    public class ExchCollectorSettingsReader : CollectorSettingsManager<ExchCollectorSettings>
    {
        public ExchCollectorSettingsReader(string shortTermPath, string scopeName)
            : base(shortTermPath, scopeName, "ExchCollector")
        {
        }
    }
}

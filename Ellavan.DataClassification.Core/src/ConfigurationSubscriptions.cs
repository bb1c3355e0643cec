using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification
{
    /// <summary>
    /// Raised when the reporting (monitoring plans) settings node changes.
    /// </summary>
    public class ReportingSettingsSubscription : ConfigurationSubscriptionBase
    {
        public ReportingSettingsSubscription(ILogWriter logWriter)
            : base(ConfigStorePaths.ReportingSettingsNodePath, logWriter)
        {
        }
    }

    /// <summary>
    /// Raised when the data classification service's settings node changes.
    /// </summary>
    public class DdcSettingsSubscription : ConfigurationSubscriptionBase
    {
        public DdcSettingsSubscription(ILogWriter logWriter)
            : base(ConfigStorePaths.DdcSettingsNodePath, logWriter)
        {
        }
    }
}

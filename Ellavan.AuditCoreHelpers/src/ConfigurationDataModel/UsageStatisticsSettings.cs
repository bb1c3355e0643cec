/*
 * Holds a single on/off flag that starts out false.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class UsageStatisticsSettings
    {
        private bool _enabled;

        public bool Enabled
        {
            get => this._enabled;
            set => this._enabled = value;
        }
    }
}

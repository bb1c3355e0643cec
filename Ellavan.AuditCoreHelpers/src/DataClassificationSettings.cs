/*
 * Mutable holder for whether data classification is enabled; DataClassificationSettingsUpdater
 * fills it from the config server.
 */
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers
{
    public class DataClassificationSettings
    {
        private bool _enabled;

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }
    }
}

/*
 * Contract for applying a CommonSettings object to whatever holds the shared settings.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public interface ICommonSettingsUpdater
    {
        void UpdateCommonSettings(CommonSettings settings);
    }
}

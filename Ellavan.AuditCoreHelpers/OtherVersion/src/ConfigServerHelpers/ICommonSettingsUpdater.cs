using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    /// <summary>
    /// Provides the method to update <see cref="CommonSettings"/>.
    /// </summary>
    public interface ICommonSettingsUpdater
    {
        /// <summary>
        /// Updates <see cref="CommonSettings"/> in configuration server.
        /// </summary>
        /// <param name="settings">
        /// The object with new settings. May be <b>null</b> to reset configuration values
        /// to default values (see <see cref="ConfigurationDefaultValues"/>).
        /// </param>
        void UpdateCommonSettings(CommonSettings settings);
    }
}

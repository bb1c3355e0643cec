/*
 * Exposes two optional child elements of the SPA configuration section as typed properties: error
 * throttling settings and service point SSL settings. Both are read and written through the
 * ConfigurationSection indexer.
 */
using System.Configuration;

namespace Ellavan.O365.Spa.App.Configurations
{
    /// <summary>
    ///     Обработчик конфигурационной секции SPA.
    /// </summary>
    public sealed class ConfigSectionHandler : ConfigurationSection
    {
        #region Конфигурационные секции

        /// <summary>
        ///     Ограничения обработки ошибок.
        /// </summary>
        [ConfigurationProperty("errorsThrottling", IsRequired = false)]
        public ErrorsThrottlingElement ErrorsThrottling
        {
            // The string key in each getter and setter must match the name in its
            // ConfigurationProperty attribute, because the indexer looks properties up by that
            // name.
            get => (ErrorsThrottlingElement)this["errorsThrottling"];
            set => this["errorsThrottling"] = value;
        }

        /// <summary>
        ///     Свойства точки обслуживания.
        /// </summary>
        [ConfigurationProperty("servicePointProperties", IsRequired = false)]
        public SslConfigElement ServicePointProperties
        {
            get => (SslConfigElement)this["servicePointProperties"];
            set => this["servicePointProperties"] = value;
        }

        #endregion Конфигурационные секции
    }
}

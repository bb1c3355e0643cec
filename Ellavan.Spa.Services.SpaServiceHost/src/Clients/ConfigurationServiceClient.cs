/*
 * Forwards every IConfigurationService call unchanged to the Channel inherited from ClientBaseEx
 * and returns whatever the remote service returns, adding no checks or conversions. The only extra
 * behaviour is a trace entry after a ping. An instance is built either from a
 * System.Configuration.Configuration handed to the base constructor, or with no arguments, leaving
 * the setup to the base class.
 */
using Common.Logging;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Core.Audit;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients {
    internal class ConfigurationServiceClient : ClientBaseEx<IConfigurationService>, IConfigurationService {
        /// <summary>The endpoint comes from the instance program's configuration file (ServiceClientFactory).</summary>
        public ConfigurationServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Implicitly calls the parameterless ClientBaseEx constructor, so no configuration object
        /// is supplied here.
        /// </summary>
        public ConfigurationServiceClient()
        {

        }

        public AuditConfiguration GetAuditConfiguration()
        {
            return Channel.GetAuditConfiguration();
        }

        /// <summary>
        /// The backup flag is passed through as given; what it changes is decided by the service,
        /// not here.
        /// </summary>
        public void SetAuditConfiguration(AuditConfiguration config, bool backup)
        {
            Channel.SetAuditConfiguration(config, backup);
        }

        public AuditConfiguration GetRealTimeConfiguration()
        {
            return Channel.GetRealTimeConfiguration();
        }

        public void SetRealTimeConfiguration(AuditConfiguration config)
        {
            Channel.SetRealTimeConfiguration(config);
        }

        public CommonConfiguration GetCommonConfiguration()
        {
            return Channel.GetCommonConfiguration();
        }

        public void SetCommonConfiguration(CommonConfiguration config)
        {
            Channel.SetCommonConfiguration(config);
        }

        public CustomAuditItems GetSelectedAuditItems()
        {
            return Channel.GetSelectedAuditItems();
        }

        public void SetSelectedAuditItems(CustomAuditItems items)
        {
            Channel.SetSelectedAuditItems(items);
        }

        public void SetDeliverySettings(DeliverySettings settings) {
            Channel.SetDeliverySettings(settings);
        }

        public DeliverySettings GetDeliverySettings() {
            return Channel.GetDeliverySettings();
        }

        public void StartAudit()
        {
            Channel.StartAudit();
        }

        public void StopAudit()
        {
            Channel.StopAudit();
        }

        public void UpdateEventServiceConnection()
        {
            Channel.UpdateEventServiceConnection();
        }

        /// <summary>
        /// The flag goes to the service untouched; this client neither reads nor validates it.
        /// </summary>
        public void ApplyCurrentConfiguration(bool isUpdateConfigurationRequest)
        {
            Channel.ApplyCurrentConfiguration(isUpdateConfigurationRequest);
        }

        /// <summary>
        /// A single static logger shared by all instances; only Ping writes to it.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Explicit implementation, so it is reachable only through an IPingService reference; the
        /// trace is written after Channel.Ping returns, so a failing ping throws before anything is
        /// logged.
        /// </summary>
        void IPingService.Ping()
        {
            Channel.Ping();
            LOG.Trace( "Ping" );
        }
    }
}

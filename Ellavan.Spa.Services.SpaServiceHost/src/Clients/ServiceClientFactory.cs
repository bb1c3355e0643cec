/*
 * Creates the service client proxies from a System.Configuration.Configuration, offering each
 * client type two ways in: a named public Create method and an explicit
 * IContextCreationPolicy<TClient, Configuration>.Create. Both paths construct a new client on
 * every call and pass the configuration straight to its constructor. Nothing is cached or shared,
 * and the factory keeps no reference to what it returns, so the caller owns each client.
 */
using Ellavan.Spa.Common;
// using Ellavan.Spa.Common.Utils.ImportExport; -- nothing of it is used here, and Ellavan.Spa.Common.Utils is a class in this build, so the namespace cannot stand beside it.
using System.Configuration;

using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Core.Services;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients {
    /// <summary>
    /// Implementing the policy interface once per client type lets code that asks for
    /// IContextCreationPolicy&lt;T, Configuration&gt; get any of the six clients from this one
    /// object; the type argument selects which Create runs.
    /// </summary>
    internal class ServiceClientFactory :
        IContextCreationPolicy<SharePointDataServiceClient, Configuration>,
        IContextCreationPolicy<ConfigurationServiceClient, Configuration>,
        IContextCreationPolicy<TaskServiceClient, Configuration>,
        IContextCreationPolicy<HealthServiceClient, Configuration>,
        IContextCreationPolicy<StateInTimeServiceClient, Configuration>,
        IContextCreationPolicy<StatisticsCollectorServiceClient, Configuration> {

        /// <summary>
        /// Each named method repeats the matching explicit Create below; a change to how a client
        /// is built must be made in both places to keep the two paths alike.
        /// </summary>
        public SharePointDataServiceClient CreateDataService(Configuration config) {
            return new SharePointDataServiceClient( config );
        }

        public ConfigurationServiceClient CreateConfigurationService(Configuration config) {
            return new ConfigurationServiceClient( config );
        }

        public TaskServiceClient CreateTaskService(Configuration config) {
            return new TaskServiceClient( config );
        }

        public HealthServiceClient CreateHealthService(Configuration config) {
            return new HealthServiceClient( config );
        }

        public StateInTimeServiceClient CreateStateInTimeService(Configuration config) {
            return new StateInTimeServiceClient( config );
        }

        public StatisticsCollectorServiceClient CreateStatisticsCollectorService(Configuration config) {
            return new StatisticsCollectorServiceClient( config );
        }


        #region IContextCreationPolicy<SharePointDataServiceClient, Configuration> Members

        /// <summary>
        /// Explicit implementations are callable only through an interface reference, such as a
        /// variable typed IContextCreationPolicy&lt;SharePointDataServiceClient, Configuration&gt;;
        /// the config is passed on without any check.
        /// </summary>
        SharePointDataServiceClient IContextCreationPolicy<SharePointDataServiceClient, Configuration>.Create(Configuration config) {
            return new SharePointDataServiceClient( config );
        }

        ConfigurationServiceClient IContextCreationPolicy<ConfigurationServiceClient, Configuration>.Create(Configuration config) {
            return new ConfigurationServiceClient( config );
        }

        TaskServiceClient IContextCreationPolicy<TaskServiceClient, Configuration>.Create(Configuration config) {
            return new TaskServiceClient( config );
        }

        HealthServiceClient IContextCreationPolicy<HealthServiceClient, Configuration>.Create(Configuration config) {
            return new HealthServiceClient( config );
        }

        StateInTimeServiceClient IContextCreationPolicy<StateInTimeServiceClient, Configuration>.Create(Configuration config) {
            return new StateInTimeServiceClient( config );
        }

        StatisticsCollectorServiceClient IContextCreationPolicy<StatisticsCollectorServiceClient, Configuration>.Create(Configuration config) {
            return new StatisticsCollectorServiceClient( config );
        }

        #endregion IContextCreationPolicy<SharePointDataServiceClient,Configuration> Members
    }
}

/*
 * Hands out wrapped clients for five remote service interfaces and also exposes each one through a
 * matching ICreationPolicy Create method. Every getter builds a new ServiceFactory over a
 * WcfConfigurationFactory rooted at the stored assembly location. It then calls GetPingService
 * with the interface, ServiceClientFactory, the concrete client class, the current cancellation
 * token and the ping configuration. Both settable properties are read at each call, so they should
 * be assigned before clients are requested, and later changes affect only clients created
 * afterwards. Nothing is cached or tracked between calls.
 */
using System;

using Ellavan.Spa.Services.SpaServiceHost.Clients;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    internal sealed class ServiceProvider : IServiceProvider,
        Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IConfigurationService>>,
        Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.ITaskService>>,
        Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IHealthService>>,
        Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IStateInTimeService>>,
        Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IStatisticsCollectorService>>,
        IDisposable
    {
        /// <summary>
        /// Null until TaskServicePingConfiguration is assigned; the same value is passed to every
        /// GetPingService call made by this class.
        /// </summary>
        private Ellavan.Spa.Common.Configurations.IServicePingConfiguration servicePingConfiguration;

        /// <summary>
        /// Fixed at construction and handed to a new WcfConfigurationFactory each time a factory is
        /// built.
        /// </summary>
        private readonly String assemblyLocation;

        /// <summary>
        /// Starts as CancellationToken.None, so clients requested before the property is set get a
        /// token that never signals cancellation.
        /// </summary>
        private Ellavan.Common.Sit.Cancellation.CancellationToken cancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken.None;

        public ServiceProvider(String assemblyLocation)
        {
            this.assemblyLocation = assemblyLocation;
        }

        /// <summary>
        /// Although the name mentions the task service, all five getters pass this configuration,
        /// so it governs configuration, health, state-in-time and statistics clients too.
        /// </summary>
        public Ellavan.Spa.Common.Configurations.IServicePingConfiguration TaskServicePingConfiguration
        {
            get => this.servicePingConfiguration;
            set => this.servicePingConfiguration = value;
        }

        public Ellavan.Common.Sit.Cancellation.CancellationToken CancellationToken
        {
            get => this.cancellationToken;
            set => this.cancellationToken = value;
        }

        /// <summary>
        /// The five getters differ only in their type arguments: the interface that is wrapped and
        /// the concrete client class that ServiceClientFactory is asked to build.
        /// </summary>
        public Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IConfigurationService>
            GetConfigurationService()
        {
            // A new factory is built per call rather than shared, so each request reads
            // configuration through its own WcfConfigurationFactory.
            Ellavan.Spa.Common.Services.ServiceFactory<System.Configuration.Configuration> serviceFactory =
                this.BuildServiceFactory();

            return serviceFactory.GetPingService<
                Ellavan.Spa.Services.Interfaces.IConfigurationService,
                ServiceClientFactory,
                ConfigurationServiceClient>(
                this.CancellationToken,
                this.TaskServicePingConfiguration);
        }

        public Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.ITaskService>
            GetTaskService()
        {
            Ellavan.Spa.Common.Services.ServiceFactory<System.Configuration.Configuration> serviceFactory =
                this.BuildServiceFactory();

            return serviceFactory.GetPingService<
                Ellavan.Spa.Services.Interfaces.ITaskService,
                ServiceClientFactory,
                TaskServiceClient>(
                this.CancellationToken,
                this.TaskServicePingConfiguration);
        }

        public Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IHealthService>
            GetHealthService()
        {
            Ellavan.Spa.Common.Services.ServiceFactory<System.Configuration.Configuration> serviceFactory =
                this.BuildServiceFactory();

            return serviceFactory.GetPingService<
                Ellavan.Spa.Services.Interfaces.IHealthService,
                ServiceClientFactory,
                HealthServiceClient>(
                this.CancellationToken,
                this.TaskServicePingConfiguration);
        }

        public Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IStateInTimeService>
            GetStateInTimeService()
        {
            Ellavan.Spa.Common.Services.ServiceFactory<System.Configuration.Configuration> serviceFactory =
                this.BuildServiceFactory();

            return serviceFactory.GetPingService<
                Ellavan.Spa.Services.Interfaces.IStateInTimeService,
                ServiceClientFactory,
                Ellavan.Spa.Services.SpaServiceHost.Clients.StateInTimeServiceClient>(
                this.CancellationToken,
                this.TaskServicePingConfiguration);
        }

        public Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IStatisticsCollectorService>
            GetStatisticsCollectorService()
        {
            Ellavan.Spa.Common.Services.ServiceFactory<System.Configuration.Configuration> serviceFactory =
                this.BuildServiceFactory();

            return serviceFactory.GetPingService<
                Ellavan.Spa.Services.Interfaces.IStatisticsCollectorService,
                ServiceClientFactory,
                Ellavan.Spa.Services.SpaServiceHost.Clients.StatisticsCollectorServiceClient>(
                this.CancellationToken,
                this.TaskServicePingConfiguration);
        }

        /// <summary>
        /// The explicit Create implementations are reachable only through an ICreationPolicy
        /// reference and forward to the public getters, so both paths yield clients built the same
        /// way.
        /// </summary>
        Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IConfigurationService>
            Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IConfigurationService>>.Create()
        {
            return this.GetConfigurationService();
        }

        Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.ITaskService>
            Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.ITaskService>>.Create()
        {
            return this.GetTaskService();
        }

        Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IHealthService>
            Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IHealthService>>.Create()
        {
            return this.GetHealthService();
        }

        /// <summary>
        /// Both factory objects are new per call and neither is disposed here.
        /// </summary>
        private Ellavan.Spa.Common.Services.ServiceFactory<System.Configuration.Configuration> BuildServiceFactory()
        {
            return new Ellavan.Spa.Common.Services.ServiceFactory<System.Configuration.Configuration>(
                new Ellavan.Spa.Common.Services.WcfConfigurationFactory(this.assemblyLocation));
        }

        /// <summary>
        /// The body is empty: the provider owns no resources of its own, and the wrappers it
        /// returned are not disposed through it.
        /// </summary>
        public void Dispose() { }

        Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IStateInTimeService>
            Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IStateInTimeService>>.Create()
        {
            return this.GetStateInTimeService();
        }

        Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IStatisticsCollectorService>
            Ellavan.Common.Sit.CreationPolicy.
            ICreationPolicy<Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IStatisticsCollectorService>>.
            Create()
        {
            return this.GetStatisticsCollectorService();
        }
    }
}

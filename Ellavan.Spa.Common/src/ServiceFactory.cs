// Written from its callers (172 ServiceProvider, Factory, StartUtils, TaskService,
// BackgroundTaskManager): how the host service reaches the WCF services of an instance, missing
// from the tree. WcfConfigurationFactory opens the instance's configuration file it is given;
// ServiceFactory makes a client from it and pings the service (Attempts times, SleepTimeout
// milliseconds apart) before it hands the client out. IPingService is the liveness contract that
// every instance service (171) implements.
using System;
using System.Configuration;

using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Spa.Common.Configurations;

namespace Ellavan.Spa.Common.Configurations
{
    public interface IServicePingConfiguration
    {
        int Attempts { get; }

        /// <summary>Milliseconds between two ping attempts.</summary>
        int SleepTimeout { get; }
    }

    public class ServicePingConfiguration : IServicePingConfiguration
    {
        public int Attempts { get; set; }

        public int SleepTimeout { get; set; }
    }
}

namespace Ellavan.Spa.Services.Interfaces
{
    /// <summary>
    /// A liveness call every instance service answers; the host pings each one. Its callers name it
    /// under the contracts' namespace; it stands in this assembly because ServiceFactory below pings
    /// through it and the contracts assembly (Ellavan.Spa.Services.Interfaces) sits above this one.
    /// </summary>
    [System.ServiceModel.ServiceContract]
    public interface IPingService
    {
        [System.ServiceModel.OperationContract]
        void Ping();
    }
}

namespace Ellavan.Spa.Common.Services
{
    using Ellavan.Spa.Services.Interfaces;

    /// <summary>Opens the configuration file at the given path (its callers hand it the instance's SpaService.exe.config).</summary>
    public class WcfConfigurationFactory : ICreationPolicy<Configuration>
    {
        private readonly string _assemblyLocation;

        public WcfConfigurationFactory(string assemblyLocation)
        {
            _assemblyLocation = assemblyLocation ?? throw new ArgumentNullException(nameof(assemblyLocation));
        }

        public Configuration Create()
        {
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = _assemblyLocation }, ConfigurationUserLevel.None);
        }
    }

    public class ServiceFactory<TContext>
    {
        private readonly ICreationPolicy<TContext> _contextFactory;

        public ServiceFactory(ICreationPolicy<TContext> contextFactory)
        {
            _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
        }

        /// <summary>
        /// A client of TService that answered a ping. With no ping configuration it is pinged once.
        /// The last failure is reported as PingServiceFailedException; a cancelled token stops the
        /// attempts.
        /// </summary>
        public CustomResourceWrapper<TService> GetPingService<TService, TClientFactory, TClient>(CancellationToken cancellationToken, IServicePingConfiguration pingConfiguration)
            where TClientFactory : IContextCreationPolicy<TClient, TContext>, new()
            where TClient : class, TService, IDisposable
        {
            var attempts = pingConfiguration == null ? 1 : Math.Max(1, pingConfiguration.Attempts);
            var sleepTimeout = pingConfiguration == null ? 0 : pingConfiguration.SleepTimeout;
            Exception lastError = null;
            for (var attempt = 0; attempt < attempts; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                TClient client = null;
                try
                {
                    client = new TClientFactory().Create(_contextFactory.Create());
                    var ping = client as IPingService;
                    ping?.Ping();
                    return new CustomResourceWrapper<TService>(client, (service, disposing) => ((IDisposable)service).Dispose());
                }
                catch (Exception ex)
                {
                    lastError = ex;
                    client?.Dispose();
                }
                if (attempt + 1 < attempts && sleepTimeout > 0)
                    System.Threading.Thread.Sleep(sleepTimeout);
            }
            throw new PingServiceFailedException($"Service {typeof(TService).Name} did not answer its ping.", lastError);
        }
    }
}

// Written from its callers (BackgroundTaskManager, which makes one for each check or task run; the synchronization tasks through IAgentManager; SynchronizationTask, which logs the failures it throws).
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Common.Logging;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService.Tasks;
using Utils = Ellavan.Spa.Common.Utils;
using VersionMismatchException = Ellavan.Spa.Common.VersionMismatchException;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// Checks the SharePoint-side agent of the farm (the package version its data service reports)
    /// against the versions the instance works with, and deploys it to the computer set in the common
    /// configuration when it is missing or of another version. Deployments of one instance run one at
    /// a time under the lock its background task manager hands in; the managers made with that lock
    /// share whether one is running.
    /// </summary>
    internal sealed class AgentManager : IAgentManager
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        /// <summary>Whether a deployment runs, per deployment lock (that is, per instance).</summary>
        private static readonly ConditionalWeakTable<ILockPolicy, DeploymentState> DeploymentStates = new ConditionalWeakTable<ILockPolicy, DeploymentState>();

        private readonly IManagedObjectConfiguration configuration;
        private readonly IConsoleConfiguration consoleConfiguration;
        private readonly Version productVersion;
        private readonly string installDir;
        private readonly ISharePointServiceProvider serviceProvider;
        private readonly ILockPolicy deployLock;

        public AgentManager(IManagedObjectConfiguration configuration, IConsoleConfiguration consoleConfiguration, Version productVersion, string installDir,
            ISharePointServiceProvider serviceProvider, ILockPolicy deployLock, IHealthDataProvider healthProvider)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.consoleConfiguration = consoleConfiguration;
            this.productVersion = productVersion;
            this.installDir = installDir;
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.deployLock = deployLock ?? throw new ArgumentNullException(nameof(deployLock));
            // The health log is the synchronization task's: it logs what this manager throws.
        }

        public bool IsAgentDeploying(CancellationToken cancellationToken)
        {
            cancellationToken?.ThrowIfCancellationRequested();
            return DeploymentStates.GetOrCreateValue(deployLock).IsDeploying;
        }

        /// <summary>
        /// Returns when the farm's agent is of a version the instance works with. Otherwise deploys it
        /// to the computer set for it; with none set, throws AgentNotFoundException (no agent answers)
        /// or VersionMismatchException (an agent of another version answers).
        /// </summary>
        public void DeployAgentIfNeeded(CancellationToken cancellationToken)
        {
            cancellationToken?.ThrowIfCancellationRequested();

            var commonConfiguration = Utils.ExecuteWithLock(configuration, () => new CommonConfiguration(configuration.CommonConfiguration));

            Utils.ExecuteWithLock(deployLock, () =>
            {
                EndpointNotFoundException notFound;
                var agentVersion = TryGetAgentVersion(out notFound);
                if (AgentManagerHelper.IsSupportedAgentVersion(agentVersion, productVersion, GetSupportedAgents()))
                    return;

                cancellationToken?.ThrowIfCancellationRequested();

                var targetComputer = commonConfiguration.DeployConfiguration?.TargetComputer;
                if (string.IsNullOrEmpty(targetComputer))
                {
                    if (agentVersion == null)
                        throw new AgentNotFoundException(commonConfiguration.CentralAdministrationUrl, notFound);

                    throw new VersionMismatchException(productVersion, agentVersion, string.Format(CultureInfo.InvariantCulture,
                        "The SharePoint agent of version {0} is installed; version {1} is expected.", agentVersion, productVersion));
                }

                var state = DeploymentStates.GetOrCreateValue(deployLock);
                state.IsDeploying = true;
                try
                {
                    Deploy(targetComputer, agentVersion);
                }
                finally
                {
                    state.IsDeploying = false;
                }
            });
        }

        /// <summary>The package version the farm's agent reports; null when no agent answers at the farm.</summary>
        private Version TryGetAgentVersion(out EndpointNotFoundException notFound)
        {
            notFound = null;
            try
            {
                using (var dataService = serviceProvider.GetDataService())
                {
                    return dataService.Get().GetSharePointPackageVersion();
                }
            }
            catch (EndpointNotFoundException e)
            {
                Logger.Warn("The SharePoint agent does not answer.", e);
                notFound = e;
                return null;
            }
        }

        private System.Collections.Generic.ICollection<Version> GetSupportedAgents()
        {
            return (consoleConfiguration as ProxyConsoleConfigurationProvider)?.SupportedAgents;
        }

        /// <summary>
        /// The agent is a SharePoint solution that the product's setup installs on a server of the farm;
        /// that remote installer is not part of this tree, so a deployment ends in DeployAgentException,
        /// which the synchronization task logs with the target computer.
        /// </summary>
        private void Deploy(string targetComputer, Version installedVersion)
        {
            Logger.Info(string.Format(CultureInfo.InvariantCulture, "Deploying the SharePoint agent {0} to '{1}' (installed: {2}) from '{3}'...",
                productVersion, targetComputer, installedVersion?.ToString() ?? "none", installDir));

            throw new DeployAgentException(string.Format(CultureInfo.InvariantCulture,
                "The SharePoint agent cannot be deployed to '{0}' from this computer: install it there with the product's setup.", targetComputer), null);
        }

        private sealed class DeploymentState
        {
            public volatile bool IsDeploying;
        }
    }
}

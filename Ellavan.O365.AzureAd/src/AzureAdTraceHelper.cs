/*
 * Sets up tracing for a container or one of its scope items. Each public method loads the needed
 * configuration, then lets CollectorPathsProviderHelper supply a paths provider to InitTracing,
 * which resolves the short-term and logs folders and hands them to TraceInitializationHelper along
 * with a loader for the container's tracing settings.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAdResources;


namespace Ellavan.O365.AzureAd
{
    public class AzureAdTraceHelper
    {
        /// <summary>
        /// Trace-file suffixes; the reporter (104) passes InitItemId for initial runs so that their
        /// traces stand apart from the regular runs'.
        /// </summary>
        public static class InitItemIds
        {
            public const string InitItemId = "Initial";
        }

        public static void InitContainerTracing(Guid container, string suffix = null)
        {
            // Loaded outside the try, so a failure to read the container configuration reaches the
            // caller instead of being logged.
            ContainerConfigurationLoader containerConfig = ConfigurationLoaderProvider.GetContainerConfiguration(container);

            try
            {
                CollectorPathsProviderHelper.ExecuteAction(paths => InitTracing(paths, container, containerConfig.ContainerName, suffix: suffix));
            }
            catch (Exception ex)
            {
                // Errors while initializing tracing are only logged and not rethrown.
                Trace.TraceError("Failed load scope of the number {0} for init tracing, {1}", container, ex.ToString());
            }
        }


        public static void InitItemTracing(Guid container, Guid item, string suffix = null)
        {
            // Both configurations load outside the try, so their failures reach the caller.
            ScopeConfigurationLoader scopeConfig = ConfigurationLoaderProvider.GetScopeItemConfiguration(container, item);
            ContainerConfigurationLoader containerConfig = ConfigurationLoaderProvider.GetContainerConfiguration(container);

            try
            {
                CollectorPathsProviderHelper.ExecuteAction(paths => InitTracing(paths, container, containerConfig.ContainerName, item, scopeConfig.ScopeItemName, suffix));
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed load scope of the number {0} for init tracing, {1}", container, ex.ToString());
            }
        }


        /// <summary>
        /// The container id arrives as auditedSystem; scopeId defaults to Guid.Empty, which selects
        /// container tracing.
        /// </summary>
        private static void InitTracing(ICollectorPathsProvider collectorPathsProvider, Guid auditedSystem, string containerName, Guid scopeId = new Guid(), string scopeItemName = null, string suffix = null)
        {
            // Folders are looked up by the audited-system id from CollectorResources, not by the
            // container id passed in.
            Guid auditedSystemGuid = new Guid(CollectorResources.AuditedSystemGuidString);

            string shortTermPath = collectorPathsProvider.GetShortTermPath(auditedSystemGuid);
            string logsPath = collectorPathsProvider.GetLogsPath(auditedSystemGuid);

            var tracingSettingsManager = new TracingSettingsManager(shortTermPath);

            if (scopeId == Guid.Empty)
            {
                TraceInitializationHelper.InitContainerTracing(
                    auditedSystem, containerName, shortTermPath, logsPath,
                    () => tracingSettingsManager.LoadByContainer(auditedSystem), suffix);
            }
            else
            {
                // Scope-item tracing also loads its settings by container, so all items of one
                // container get the same tracing settings.
                TraceInitializationHelper.InitScopeItemTracing(auditedSystem, containerName, scopeId,
                    scopeItemName, shortTermPath, logsPath,
                    () => tracingSettingsManager.LoadByContainer(
                        auditedSystem
                    ),
                    suffix);
            }
        }
    }
}

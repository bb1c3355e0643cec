/*
 * Starts trace output for an Exchange Online container or for one of its scope items. Both public
 * entry points load configuration first, then run InitTracing through CollectorPathsProviderHelper
 * with a paths provider. InitTracing picks container or item tracing by whether the item id is
 * empty, and gives the chosen initializer a deferred settings loader. Exceptions thrown inside the
 * action are traced rather than rethrown, so tracing setup does not stop the caller.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;
    using System.Diagnostics;
    using Ellavan.AuditCoreHelpers;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
    using Ellavan.Auditing.Services;
    using Ellavan.Common.Services;
    using Ellavan.O365.ExchangeOnlineResources;

    public class ExchangeOnlineTraceHelper
    {
        public static void InitItemTracing(Guid container, Guid item, string additionalSuffix = null)
        {
            // Configuration is loaded outside the try block, so a failure here propagates to the
            // caller instead of being traced.
            var scopeConfig = ConfigurationLoaderProvider.GetScopeItemConfiguration(container, item);

            var containerConfig = ConfigurationLoaderProvider.GetContainerConfiguration(container);

            try
            {
                CollectorPathsProviderHelper.ExecuteAction(cpp =>
                    {
                        InitTracing(
                            cpp,
                            container,
                            containerConfig.ContainerName,
                            item,
                            scopeConfig.ScopeItemName,
                            additionalSuffix);
                    });
            }
            catch (Exception ex)
            {
                // Only the container id is logged, not the item id.
                Trace.TraceError("Failed to init item tracing {0}. {1}", container, ex.ToString());
            }
        }

        public static void InitContainerTracing(Guid container, string additionalSuffix = null)
        {
            var containerConfig = ConfigurationLoaderProvider.GetContainerConfiguration(container);

            try
            {
                CollectorPathsProviderHelper.ExecuteAction(cpp =>
                    {
                        // Passing Guid.Empty with no item name makes InitTracing take its
                        // container branch.
                        InitTracing(
                            cpp,
                            container, 
                            containerConfig.ContainerName,
                            Guid.Empty,
                            null,
                            additionalSuffix);
                    });
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to init container tracing {0}. {1}", container, ex.ToString());
            }
        }

        private static void InitTracing(
            ICollectorPathsProvider cpp, 
            Guid containerId, 
            string containerName, 
            Guid itemId, 
            string itemName, 
            string additionalSuffix)
        {
            // All paths come from the collector's fixed audited system GUID in resources, not from
            // the container id. The short-term path also seeds the tracing settings manager.
            var tracingSettingsManager = new TracingSettingsManager(cpp.GetShortTermPath(new Guid(CollectorResources.AuditedSystemGuidString)));
            
            Func<TracingSettings> traceSettingsLoader;

            // Guid.Empty marks container-level tracing, so a scope item whose id is empty would
            // also be traced as a container.
            if (itemId == Guid.Empty)
            {
                traceSettingsLoader = () => tracingSettingsManager.LoadByContainer(containerId);
                    
                TraceInitializationHelper.InitContainerTracing(
                    containerId,
                    containerName,
                    cpp.GetShortTermPath(new Guid(CollectorResources.AuditedSystemGuidString)),
                    cpp.GetLogsPath(new Guid(CollectorResources.AuditedSystemGuidString)),
                    traceSettingsLoader, additionalSuffix);
                    
                return;
            }

            // The loader lambda captures itemId, so settings are read when the initializer invokes
            // it, not here.
            traceSettingsLoader = () => tracingSettingsManager.LoadByItem(itemId);

            TraceInitializationHelper.InitScopeItemTracing(
                containerId,
                containerName,
                itemId,
                itemName,
                cpp.GetShortTermPath(new Guid(CollectorResources.AuditedSystemGuidString)),
                cpp.GetLogsPath(new Guid(CollectorResources.AuditedSystemGuidString)),
                traceSettingsLoader, additionalSuffix);
        }
    }
}

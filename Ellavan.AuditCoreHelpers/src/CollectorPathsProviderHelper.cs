/*
 * Runs a caller's action with a collector path provider. It prefers the registry-backed provider
 * and falls back to the default provider when building the registry one throws.
 */
using System;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers
{
    public static class CollectorPathsProviderHelper
    {
        public static void ExecuteAction(Action<ICollectorPathsProvider> action)
        {
            ICollectorPathsProvider collectorPathsProvider;
            Exception exception = null;
            try
            {
                collectorPathsProvider = CollectorPathsProviderBuilder.GetDataSourcePathProvider();
            }
            catch (Exception ex)
            {
                Trace.TraceError("CollectorPathsProviderHelper::ExecuteAction. Error: {0}", ex);
                exception = ex;
                collectorPathsProvider = CollectorPathsProviderBuilder.GetDataSourceDefaultPathProvider();
            }
            action.Invoke(collectorPathsProvider);
            // The build error is traced again only after the action returns; an exception from the
            // action itself propagates and skips this second trace.
            if (exception != null)
            {
                Trace.TraceError("CollectorPathsProviderHelper::ExecuteAction. Error: {0}", exception);
            }
        }
    }
}

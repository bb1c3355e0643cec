using System;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers
{
    /// <summary>
    /// Class allows to get <see cref="ICollectorPathsProvider"/> instance with logging layer.
    /// </summary>
    public static class CollectorPathsProviderHelper
    {
        /// <summary>
        /// Try to get <see cref="ICollectorPathsProvider"/> instance.
        /// If getting of the provider failed then uses the default path provider. Executes <paramref name="action"/>.
        /// </summary>
        /// <param name="action">Action which should be executed with need data source path provider.</param>
        public static void ExecuteAction(Action<ICollectorPathsProvider> action)
        {
            // Stays null unless the builder call succeeds or the default provider is used in the
            // catch block.
            ICollectorPathsProvider dataSourcePathProvider = null;
            Exception exception = null;
            try
            {
                ICollectorPathsProvider provider = CollectorPathsProviderBuilder.GetDataSourcePathProvider();
                dataSourcePathProvider = provider;
            }
            catch (Exception ex)
            {
                Trace.TraceError("GetOrAddDataCollectionCommandNodePath failed with error: {0}", ex);
                exception = ex;
                // If the default provider also throws, the exception propagates and the action is
                // never run.
                dataSourcePathProvider = CollectorPathsProviderBuilder.GetDataSourceDefaultPathProvider();
            }
            // The action always gets a provider, the default one when the normal one could not be
            // built. The saved error is traced again afterwards, so it also appears after anything
            // the action logs.
            action(dataSourcePathProvider);
            if (exception != null)
            {
                Trace.TraceError("GetOrAddDataCollectionCommandNodePath failed with error: {0}", exception);
            }
        }
    }
}

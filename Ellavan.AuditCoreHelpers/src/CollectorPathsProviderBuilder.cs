/*
 * Builds collector path providers: a primary one backed by a new registry data path resolver, and
 * a fallback backed by the default resolver's instance.
 */
using Ellavan.Common.DataPathResolver;

namespace Ellavan.AuditCoreHelpers
{
    public static class CollectorPathsProviderBuilder
    {
        public static ICollectorPathsProvider GetDataSourcePathProvider()
        {
            return new RegistryCollectorPathsProvider(RegistryDataPathResolver.CreateInstance());
        }

        public static ICollectorPathsProvider GetDataSourceDefaultPathProvider()
        {
            return new DefaultCollectorPathsProvider(DefaultDataPathResolver.Instance);
        }
    }
}

/*
 * Picks the snapshot path provider for one host item. Get looks up the item's instance
 * configuration by key and, when one exists, wraps it in the path provider that matches the
 * snapshot type fixed at construction.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Manager
{
    using System;

    using Ellavan.O365.Spa.Core.Configurations;
    using Ellavan.O365.Spa.Sit.Collect.Snapshot;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Core.Configurations;

    internal class ContainerSnapshotPathProvider : IContextProvider<HostItemKey, IItemSnapshotPathProvider>
    {
        private readonly IHostConfigurationManager<HostItemKey, InstanceConfiguration> _configurationManager;

        private readonly SnapshotType _snapshotType;

        public ContainerSnapshotPathProvider(
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager,
            SnapshotType snapshotType)
        {
            _configurationManager = Throw.IfNullElseReturn(configurationManager, nameof(configurationManager));
            _snapshotType = Throw.IfNullElseReturn(snapshotType, nameof(snapshotType));
        }

        public IItemSnapshotPathProvider Get(HostItemKey context)
        {
            // A missing configuration makes Get return null rather than throw, so callers must
            // handle a null provider.
            var configuration = _configurationManager.TryGetItemByKey(context);
            if (configuration != null)
            {
                switch (_snapshotType)
                {
                    // Sit and Teams share one path layout; only Aic uses the separate provider.
                    case SnapshotType.Sit:
                    case SnapshotType.Teams:
                        return new ItemSnapshotPathProvider(configuration);
                    case SnapshotType.Aic:
                        return new ItemAicSnapshotPathProvider(configuration);
                    default:
                        // Any SnapshotType value without a case here throws, even when a
                        // configuration was found.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return null;
        }
    }
}

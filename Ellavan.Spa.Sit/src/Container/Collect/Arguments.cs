/*
 * Extends the shared collect arguments, which hold the container, collect settings and collection
 * storage, with the service manager that the collect task in this namespace reads after casting
 * its arguments back to this type.
 */
namespace Ellavan.Spa.Sit.Container.Collect
{
    using System;
    using Ellavan.Spa.Common.Sit.Config;
    using Ellavan.Spa.Common.Sit.Task.Container;
    using Ellavan.Spa.Sit.Container.SitServiceManager;

    internal class Arguments : Common.Sit.Task.Container.Collect.Arguments
    {
        private readonly ISitServiceManager sitServiceManager;

        public Arguments(Guid container, CollectSettings settings, CollectionDataStorage collectionDataStorage, ISitServiceManager sitServiceManager)
            : base(container, settings, collectionDataStorage)
        {
            this.sitServiceManager = sitServiceManager;
        }

        public ISitServiceManager SitServiceManager
        {
            get
            {
                return this.sitServiceManager;
            }
        }
    }
}

/*
 * Adds the service manager to the shared failed-items arguments, which carry only the container
 * id; the failed-items task in this namespace casts back to this type to reach it.
 */
namespace Ellavan.Spa.Sit.Container.CollectFailedItems
{
    using System;

    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.Task.Container;
    using Ellavan.Spa.Sit.Container.SitServiceManager;

    internal class Arguments : Common.Sit.Task.Container.CollectFailedItems.Arguments
    {
        private readonly ISitServiceManager sitServiceManager;

        public Arguments(Guid container, ISitServiceManager sitServiceManager)
            : base(container)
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

/*
 * Adds the service manager to the shared single-item arguments, which hold the container and item
 * instance key; the item task casts back to this type to reach it.
 */
namespace Ellavan.Spa.Sit.Container.CollectItem
{
    using System;
    using Ellavan.Spa.Common.Sit.UI;
    using Ellavan.Spa.Sit.Container.SitServiceManager;

    internal class Arguments : Common.Sit.Task.Container.CollectItem.Arguments
    {
        private readonly ISitServiceManager sitServiceManager;

        public Arguments(Guid container, string sitItemInstanceKey, ISitServiceManager sitServiceManager) : base(container, sitItemInstanceKey)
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

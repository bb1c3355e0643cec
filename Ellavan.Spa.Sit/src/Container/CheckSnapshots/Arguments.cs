/*
 * Carries the container id to the base task arguments and adds the service manager that the
 * snapshot-check task calls; the manager is stored as given, with no null check.
 */
namespace Ellavan.Spa.Sit.Container.CheckSnapshots
{
    using System;
    using Ellavan.Spa.Common.Sit.Task.Container;
    using Ellavan.Spa.Common.Sit.UI;
    using Ellavan.Spa.Sit.Container.SitServiceManager;

    internal class Arguments : ContainerTaskArguments
    {
        private readonly ISitServiceManager sitServiceManager;

        public Arguments(Guid containerId, ISitServiceManager sitServiceManager)
            : base(containerId)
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

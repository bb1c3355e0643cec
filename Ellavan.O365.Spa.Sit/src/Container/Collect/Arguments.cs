/*
 * Extends the shared collect arguments with the container collect manager and the license manager.
 * The O365 collect task casts to this type to reach both of them.
 */
using System;

using Common.Logging;

using Ellavan.O365.Spa.Sit.Collect.Manager;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Container.Collect;

namespace Ellavan.O365.Spa.Sit.Container.Collect
{
    internal class Arguments : Ellavan.Spa.Common.Sit.Task.Container.Collect.Arguments
    {
        private readonly IContainerCollectManager _containerCollectManager;
        private readonly ILicenseManager _licenseManager;

        public Arguments(System.Guid containerId, CollectSettings collectSettings, CollectionDataStorage collectionDataStorage, IContainerCollectManager containerCollectManager, ILicenseManager licenseManager)
            : base(containerId, collectSettings, collectionDataStorage)
        {
            // Both dependencies go through Throw.IfNullElseReturn when the object is constructed,
            // so the checks happen once here instead of in the task.
            _containerCollectManager = Throw.IfNullElseReturn(containerCollectManager, nameof(containerCollectManager));
            _licenseManager = Throw.IfNullElseReturn(licenseManager, nameof(licenseManager));
        }

        public IContainerCollectManager ContainerCollectManager => _containerCollectManager;

        public ILicenseManager LicenseManager => _licenseManager;        
    }
}

/*
 * Holds the dependencies for the AIC collect task: the container id (stored by the base), collect
 * settings, data storage, collect manager, status registrator, license manager and a refreshable
 * provider of container configurations.
 */
using System;
using System.Collections.Generic;

using Ellavan.O365.Spa.Sit.Collect.Manager;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Container.CollectAic
{
    internal class Arguments : Ellavan.Spa.Common.Sit.Task.Container.ContainerTaskArguments
    {
        private readonly IStatusRegistrator _statusRegistrator;
        private readonly ILicenseManager _licenseManager;
        private readonly CollectSettings _collectSettings;
        private readonly CollectionDataStorage _collectionDataStorage;
        private readonly IContainerCollectManager _containerCollectManager;
        /// <summary>
        /// The task refreshes this provider and then reads it to decide whether the container is
        /// active.
        /// </summary>
        private readonly IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> _containersRefreshableProvider;

        public Arguments(Guid containerId, CollectSettings collectSettings, CollectionDataStorage collectionDataStorage, IContainerCollectManager containerCollectManager, IStatusRegistrator statusRegistrator, ILicenseManager licenseManager, IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containersRefreshableProvider) : base(containerId)
        {
            // Unlike the other arguments, this provider is stored without the
            // Throw.IfNullElseReturn check.
            _containersRefreshableProvider = containersRefreshableProvider;
            _statusRegistrator = Throw.IfNullElseReturn(statusRegistrator, nameof(statusRegistrator));
            _containerCollectManager = Throw.IfNullElseReturn(containerCollectManager, nameof(containerCollectManager));
            _collectSettings = Throw.IfNullElseReturn(collectSettings, nameof(collectSettings));
            _collectionDataStorage = Throw.IfNullElseReturn(collectionDataStorage, nameof(collectionDataStorage));
            _licenseManager = Throw.IfNullElseReturn(licenseManager, nameof(licenseManager));
        }

        /// <summary>
        /// The shown task registers status through its own IStatusRegistrator parameter, not
        /// through this property.
        /// </summary>
        public IStatusRegistrator StatusRegistrator => _statusRegistrator;

        public IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> ContainersRefreshableProvider => _containersRefreshableProvider;

        public ILicenseManager LicenseManager => _licenseManager;

        /// <summary>
        /// The same settings object passed to the constructor is exposed here under the name
        /// LastAicCollectSettings.
        /// </summary>
        public CollectSettings LastAicCollectSettings => _collectSettings;

        /// <summary>
        /// The storage passed in as collectionDataStorage is exposed here as
        /// CollectionAicDataStorage.
        /// </summary>
        public CollectionDataStorage CollectionAicDataStorage => _collectionDataStorage;

        public IContainerCollectManager ContainerCollectManager => _containerCollectManager;
    }
}

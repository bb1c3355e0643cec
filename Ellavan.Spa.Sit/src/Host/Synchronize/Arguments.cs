/*
 * Bundles the inputs of the synchronize task into one immutable holder. Each value is stored once
 * by the constructor and exposed through a getter-only property. The holder includes providers for
 * common and per-container configuration, a license manager, an event handler and a consumer for
 * available containers. It also carries two shared mutable maps keyed by container id, and two
 * factories: one builds a database facade from a container id, and the other builds a task manager
 * from a container id and a facade. The maps are held by reference, so any changes the task makes
 * to them are visible to every other holder of the same maps.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;

namespace Ellavan.Spa.Sit.Host.Synchronize
{
    internal class Arguments : TaskArguments
    {
        #region Class properties
        /// <summary>
        /// In the stop task, the same-named policy is held while the task manager map is changed.
        /// </summary>
        public ILockPolicy ContainerTaskManagerLockPolicy { get { return _containerTaskManagerLockPolicy; } }
        public ILicenseManager LicenseManager { get { return _licenseManager;	} }  
        public IProvider<CommonConfiguration> CommonConfigurationProvider { get { return _commonConfigurationProvider; } }
        /// <summary>
        /// The configurations are keyed by Guid, the same key type the two container maps use.
        /// </summary>
        public IProvider<Dictionary<Guid, ContainerConfiguration>> ContainersConfigurationsProvider { get { return _containersConfigurationsProvider; } }
        public IEventHandler<EventArgs> HistoricalSessionUploadedToRemoteStorageHandler { get { return _historicalSessionUploadedToRemoteStorageHandler; } }
        /// <summary>
        /// The consumer receives a map from Guid to a sequence of HostItemKey values.
        /// </summary>
        public IConsumer<IDictionary<Guid, IEnumerable<HostItemKey>>> AvailableContainersConsumer { get { return _availableContainersConsumer; } }
        /// <summary>
        /// This is the caller's map itself, not a copy, so entries added or removed here are
        /// shared.
        /// </summary>
        public IDictionary<Guid, IDatabaseFacade> ContainerDatabaseFacadeMap { get { return _containerDatabaseFacadeMap; } }
        /// <summary>
        /// This map is also shared by reference. The stop task removes entries from a map of this
        /// same type in place.
        /// </summary>
        public IDictionary<Guid, IContainerBackgroundTaskManager> ContainerTaskManagerMap { get { return _containerTaskManagerMap; } }
        /// <summary>
        /// Building a task manager needs both a container id and a facade, so a facade for that id
        /// must exist first, for example one made by DatabaseFacadeFactory.
        /// </summary>
        public Func<Guid, IDatabaseFacade, IContainerBackgroundTaskManager> ContainerBackgroundTaskManagerFactory { get { return _containerBackgroundTaskManagerFactory; } }
        public Func<Guid, IDatabaseFacade> DatabaseFacadeFactory { get { return _databaseFacadeFactory; } }
        /// <summary>
        /// A parameterless callback that is kept here and invoked only by whatever code the task
        /// runs.
        /// </summary>
        public Action UpdateDisplayState { get { return _updateDisplayState; } }
        #endregion

        #region Class variables
        private readonly ILockPolicy _containerTaskManagerLockPolicy;
        private readonly ILicenseManager _licenseManager;
        private readonly IProvider<CommonConfiguration> _commonConfigurationProvider;
        private readonly IProvider<Dictionary<Guid, ContainerConfiguration>> _containersConfigurationsProvider;
        private readonly IEventHandler<EventArgs> _historicalSessionUploadedToRemoteStorageHandler;
        private readonly IConsumer<IDictionary<Guid, IEnumerable<HostItemKey>>> _availableContainersConsumer;
        private readonly IDictionary<Guid, IDatabaseFacade> _containerDatabaseFacadeMap;
        private readonly IDictionary<Guid, IContainerBackgroundTaskManager> _containerTaskManagerMap;
        private readonly Func<Guid, IDatabaseFacade, IContainerBackgroundTaskManager> _containerBackgroundTaskManagerFactory;
        private readonly Func<Guid, IDatabaseFacade> _databaseFacadeFactory;
        private readonly Action _updateDisplayState;
        #endregion

        #region Constructors
        /// <summary>
        /// Arguments are stored as given, with no null checks, unlike Refresher and Stopper, which
        /// use Throw.IfNullElseReturn. A null value therefore only fails when the task first uses
        /// it.
        /// </summary>
        public Arguments(ILockPolicy containerTaskManagerLockPolicy, ILicenseManager licenseManager,
            IProvider<CommonConfiguration> commonConfigurationProvider, IProvider<Dictionary<Guid, ContainerConfiguration>> containersConfigurationsProvider,
            IEventHandler<EventArgs> historicalSessionUploadedToRemoteStorageHandler, IConsumer<IDictionary<Guid, IEnumerable<HostItemKey>>> availableContainersConsumer,
            IDictionary<Guid, IDatabaseFacade> containerDatabaseFacadeMap, IDictionary<Guid, IContainerBackgroundTaskManager> containerTaskManagerMap,
            Func<Guid, IDatabaseFacade, IContainerBackgroundTaskManager> containerBackgroundTaskManagerFactory, Func<Guid, IDatabaseFacade> databaseFacadeFactory,
            Action updateDisplayState)
        {
            _containerTaskManagerLockPolicy = containerTaskManagerLockPolicy;
            _commonConfigurationProvider = commonConfigurationProvider;
            _containersConfigurationsProvider = containersConfigurationsProvider;
            _availableContainersConsumer = availableContainersConsumer;
            _containerDatabaseFacadeMap = containerDatabaseFacadeMap;
            _containerTaskManagerMap = containerTaskManagerMap;
            _historicalSessionUploadedToRemoteStorageHandler = historicalSessionUploadedToRemoteStorageHandler;
            _containerBackgroundTaskManagerFactory = containerBackgroundTaskManagerFactory;
            _databaseFacadeFactory = databaseFacadeFactory;
            _updateDisplayState = updateDisplayState;
            _licenseManager = licenseManager;
        }
        #endregion
    }
}

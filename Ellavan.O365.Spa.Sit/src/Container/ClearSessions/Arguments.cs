/*
 * Holds the inputs of the session-clearing container task: a UI manager facade, a lock policy for
 * the task, a provider of collector sessions and a provider of the configurations of all
 * containers, keyed by container id.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Deprecated;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.O365.Spa.Sit.Container.ClearSessions
{
    internal class Arguments : TaskArguments
    {
        /// <summary>
        /// The facade is set only in the constructor and exposed read-only through UIManagerFacade,
        /// unlike the other three dependencies, which have public setters.
        /// </summary>
        private readonly StateInTimeUIManagerFacade _uiManagerFacade;
        
        public Arguments(
            StateInTimeUIManagerFacade uiManagerFacade,
            ILockPolicy taskLockPolicy,
            IProvider<ICollectorSessionsExtended> collectorSessionProvider,
            IProvider<Dictionary<Guid, ContainerConfiguration>> containerConfigurationProvider)

        {
            _uiManagerFacade = uiManagerFacade;
            TaskLockPolicy = taskLockPolicy;
            CollectorSessionProvider = collectorSessionProvider;
            ContainerConfigurationProvider = containerConfigurationProvider;
        }
        
        public StateInTimeUIManagerFacade UIManagerFacade => _uiManagerFacade;
        public ILockPolicy TaskLockPolicy { get; set; }
        public IProvider<ICollectorSessionsExtended> CollectorSessionProvider { get; set; }
        public IProvider<Dictionary<Guid, ContainerConfiguration>> ContainerConfigurationProvider { get; set; }
    }
}

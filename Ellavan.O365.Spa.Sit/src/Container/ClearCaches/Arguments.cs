/*
 * Bundles the dependencies of the cache-clearing container task: a lock policy the task holds for
 * its whole run, the impersonation cache it refreshes, the persisted per-container collection data
 * it prunes, and the provider of current container configurations that decides which entries are
 * stale.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;

namespace Ellavan.O365.Spa.Sit.Container.ClearCaches
{
    internal class Arguments : TaskArguments
    {
        /// <summary>
        /// Stores each argument as given; no value is checked for null here.
        /// </summary>
        public Arguments(
            ILockPolicy taskLockPolicy,
            ImpersonationCache impersonationCache,
            IPersistentKeyedCollection<Guid, CollectionData> collectionDataPersistentDictionary,
            IProvider<Dictionary<Guid, ContainerConfiguration>> containerConfigurationProvider)
        {
            TaskLockPolicy = taskLockPolicy;
            ImpersonationCache = impersonationCache;
            CollectionDataPersistentDictionary = collectionDataPersistentDictionary;
            ContainerConfigurationProvider = containerConfigurationProvider;
        }
        
        public ILockPolicy TaskLockPolicy { get; set; }
        public ImpersonationCache ImpersonationCache { get; set; }
        public IPersistentKeyedCollection<Guid, CollectionData> CollectionDataPersistentDictionary { get; set; }
        public IProvider<Dictionary<Guid, ContainerConfiguration>> ContainerConfigurationProvider { get; set; }
    }
}

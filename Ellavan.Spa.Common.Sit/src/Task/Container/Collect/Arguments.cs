/*
 * Holds the base inputs shared by the collection tasks: the settings of the current collection and
 * the storage that records the last collection once the task action has run.
 */
using System;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Common.Sit.Task.Container.Collect
{
    internal abstract class Arguments: ContainerTaskArguments
    {
        private readonly CollectSettings lastCollectSettings;
        private readonly CollectionDataStorage collectionDataStorage;

        /// <summary>
        /// The values are stored as given, with no null check.
        /// </summary>
        public Arguments(Guid containerId, CollectSettings lastCollectSettings, CollectionDataStorage collectionDataStorage)
            : base(containerId)
        {
            this.lastCollectSettings = lastCollectSettings;
            this.collectionDataStorage = collectionDataStorage;
        }

        public CollectSettings LastCollectSettings => lastCollectSettings;

        public CollectionDataStorage CollectionDataStorage => collectionDataStorage;
    }
}

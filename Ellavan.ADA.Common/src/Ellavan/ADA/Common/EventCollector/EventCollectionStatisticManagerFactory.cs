/*
 * Two factories build EventCollectionStatisticManager instances for one scope item, and both place
 * the main and backup files in the repository's real-time directory. They differ only in the data
 * set whose file names they use and in the resource format string that turns the scope item id
 * into the lock name. This keeps regular and root statistics in separate files, each with its own
 * lock name format.
 */
using System;
using System.IO;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.Common.EventCollector
{
    public class EventCollectionStatisticManagerFactory : IEventCollectionStatisticManagerFactory
    {
        readonly Guid scopeItemId;
        readonly string path;
        readonly string backupPath;

        /// <summary>
        /// The paths are built once here, and every manager created later shares them.
        /// </summary>
        public EventCollectionStatisticManagerFactory(Guid scopeItemId, Repository.Repository repository)
        {
            this.scopeItemId = scopeItemId;
            this.path = Path.Combine(repository.RealTimeDirectory, EventCollectionStatisticDataSet.DataFileName);
            this.backupPath = Path.Combine(repository.RealTimeDirectory, EventCollectionStatisticDataSet.BackupDataFileName);
        }

        /// <summary>
        /// Each call returns a new manager with its own lock object; disposing the manager releases
        /// that lock.
        /// </summary>
        public EventCollectionStatisticManager CreateStatisticManager()
        {
            return new EventCollectionStatisticManager(scopeItemId, string.Format(Properties.Resources.DataSetId, scopeItemId), path, backupPath);
        }
    }

    public class EventCollectionStatisticManagerRootFactory : IEventCollectionStatisticManagerFactory
    {
        readonly Guid scopeItemId;
        readonly string path;
        readonly string backupPath;

        public EventCollectionStatisticManagerRootFactory(Guid scopeItemId, Repository.Repository repository)
        {
            this.scopeItemId = scopeItemId;
            this.path = Path.Combine(repository.RealTimeDirectory, RootEventCollectionStatisticDataSet.DataFileName);
            this.backupPath = Path.Combine(repository.RealTimeDirectory, RootEventCollectionStatisticDataSet.BackupDataFileName);
        }

        public EventCollectionStatisticManager CreateStatisticManager()
        {
            return new EventCollectionStatisticManager(scopeItemId, string.Format(Properties.Resources.RootDataSetId, scopeItemId), path, backupPath);
        }
    }
}

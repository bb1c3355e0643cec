namespace Ellavan.Spa.Common.Sit.Task.Container
{
    using System;
    using Ellavan.Spa.Common.Core.Tasks;

    public interface IContainerBackgroundTaskManager : IBackgroundTaskManager, IDisposable
    {
        // If snapshot is already in progress wait for snapshot and collect next one.
        void Collect(string itemName);

        /// <summary>
        /// Queues collection again for items that previously failed.
        /// </summary>
        void CollectFailedItems();

        /// <summary>
        /// Raised after the zero session reaches the database, and after a historical session
        /// reaches remote storage.
        /// </summary>
        event EventHandler OnZeroSessionUploadedToDatabase;

        event EventHandler OnHistoricalSessionUploadedOnRemoteStorage;
    }
}

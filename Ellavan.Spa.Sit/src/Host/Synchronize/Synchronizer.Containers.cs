namespace Ellavan.Spa.Sit.Host.Synchronize
{
    using System;

    /// <summary>
    /// The other half of this partial class is lost; its per-container steps are written from the
    /// database-facade steps beside them (AddDatabaseFacade, RemoveDatabaseFacade): a container's
    /// task manager is built on the container's database facade (added just before it in
    /// Synchronize), kept and started; removing it stops it within the configured timeout,
    /// disposes it and forgets it.
    /// </summary>
    internal partial class Synchronizer
    {
        private void AddContainer(Guid containerId)
        {
            _databaseFacades.TryGetValue(containerId, out var databaseFacade);
            var containerBackgroundTaskManager = _getContainerBackgroundTaskManager.Invoke(containerId, databaseFacade);
            // Add throws on a duplicate key; the selections only pick containers without a manager.
            _containerBackgroundTaskManagers.Add(containerId, containerBackgroundTaskManager);
            containerBackgroundTaskManager.Start();
        }

        private void RemoveContainer(Guid containerId)
        {
            var containerBackgroundTaskManager = _containerBackgroundTaskManagers[containerId];
            containerBackgroundTaskManager.Stop(_commonConfiguration.Timeouts.StopContainerTaskManagerTimeout);
            containerBackgroundTaskManager.Dispose();
            _containerBackgroundTaskManagers.Remove(containerId);
        }
    }
}

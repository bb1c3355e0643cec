/*
 * Presents one container's slice of a shared HostHealthData record as if it were a standalone
 * HealthData store. Each operation reads the whole host record through the wrapped accessor and
 * works on the entry keyed by containerId. Set and Delete then write the whole record back, so
 * host-level values and other containers' entries are stored again unchanged. Get returns a new
 * HealthData built from the entry, so edits to that object are stored only through Set.
 */
using Ellavan.Spa.Common.Core.Health;
using System;

namespace Ellavan.Spa.Common.Core.HostHealth
{
    public class ContainerHealthDataStorageAccessor : IStorageAccessor<HealthData>
    {
        private readonly string containerId;
        /// <summary>
        /// Store holding the whole host record; every call here reads and rewrites it in full.
        /// </summary>
        private readonly IStorageAccessor<HostHealthData> hostHealthAccessor;

        public ContainerHealthDataStorageAccessor(string containerId, IStorageAccessor<HostHealthData> hostHealthAccessor)
        {
            if (hostHealthAccessor == null) throw new ArgumentNullException(nameof(hostHealthAccessor));

            this.containerId = containerId;
            this.hostHealthAccessor = hostHealthAccessor;
        }

        public HealthData Get()
        {
            var hostHealthData = hostHealthAccessor.Get();

            if (hostHealthData == null)
            {
                // When the store has nothing, Get stores an empty host record at the current
                // version and then reads it back, so the result comes from what the store actually
                // holds.
                hostHealthAccessor.Set(new HostHealthData(HealthData.GetCurrentVersion()));
                hostHealthData = hostHealthAccessor.Get();
            }

            // If the container has no entry yet, the result is a HealthData carrying only the host
            // record's version number.
            return GetHealthData(hostHealthData, containerId);
        }

        public void Set(HealthData obj)
        {
            // Set is a read-modify-write of the entire host record, not just this container's
            // part.
            var hostHealthData = hostHealthAccessor.Get();

            UpdateDataSummary(hostHealthData, obj, containerId);

            hostHealthAccessor.Set(hostHealthData);
        }

        public void Delete ()
        {
            var hostHealthData = hostHealthAccessor.Get();

            // The host record is written back even when the container had no entry to remove.
            RemoveContainerHealthData(hostHealthData, containerId);

            hostHealthAccessor.Set(hostHealthData);
        }

        private static void UpdateDataSummary(HostHealthData hostHealthData, HealthData healthData, string containerId)
        {
            // When no entry exists for the container, one is created and added to the map, so the
            // first Set for a container also registers it.
            var containerHealthData = hostHealthData.ContainersHealthData.TryGetValue(containerId);

            if (containerHealthData == null)
            {
                containerHealthData = new ContainerHealthData();
     
                hostHealthData.ContainersHealthData.Add (containerId, containerHealthData);
            }

            // Only these four values come from the incoming HealthData; its Version is not stored
            // per container.
            containerHealthData.LogEventsSummary.Assign(healthData.LogEventsSummary);
            containerHealthData.NotReportedLogLevels.Assign(healthData.NotReportedLogLevels);
            containerHealthData.IsDefaultDataColletionTaskHasBeenCompleted = healthData.IsDefaultDataColletionTaskHasBeenCompleted;
            containerHealthData.IsSynchronizationTaskHasBeenCompleted = healthData.IsSynchronizationTaskHasBeenCompleted;
        }

        private static HealthData GetHealthData(HostHealthData hostHealthData, string containerId)
        {
            // Containers keep no version of their own, so the returned object takes the host
            // record's version number.
            var healthData = new HealthData(hostHealthData.GetVersionNumber ());
            var containerHealthData = hostHealthData.ContainersHealthData.TryGetValue(containerId);

            if (containerHealthData != null)
            {
                healthData.LogEventsSummary.Assign(containerHealthData.LogEventsSummary);
                healthData.IsDefaultDataColletionTaskHasBeenCompleted = containerHealthData.IsDefaultDataColletionTaskHasBeenCompleted;
                healthData.IsSynchronizationTaskHasBeenCompleted = containerHealthData.IsSynchronizationTaskHasBeenCompleted;
                healthData.NotReportedLogLevels.Assign(containerHealthData.NotReportedLogLevels);
            }

            return healthData;
        }

        private static void RemoveContainerHealthData(HostHealthData hostHealthData, string containerId)
        {
            hostHealthData.ContainersHealthData.Remove(containerId);
        }
    }
}

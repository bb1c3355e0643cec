/*
 * Presents the health data of one item in one container as a storage accessor of its own, kept
 * inside the host health record that another accessor stores. Every call first fetches the whole
 * host record. Set and Delete then change the item's entry in that record and store the whole
 * record back, so each write is a read-modify-write of the host record. Get never writes, and when
 * the container or item is absent it returns a new ItemHealthData at the current version instead
 * of null.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.HostHealth;

namespace Ellavan.Spa.Common.Core.ItemHealth
{
    public class ItemHealthDataStorageAccessor : IStorageAccessor<HealthData>
    {
        private readonly string itemId;
        private readonly string containerId;
        private readonly IStorageAccessor<HostHealthData> hostHealthAccessor;

        public ItemHealthDataStorageAccessor(
            IStorageAccessor<HostHealthData> hostHealthAccessor,
            string containerId,
            string itemId
            )
        {
            // All three arguments are required because every operation uses the host accessor and
            // both keys.
            if (hostHealthAccessor == null)
                throw new ArgumentNullException(nameof(hostHealthAccessor));
            if (containerId == null)
                throw new ArgumentNullException(nameof(containerId));
            if (itemId == null)
                throw new ArgumentNullException(nameof(itemId));

            this.hostHealthAccessor = hostHealthAccessor;
            this.containerId = containerId;
            this.itemId = itemId;
        }

        public HealthData Get()
        {
            var hostHealthData = hostHealthAccessor.Get();
            var result = ExtractDataFrom(hostHealthData, containerId, itemId);
            return result;
        }

        public void Set(HealthData healthData)
        {
            HostHealthData hostHealthData = hostHealthAccessor.Get();
            SetItemHealthData(hostHealthData, healthData, containerId, itemId);
            // The change was made on the record returned by Get, and passing it to the host
            // accessor's Set is what stores it.
            hostHealthAccessor.Set(hostHealthData);
        }

        public void Delete()
        {
            HostHealthData hostHealthData = hostHealthAccessor.Get();
            DeleteItemHealthData(hostHealthData, containerId, itemId);
            hostHealthAccessor.Set(hostHealthData);
        }

        private static HealthData ExtractDataFrom(HostHealthData hostHealthData, string containcerKey, string itemKey)
        {
            var containerToItemDataMap = hostHealthData
                .ContainersHealthData
                .TryGetValue(containcerKey);
            // A missing container short-circuits to null here, and the check below turns that into
            // a default entry.
            ItemHealthData healthData = containerToItemDataMap?.ItemToHealthDataMap.TryGetValue(itemKey);
            if (healthData == null)
                healthData = new ItemHealthData(HealthData.GetCurrentVersion());
            return healthData;
        }

        private static void SetItemHealthData(
            HostHealthData hostHealthData,
            HealthData healthData,
            string containcerKey,
            string itemKey
            )
        {
            var containerToItemDataMap = hostHealthData
                .ContainersHealthData
                .TryGetValue(containcerKey);

            if (containerToItemDataMap == null)
            {
                // The container entry is created on the first write for any of its items.
                containerToItemDataMap = new ContainerHealthData();
                hostHealthData.ContainersHealthData.Add(containcerKey, containerToItemDataMap);
            }

            // AddOrUpdate replaces any earlier entry for the item with a new ItemHealthData built
            // from the given data.
            containerToItemDataMap.ItemToHealthDataMap
                .AddOrUpdate(itemKey, new ItemHealthData(healthData));
        }

        private static void DeleteItemHealthData(
            HostHealthData hostHealthData,
            string containcerKey,
            string itemKey
            )
        {
            var containerHealthData = hostHealthData
                .ContainersHealthData
                .TryGetValue(containcerKey);
            // With no such container nothing is removed, but Delete still stores the host record
            // back.
            containerHealthData?.ItemToHealthDataMap.Remove(itemKey);
        }
    }
}

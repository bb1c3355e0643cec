/*
 * Answers status queries from one stored CommonStatus snapshot, which is fetched again through the
 * injected storage accessor on every call, and converts stored StatusLevel values to LogEventLevel
 * with StatusStorageHelper. Every method only reads except ClearContainerMailStatus, which changes
 * the fetched snapshot and writes it back with Set. That get, compare and set sequence therefore
 * relies on a wrapper such as StatusProviderThreadSafeDecorator to keep other callers out while it
 * runs.
 */
using System.Linq;

using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Data;
// ReSharper disable ArgumentsStyleNamedExpression

namespace Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider
{
    internal class StatusProviderStorageAccessor : IStatusProvider
    {
        private readonly IStorageAccessor<CommonStatus> _accessor;

        public StatusProviderStorageAccessor(IStorageAccessor<CommonStatus> accessor)
        {
            _accessor = accessor.IfNullElseReturn(nameof(accessor));
        }

        public LogEventLevel GetCommonStatus()
        {
            return StatusStorageHelper.Convert(_accessor.Get().GetCommonLevel());
        }

        public LogEventLevel GetContainerStatus(string containerName)
        {
            return StatusStorageHelper.Convert(_accessor.Get().GetContainerLevel(containerName: containerName));
        }

        public Dictionary<HostItemKey, LogEventLevel> GetItemsLevelMap(string containerName)
        {
            // Item levels from StatusStorageHelper.GetItemLevelMap are copied into a new
            // dictionary keyed by HostItemKey, with each stored level converted to LogEventLevel.
            return StatusStorageHelper.GetItemLevelMap(_accessor.Get(), containerName).ToDictionary(
                x => x.Key,
                x => StatusStorageHelper.Convert(x.Value));
        }

        public LogEventLevel GetContainerMailStatus(string containerName)
        {
            // Containers are matched with Key.Equals on the name, and the null-conditional Value
            // gives null when no entry matches.
            var containerStatus = _accessor.Get().ContainerStatuses
                .FirstOrDefault(x => x.Key.Equals(containerName))?.Value;

            // An unknown container yields default(LogEventLevel), the enum's zero value, rather
            // than throwing.
            return (containerStatus == null)
                ? default(LogEventLevel)
                : StatusStorageHelper.Convert(containerStatus.MailStatus);
        }

        public List<HostItemKey> GetFailedItems(string containerName)
        {
            // Only items stored as Failed or Fatal are kept, and their levels are dropped so that
            // only the keys come back.
            return StatusStorageHelper.GetItemLevelMap(_accessor.Get(), containerName).
                Where(x => x.Value == StatusLevel.Failed || x.Value == StatusLevel.Fatal).
                Select(x => x.Key).
                ToList();
        }

        public void ClearContainerMailStatus(string containerName, LogEventLevel status)
        {
            var commonStatus = _accessor.Get();

            ContainerStatus containerStatus = commonStatus.ContainerStatuses
                .FirstOrDefault(x => x.Key.Equals(containerName))?.Value;

            // Nothing is written back when the container is unknown.
            if (containerStatus == null)
            {
                return;
            }

            // The mail status is reset to None only while it still equals the given level, so a
            // container whose mail status has moved to another level keeps it.
            if (StatusStorageHelper.Convert(status).Equals(containerStatus.MailStatus))
            {
                containerStatus.MailStatus = StatusLevel.None;

                // The whole snapshot is written back, and only when a reset actually happened.
                _accessor.Set(commonStatus);
            }
        }
    }
}

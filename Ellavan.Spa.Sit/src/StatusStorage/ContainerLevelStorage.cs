/*
 * Stores an event level for each container inside the shared common status record, and subclasses
 * choose which level field of a container status is read and written. Save folds a new level into
 * the stored one and writes the record back, creating the record and the container entry on first
 * use. Load returns the stored level and resets it to None, so each saved level is reported once.
 */
using System.Linq;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Saver;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;
using Ellavan.Spa.Common.Storage;

namespace Ellavan.Spa.Sit.StatusStorage
{
    internal abstract class ContainerLevelStorage : IContextStorage<string, LogEventLevel>
    {
        private readonly IStorageAccessor<CommonStatus> _storageAccessor;
        /// <summary>
        /// Implemented by subclasses to choose which level on a ContainerStatus this storage owns;
        /// SetLevel must write the same field.
        /// </summary>
        protected abstract StatusLevel GetLevel(ContainerStatus status);

        protected abstract void SetLevel(ContainerStatus status, StatusLevel level);

        public ContainerLevelStorage(IStorageAccessor<CommonStatus> storageAccessor)
        {
            _storageAccessor = Ellavan.Common.Sit.Throw.IfNullElseReturn(storageAccessor, $"{nameof(storageAccessor)}");
        }

        public LogEventLevel Load(string container)
        {
            var status = _storageAccessor.Get();
            // Containers are matched by a linear scan comparing keys with Equals, which for
            // strings is case-sensitive.
            var containerStatus = status?.ContainerStatuses
                .FirstOrDefault(pair => pair.Key.Equals(container))?
                .Value;

            // An unknown container, or no status file yet, reads as Info and writes
            // nothing.
            if (containerStatus == null)
            {
                return LogEventLevel.Info;
            }

            var level = GetLevel(containerStatus);
            // Load is destructive: the level is reset and the record saved before the value is
            // returned, so a second Load with no Save in between returns the converted None level.
            SetLevel(containerStatus, StatusLevel.None);
            _storageAccessor.Set(status);
            return StatusStorageHelper.Convert(level);
        }

        public void Save(LogEventLevel level, string container)
        {
            var status = _storageAccessor.Get();

            if (status == null)
            {
                status = new CommonStatus();
            }

            var containerStatus = status.ContainerStatuses
                .FirstOrDefault(pair => pair.Key.Equals(container))?
                .Value;
            if (containerStatus == null)
            {
                containerStatus = new ContainerStatus();
                status.ContainerStatuses.Add(new SerializableKeyValuePair<string, ContainerStatus>(container, containerStatus));
            }

            var currentLevel = GetLevel(containerStatus);
            // The incoming level is converted to a StatusLevel and aggregated with the stored one,
            // so a lower level saved later does not simply replace a higher stored one.
            var newLevel = StatusStorageHelper.AggregateStatuses(currentLevel, StatusStorageHelper.Convert(level));
            SetLevel(containerStatus, newLevel);

            _storageAccessor.Set(status);
        }
    }
}

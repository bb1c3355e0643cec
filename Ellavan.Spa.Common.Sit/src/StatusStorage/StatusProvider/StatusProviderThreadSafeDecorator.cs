/*
 * Wraps another IStatusProvider so that each of its six calls runs while holding the lock
 * described by an ILockPolicy. Every method opens an AutoLock in a using block, passes its
 * arguments on unchanged and returns the inner result. The lock is therefore taken before the
 * inner provider touches storage, and the AutoLock is disposed when the block exits, also when the
 * inner call throws.
 */
using System.Collections.Generic;

using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider
{
    internal class StatusProviderThreadSafeDecorator : IStatusProvider
    {
        private readonly IStatusProvider _statusProvider;

        private readonly ILockPolicy _lockPolicy;

        /// <summary>
        /// The decorator keeps no state beyond these two references, so one lock policy instance
        /// decides which calls exclude each other.
        /// </summary>
        public StatusProviderThreadSafeDecorator(IStatusProvider statusProvider, ILockPolicy lockPolicy)
        {
            _statusProvider = statusProvider.IfNullElseReturn(nameof(statusProvider));
            _lockPolicy = lockPolicy.IfNullElseReturn(nameof(lockPolicy));
        }

        public LogEventLevel GetCommonStatus()
        {
            // The autolock variable is never read; it exists so that the using block disposes the
            // AutoLock on exit.
            using (var autolock = new AutoLock(_lockPolicy))
            {
                return _statusProvider.GetCommonStatus();
            }
        }

        public LogEventLevel GetContainerStatus(string containerName)
        {
            using (var autolock = new AutoLock(_lockPolicy))
            {
                return _statusProvider.GetContainerStatus(containerName);
            }
        }

        public Dictionary<HostItemKey, LogEventLevel> GetItemsLevelMap(string containerName)
        {
            using (var autolock = new AutoLock(_lockPolicy))
            {
                // The dictionary is built under the lock but used by the caller after the lock is
                // released; with StatusProviderStorageAccessor it is a newly built dictionary.
                return _statusProvider.GetItemsLevelMap(containerName);
            }
        }

        public LogEventLevel GetContainerMailStatus(string containerName)
        {
            using (var autolock = new AutoLock(_lockPolicy))
            {
                return _statusProvider.GetContainerMailStatus(containerName);
            }
        }

        public void ClearContainerMailStatus(string containerName, LogEventLevel status)
        {
            using (var autolock = new AutoLock(_lockPolicy))
            {
                // Holding the lock across the inner get, compare and set keeps another caller from
                // changing the snapshot between the check and the write back.
                _statusProvider.ClearContainerMailStatus(containerName, status);
            }
        }

        public List<HostItemKey> GetFailedItems(string containerName)
        {
            using (var autolock = new AutoLock(_lockPolicy))
            {
                // The list of failed keys is likewise handed back after the lock has been
                // released.
                return _statusProvider.GetFailedItems(containerName);
            }
        }
    }
}

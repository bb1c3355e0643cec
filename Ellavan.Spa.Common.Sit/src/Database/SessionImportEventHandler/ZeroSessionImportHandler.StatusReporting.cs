/*
 * Reports the outcome of a zero-session import for one container to a shared status object.
 * Overall success records all import items at once, and a container-wide failure records the
 * exception on that container's status. A per-item failure is mapped from its severity to a status
 * level and recorded against the matching item key; if no key matches, a new key is built. Failed
 * becomes true only after an Error-severity item report, and nothing in the class sets it back to
 * false after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler
{
    internal class ZeroSessionImportHandler : ISessionImportHandler
    {
        private readonly Guid       containerId;
        private readonly ICommonStatus mStatus;
        private readonly IEnumerable<HostItemKey> importItems;
        private          bool       failed;

        public ZeroSessionImportHandler(Guid containerId, ICommonStatus commonStatus, IEnumerable<HostItemKey> importItems)
        {
            this.importItems = Throw.IfNullElseReturn(importItems, nameof(importItems));
            this.containerId = Throw.IfNullElseReturn(containerId, nameof(containerId));

            mStatus = Throw.IfNullElseReturn(commonStatus, nameof(commonStatus));
            SetFailed(false);
        }

        /// <summary>
        /// True once any item has been reported with Error severity; warnings and container-wide
        /// failures leave it false.
        /// </summary>
        public bool Failed => failed;

        private void SetFailed(bool value)
        {
            failed = value;
        }

        public void OnOperationSucceded()
        {
            mStatus.AddZeroSessionImportSucceeded(containerId, importItems);
        }

        public void OnCommonOperationFailed(Exception ex)
        {
            mStatus.GetContainerStatus(containerId).AddZeroSessionImportContainerFailed(ex);
        }

        public void OnItemOperationFailed(object item, string importObjectInfo, SeverityLevel severityLevel, Exception ex)
        {
            Level level;
            // Warning maps to Level.Warning without touching Failed, while Error also marks the
            // handler failed. Any other severity throws before anything is reported.
            switch (severityLevel)
            {
                case SeverityLevel.Warning:
                    level = Level.Warning;
                    break;
                case SeverityLevel.Error:
                    SetFailed(true);
                    level = Level.Failed;
                    break;
                default:
                    throw new ArgumentException($"Unexpected severityLevel:[{severityLevel}].");
            }
            ReportImportSnapshotItemStatus(importObjectInfo, level, ex);
        }

        private void ReportImportSnapshotItemStatus(string path, Level level, Exception exception)
        {
            // Finds the key whose ContainerId matches this container's Guid string, ignoring case,
            // and whose ItemValue equals the path. Guid.ToString gives lowercase text, so a key
            // stored with an uppercase id still matches.
            var itemId = importItems.FirstOrDefault(item => string.Equals(item.ContainerId, containerId.ToString(), StringComparison.OrdinalIgnoreCase) && item.ItemValue.Equals(path));
            // When no key matches, a fresh key carrying the container id string and the path is
            // used, so the status is still recorded.
            if (itemId == null)
            {
                itemId = new HostItemKey {ContainerId = containerId.ToString(), ItemValue = path};
            }

            // Only Warning and Failed can arrive here from OnItemOperationFailed; any other level
            // throws.
            switch (level)
            {
                case Level.Warning:
                    mStatus.GetContainerStatus(containerId).AddZeroSessionImportItemWarning(exception, path, itemId);
                    break;
                case Level.Failed:
                    mStatus.GetContainerStatus(containerId).AddZeroSessionImportItemFailed(exception, path, itemId);
                    break;
                default:
                    throw new ArgumentException($"Unexpected level:[{level}].");
            }
        }
    }
}

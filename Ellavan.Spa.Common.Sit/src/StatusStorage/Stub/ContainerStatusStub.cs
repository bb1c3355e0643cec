/*
 * Stands in for container status storage without keeping anything. Every call only writes a debug
 * log line that starts with the container's Guid and a fixed label for the kind of event, followed
 * by the message, item name, host key or end date passed in. Nothing changes after construction,
 * so calls may come in any order and none returns data. Methods that take an exception log only
 * its Message, so the stack trace is not recorded.
 */
using Common.Logging;
using Ellavan.Spa.Common.Core.Configurations;
using System;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Stub
{
    internal class ContainerStatusStub : IContainerStatus, IStatusClient
    {
        /// <summary>
        /// Guid written as the first field of every log line from this instance.
        /// </summary>
        private readonly Guid _containerKey;

        public ContainerStatusStub(Guid containerKey)
        {
            this._containerKey = containerKey;
        }

        /// <summary>
        /// Static, so one logger named after this class is shared by all container instances.
        /// </summary>
        private static readonly ILog LOGGER = LogManager.GetCurrentClassLogger();

        public void AddError(string error)
        {
            // The label and the message are joined with no separator, so key K and error "disk"
            // log as "K:ContainerKeydisk". Warnings use the same label, so the log does not tell
            // errors and warnings apart.
            LOGGER.DebugFormat("{0}:{1}{2}", this._containerKey, "ContainerKey", error, new object[] { });
        }

        public void AddWarning(string error)
        {
            LOGGER.DebugFormat("{0}:{1}{2}", this._containerKey, "ContainerKey", error, new object[] { });
        }

        public void AddError(string itemName, string error)
        {
            // The item overloads put the item name right after the label and the message after a
            // colon.
            LOGGER.DebugFormat("{0}:{1}{2}:{3}", new object[] { this._containerKey, "ContainerKey", itemName, error });
        }

        public void AddWarning(string itemName, string error)
        {
            LOGGER.DebugFormat("{0}:{1}{2}:{3}", new object[] { this._containerKey, "ContainerKey", itemName, error });
        }

        public void Clear(string item)
        {
            LOGGER.DebugFormat("{0}:{1}{2}", this._containerKey, "ClearContainerKey", item, new object[] { });
        }

        public void AddZeroSessionImportContainerFailed(Exception exception)
        {
            // A null exception throws NullReferenceException here, before anything is written.
            LOGGER.DebugFormat("{0}:{1}{2}", this._containerKey, "ZeroSessionContainerKey", exception.Message, new object[] { });
        }

        public void AddHistoricalSessionImportContainerFailed(Exception exception, DateTime endDate)
        {
            LOGGER.DebugFormat("{0}:{1}{2}:{3}", new object[] { this._containerKey, "RunningPost-ProcessingContainerKey", exception.Message, endDate });
        }

        public void AddZeroSessionImportItemFailed(Exception exception, string itemName, HostItemKey hostKey)
        {
            // Failed and warning item calls differ only in their label, and the host key is
            // written through its string conversion.
            LOGGER.DebugFormat("{0}:{1}{2}:{3}:{4}", new object[] { this._containerKey, "ErrorContainerKey", exception.Message, itemName, hostKey
            });
        }

        public void AddZeroSessionImportItemWarning(Exception exception, string itemName, HostItemKey hostKey)
        {
            LOGGER.DebugFormat("{0}:{1}{2}:{3}:{4}", new object[] { this._containerKey, "WarningContainerKey", exception.Message, itemName, hostKey
            });
        }

        public void AddHistoricalSessionImportItemFailed(Exception exception, string itemName, HostItemKey hostKey, DateTime endDate)
        {
            LOGGER.DebugFormat("{0}:{1}{2}:{3}:{4}:{5}", new object[] { this._containerKey, "RepeatErrorContainerKey", exception.Message, itemName, hostKey, endDate
            });
        }

        public void AddHistoricalSessionImportItemWarning(Exception exception, string itemName, HostItemKey hostKey, DateTime endDate)
        {
            LOGGER.DebugFormat("{0}:{1}{2}:{3}:{4}:{5}", new object[] { this._containerKey, "RepeatWarningContainerKey", exception.Message, itemName, hostKey, endDate
            });
        }
    }
}

/*
 * Keeps a stored collect status record and a log of collect events in step across one collect run.
 * NotifyCollectionStarted clears the finish timestamp. Error, failure and warning calls append a
 * log record and raise the current status by aggregation, and NotifyCollectFinished stamps the
 * finish time, then moves the current status into the last status before resetting it. Each change
 * reads the stored record, builds a new one when none exists, and writes the whole record back.
 * Flags on the log event factory can suppress each event kind, and a suppressed event changes
 * neither the log nor the status.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;
using System;

namespace Ellavan.Spa.Sit.StatusStorage
{
    /// <summary>
    /// Provides access to the collect status storage.
    /// </summary>
    internal class CollectStatusStorageAccessor : ICollectStatus
    {
        private readonly IStorageAccessor<CollectStatus> _storageAccessor;
        private readonly IDataSetWriter<LogEventInfo> _logger;
        private readonly IStateInTimeCollectLogEventFactory _stateInTimeCollectLogEventFactory;
        /// <summary>
        /// Zero ticks, the same instant as new DateTime(); DateTime.Equals compares ticks only, so
        /// the Unspecified-kind value written by SetFinishTime still matches this UTC value.
        /// </summary>
        private static DateTime _collectStatusNotDefinedDateTimeValue = new DateTime(0, DateTimeKind.Utc);

        public CollectStatusStorageAccessor(IStorageAccessor<CollectStatus> storageAccessor, IDataSetWriter<LogEventInfo> logger, IStateInTimeCollectLogEventFactory collectLogFactory)
        {
            _storageAccessor = Ellavan.Common.Sit.Throw.IfNullElseReturn(storageAccessor, $"{nameof(storageAccessor)}");
            _logger = Ellavan.Common.Sit.Throw.IfNullElseReturn(logger, $"{nameof(logger)}");
            _stateInTimeCollectLogEventFactory = Ellavan.Common.Sit.Throw.IfNullElseReturn(collectLogFactory, $"{nameof(collectLogFactory)}");
        }

        /// <inheritdoc />
        public void NotifyCollectionStarted()
        {
            // Clearing the finish timestamp makes IsCollectFinished return false until
            // NotifyCollectFinished runs.
            SetFinishTime();
        }

        /// <inheritdoc />
        public void NotifyCollectFinished()
        {
            SetLastCollectionStatus();
        }

        /// <inheritdoc />
        public void AddCollectError(string errorMessage)
        {
            if (_stateInTimeCollectLogEventFactory.IsCollectErrorOmitted)
            {
                return;
            }

            // The log record is appended before the status is raised, so if appending throws, the
            // stored status is left as it was.
            SetCollectError(errorMessage);
            SetCurrentCollectionStatus(StatusLevel.Failed);
        }

        /// <inheritdoc />
        public void AddCollectFailed(string errorMessage)
        {
            if (_stateInTimeCollectLogEventFactory.IsCollectFatalErrorOmitted)
            {
                return;
            }

            SetCollectFailed(errorMessage);
            SetCurrentCollectionStatus(StatusLevel.Fatal);
        }

        /// <inheritdoc />
        public void AddCollectWarning(string message)
        {
            if (_stateInTimeCollectLogEventFactory.IsCollectWarningOmmited)
            {
                return;
            }

            SetCollectWarning(message);
            SetCurrentCollectionStatus(StatusLevel.Warning);
        }

        /// <inheritdoc />
        public bool IsCollectFinished()
        {
            // A missing record is replaced by a fresh CollectStatus only for this read, and
            // nothing is written back.
            var collectFinished = (_storageAccessor.Get() ?? new CollectStatus()).LastCollectionFinished;
            return !collectFinished.Equals(_collectStatusNotDefinedDateTimeValue);
        }

        private void SetCollectError(string error)
        {
            _logger.AppendRecord(_stateInTimeCollectLogEventFactory.GetCollectError(error));
        }

        private void SetCollectFailed(string error)
        {
            _logger.AppendRecord(_stateInTimeCollectLogEventFactory.GetCollectFailed(error));
        }

        private void SetCollectWarning(string warning)
        {
            _logger.AppendRecord(_stateInTimeCollectLogEventFactory.GetCollectWarning(warning));
        }

        // Aggregates the given level into the current collect status.
        private void SetCurrentCollectionStatus(StatusLevel level)
        {
            var status = _storageAccessor.Get() ?? new CollectStatus();
            // The new level is combined with the stored one rather than overwriting it, so several
            // events in one run fold into a single current status.
            status.CurrentCollectStatus = StatusStorageHelper.AggregateStatuses(level, status.CurrentCollectStatus);

            _storageAccessor.Set(status);
        }

        // Set last collect status
        private void SetLastCollectionStatus()
        {
            var status = _storageAccessor.Get() ?? new CollectStatus();
            status.LastCollectionFinished = DateTime.UtcNow;
            // The run's aggregated status becomes the last status, and the current status goes
            // back to None for the next run.
            status.LastCollectStatus = status.CurrentCollectStatus;
            status.CurrentCollectStatus = StatusLevel.None;

            _storageAccessor.Set(status);
        }

        // Reset collect finished timestamp and set "none" level if the status is not actual
        private void SetFinishTime()
        {
            var status = _storageAccessor.Get() ?? new CollectStatus();
            // When the stored record fails its own IsActual check, the previous run's status is
            // dropped to None instead of being carried forward.
            if (!status.IsActual())
            {
                status.LastCollectStatus = StatusLevel.None;
            }

            // This default value is the not-finished marker that IsCollectFinished compares
            // against.
            status.LastCollectionFinished = new DateTime();
            _storageAccessor.Set(status);
        }
    }
}

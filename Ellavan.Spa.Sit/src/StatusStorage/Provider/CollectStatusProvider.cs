/*
 * Reduces the stored collect status to one log level: a missing or non-actual status gives
 * Verbose, and otherwise the current and last collect statuses are aggregated and converted.
 */
namespace Ellavan.Spa.Sit.StatusStorage.Provider
{
    using System;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.StatusStorage;
    using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

    /// <summary>
    /// Collect worst status access.
    /// </summary>
    internal class CollectStatusProvider : IProvider<LogEventLevel>
    {
        /// <summary>
        /// Read again on every Get call, since the provider holds only the accessor and never the
        /// status itself.
        /// </summary>
        private readonly IStorageAccessor<CollectStatus> storageAccessor;

        /// <summary>
        /// Initializes a new instance of <see cref="CollectStatusProvider"/> with necessary services.
        /// </summary>
        /// <param name="storageAccessor">Collect status storage accessor.</param>
        public CollectStatusProvider(IStorageAccessor<CollectStatus> storageAccessor)
        {
            this.storageAccessor = Throw.IfNullElseReturn(storageAccessor, nameof(storageAccessor));
        }

        /// <inheritdoc />
        public LogEventLevel Get()
        {
            var status = this.storageAccessor.Get();

            // The null check must come first because IsActual is called on the status.
            if (status == null || !status.IsActual())
            {
                return LogEventLevel.Verbose;
            }

            // Both the current and the last collect status feed the aggregation before the result
            // is converted to a log level.
            return StatusStorageHelper.Convert(StatusStorageHelper.AggregateStatuses(status.CurrentCollectStatus, status.LastCollectStatus));
        }
    }
}

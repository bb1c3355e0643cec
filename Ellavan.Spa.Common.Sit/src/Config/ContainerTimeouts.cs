/*
 * Immutable, serializable set of ten named TimeSpan periods for one container, covering
 * synchronization, snapshot checks, zero-session removal and upload, historical sessions, remote
 * storage upload and clearing, snapshot retention, and metrics calculation and upload. Each value
 * is stored as given with no range check, so zero or negative spans pass through unchanged.
 * ContainerConfiguration exposes an instance as TimeoutsSettings.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
    /// <summary>
    /// Serializable lets field-based serializers persist the private fields by name, so renaming a
    /// field can stop previously serialized data from loading.
    /// </summary>
    [Serializable]
    internal class ContainerTimeouts
    {
        public TimeSpan SynchronizationPeriod => synchronizationPeriod;

        public TimeSpan CheckAvailableSnapshotsPeriod => checkAvailableSnapshotsPeriod;

        public TimeSpan RemovingFromZeroSessionPeriod => removingFromZeroSessionPeriod;

        public TimeSpan CreatingHistoricalSessionsPeriod => creatingHistoricalSessionsPeriod;

        public TimeSpan UploadingZeroSessionToDbPeriod => uploadingZeroSessionToDbPeriod;

        public TimeSpan UploadingToRemoteStoragePeriod => uploadingToRemoteStoragePeriod;

        public TimeSpan ClearRemoteSessionStoragePeriod => clearRemoteSessionStoragePeriod;

        public TimeSpan ZeroSessionSnapshotRetentionPeriod => zeroSessionSnapshotRetentionPeriod;

        public TimeSpan UploadingMetricsToAuditCorePeriod => uploadingMetricsToAuditCorePeriod;

        public TimeSpan CalculateSnapshotMetricsPeriod => calculateSnapshotMetricsPeriod;

        /// <summary>
        /// All ten parameters are TimeSpan, so the compiler cannot catch arguments passed in the
        /// wrong position; the order here matches the property order above.
        /// </summary>
        public ContainerTimeouts(TimeSpan p_synchronizationPeriod,
                                 TimeSpan p_checkAvailableSnapshotsPeriod,
                                 TimeSpan p_removingFromZeroSessionPeriod,
                                 TimeSpan p_creatingHistoricalSessionsPeriod,
                                 TimeSpan p_uploadingZeroSessionToDbPeriod,
                                 TimeSpan p_uploadingToRemoteStoragePeriod,
                                 TimeSpan p_clearRemoteSessionStoragePeriod,
                                 TimeSpan p_zeroSessionSnapshotRetentionPeriod,
                                 TimeSpan p_uploadingMetricsToAuditCorePeriod,
                                 TimeSpan p_calculateSnapshotMetricsPeriod)
        {
            synchronizationPeriod = p_synchronizationPeriod;
            checkAvailableSnapshotsPeriod = p_checkAvailableSnapshotsPeriod;
            removingFromZeroSessionPeriod = p_removingFromZeroSessionPeriod;
            creatingHistoricalSessionsPeriod = p_creatingHistoricalSessionsPeriod;
            uploadingZeroSessionToDbPeriod = p_uploadingZeroSessionToDbPeriod;
            uploadingToRemoteStoragePeriod = p_uploadingToRemoteStoragePeriod;
            clearRemoteSessionStoragePeriod = p_clearRemoteSessionStoragePeriod;
            zeroSessionSnapshotRetentionPeriod = p_zeroSessionSnapshotRetentionPeriod;
            uploadingMetricsToAuditCorePeriod = p_uploadingMetricsToAuditCorePeriod;
            calculateSnapshotMetricsPeriod = p_calculateSnapshotMetricsPeriod;
        }

        /// <summary>
        /// Assigned only in the constructor; TimeSpan is a value type, so each property returns a
        /// copy.
        /// </summary>
        private readonly TimeSpan synchronizationPeriod;
        private readonly TimeSpan checkAvailableSnapshotsPeriod;
        private readonly TimeSpan removingFromZeroSessionPeriod;
        private readonly TimeSpan creatingHistoricalSessionsPeriod;
        private readonly TimeSpan uploadingZeroSessionToDbPeriod;
        private readonly TimeSpan uploadingToRemoteStoragePeriod;
        private readonly TimeSpan clearRemoteSessionStoragePeriod;
        private readonly TimeSpan zeroSessionSnapshotRetentionPeriod;
        private readonly TimeSpan uploadingMetricsToAuditCorePeriod;
        private readonly TimeSpan calculateSnapshotMetricsPeriod;
    }
}

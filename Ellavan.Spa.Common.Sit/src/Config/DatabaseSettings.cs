/*
 * Immutable, serializable group of database settings for one container: a limit on hidden objects,
 * a divisor for hidden site-collection counts, a bulk-insert constraint-check mode, a maximum id
 * value, connection and operation timeouts as ints, and periods for optimizing and validating. It
 * also nests bulk-import and deadlock-retry settings. Every value is stored as given, with no
 * validation.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
    [Serializable]
    internal class DatabaseSettings
    {
        public int HiddenObjectsMaxCount => hiddenObjectsMaxCount;

        /// <summary>
        /// Stored without a zero check; integer division by zero throws DivideByZeroException.
        /// </summary>
        public int HiddenSiteCollectionsCountDivisor => hiddenSiteCollectionsCountDivisor;

        public int BulkInsertConstraintCheckMode => bulkInsertConstraintCheckMode;

        public int MaxDatabaseIdValue => maxDatabaseIdValue;

        /// <summary>
        /// Both timeouts are plain ints, unlike the TimeSpan periods, and this class does not fix
        /// their unit.
        /// </summary>
        public int ConnectionTimeout => connectionTimeout;

        public int OperationTimeout => operationTimeout;

        public TimeSpan OptimizeDatabasePeriod => optimizeDatabasePeriod;

        public TimeSpan ValidateDatabasePeriod => validateDatabasePeriod;

        public BulkImportSettings BulkImportSettings => bulkImportSettings;

        public DeadlockRetrySettings DeadLockRetrySettings => deadLockRetrySettings;

        /// <summary>
        /// The first six parameters are ints and the next two are TimeSpans, so swapping arguments
        /// within either run compiles silently.
        /// </summary>
        public DatabaseSettings(int p_hiddenObjectsMaxCount, int p_hiddenSiteCollectionsCountDivisor, int p_bulkInsertConstraintCheckMode, int p_maxDatabaseIdValue, int p_connectionTimeout, int p_operationTimeout, TimeSpan p_optimizeDatabasePeriod, TimeSpan p_validateDatabasePeriod, BulkImportSettings p_bulkImportSettings, DeadlockRetrySettings p_deadLockRetrySettings)
        {
            hiddenObjectsMaxCount = p_hiddenObjectsMaxCount;
            hiddenSiteCollectionsCountDivisor = p_hiddenSiteCollectionsCountDivisor;
            bulkInsertConstraintCheckMode = p_bulkInsertConstraintCheckMode;
            maxDatabaseIdValue = p_maxDatabaseIdValue;
            connectionTimeout = p_connectionTimeout;
            operationTimeout = p_operationTimeout;
            optimizeDatabasePeriod = p_optimizeDatabasePeriod;
            validateDatabasePeriod = p_validateDatabasePeriod;
            bulkImportSettings = p_bulkImportSettings;
            deadLockRetrySettings = p_deadLockRetrySettings;
        }

        /// <summary>
        /// Declared in a different order from the constructor; assignment is by name, so the order
        /// here has no effect.
        /// </summary>
        private readonly int hiddenObjectsMaxCount;
        private readonly int hiddenSiteCollectionsCountDivisor;
        private readonly TimeSpan optimizeDatabasePeriod;
        private readonly TimeSpan validateDatabasePeriod;
        private readonly int bulkInsertConstraintCheckMode;
        private readonly int maxDatabaseIdValue;
        private readonly int connectionTimeout;
        private readonly int operationTimeout;
        private readonly BulkImportSettings bulkImportSettings;
        private readonly DeadlockRetrySettings deadLockRetrySettings;
    }
}

/*
 * Holds the upload settings for a database as ten read-only values with value equality. Equals and
 * GetHashCode cover the same ten fields, so instances that compare equal also hash alike.
 */
using System;

namespace Ellavan.Common.Sit.Database.Configuration
{
    public class UploadConfiguration
    {
        private readonly int productCode;
        private readonly string containerName;
        private readonly int hiddenObjectsMaxCount;
        private readonly int hiddenSegmentsCountDivisor;
        /// <summary>
        /// Kept as a plain int, so it is compared, hashed and printed as a number.
        /// </summary>
        private readonly int bulkInsertConstraintCheckMode;
        private readonly int maxDatabaseIdValue;
        private readonly int connectionTimeout;
        private readonly int operationTimeout;
        private readonly TimeSpan validateDatabasePeriod;
        private readonly LockStatus dbLockStatus;

        /// <summary>
        /// No argument is validated: containerName may be null and the numbers may be zero or
        /// negative. Every value is stored as given.
        /// </summary>
        public UploadConfiguration(
            int productCode,
            string containerName,
            int hiddenObjectsMaxCount,
            int hiddenSegmentsCountDivisor,
            int bulkInsertConstraintCheckMode,
            int maxDatabaseIdValue,
            int connectionTimeout,
            int operationTimeout,
            TimeSpan validateDatabasePeriod,
            LockStatus dbLockStatus)
        {
            this.productCode = productCode;
            this.containerName = containerName;
            this.hiddenObjectsMaxCount = hiddenObjectsMaxCount;
            this.hiddenSegmentsCountDivisor = hiddenSegmentsCountDivisor;
            this.bulkInsertConstraintCheckMode = bulkInsertConstraintCheckMode;
            this.maxDatabaseIdValue = maxDatabaseIdValue;
            this.connectionTimeout = connectionTimeout;
            this.operationTimeout = operationTimeout;
            this.validateDatabasePeriod = validateDatabasePeriod;
            this.dbLockStatus = dbLockStatus;
        }

        public int ProductCode => this.productCode;

        public string ContainerName => this.containerName;

        public int HiddenObjectsMaxCount => this.hiddenObjectsMaxCount;

        public int HiddenSegmentsCountDivisor => this.hiddenSegmentsCountDivisor;

        public int BulkInsertConstraintCheckMode => this.bulkInsertConstraintCheckMode;

        public int MaxDatabaseIdValue => this.maxDatabaseIdValue;

        public int ConnectionTimeout => this.connectionTimeout;

        public int OperationTimeout => this.operationTimeout;

        public TimeSpan ValidateDatabasePeriod => this.validateDatabasePeriod;

        public LockStatus DbLockStatus => this.dbLockStatus;

        public override bool Equals(object obj)
        {
            UploadConfiguration other = obj as UploadConfiguration;
            // string.Equals compares the container names ordinally and case-sensitively, and
            // treats two nulls as equal. ValidateDatabasePeriod matches only when both spans have
            // the same tick count.
            return 
                other != null &&
                this.ProductCode == other.ProductCode &&
                string.Equals(this.ContainerName, other.ContainerName) &&
                this.HiddenObjectsMaxCount == other.HiddenObjectsMaxCount &&
                this.HiddenSegmentsCountDivisor == other.HiddenSegmentsCountDivisor &&
                this.BulkInsertConstraintCheckMode == other.BulkInsertConstraintCheckMode &&
                this.MaxDatabaseIdValue == other.MaxDatabaseIdValue &&
                this.ConnectionTimeout == other.ConnectionTimeout &&
                this.OperationTimeout == other.OperationTimeout &&
                this.ValidateDatabasePeriod.Equals(other.ValidateDatabasePeriod) &&
                this.DbLockStatus == other.DbLockStatus;
        }

        public override int GetHashCode()
        {
            // Folds the fields in declaration order, multiplying the running value by 397 before
            // XOR-ing in the next field, and counts a null container name as 0. For example,
            // ProductCode 1 with a null name gives 397 ^ 0 = 397. That result is multiplied by 397
            // before HiddenObjectsMaxCount is XOR-ed in. DbLockStatus enters last through its int
            // conversion.
            return (((((((((((((((((this.ProductCode * 397) ^ (this.ContainerName != null ? this.ContainerName.GetHashCode() : 0)) * 397) ^
                                this.HiddenObjectsMaxCount) * 397) ^ this.HiddenSegmentsCountDivisor) * 397) ^
                              this.BulkInsertConstraintCheckMode) * 397) ^ this.MaxDatabaseIdValue) * 397) ^ this.ConnectionTimeout) * 397) ^ this.OperationTimeout) * 397) ^
                   this.ValidateDatabasePeriod.GetHashCode()) * 397) ^ (int)this.DbLockStatus;
        }
    }
}

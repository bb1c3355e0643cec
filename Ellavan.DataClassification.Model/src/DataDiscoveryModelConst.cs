namespace Ellavan.DataClassification
{
    /// <summary>
    /// Shared limits in seconds and in row counts. For example, 1200 s is 20 minutes and 7200 s is
    /// 2 hours, while 604800 s is 7 days and 86400 s is 1 day. A failed bulk copy is retried 3
    /// times with 600 s between attempts, so it can wait up to 30 minutes in total. The constant
    /// 5_0000 is 50000, because the digit separator does not change the value. WorkingSet is 2^31
    /// bytes. Because these are const, each value is compiled into every assembly that reads it.
    /// After a change, those assemblies must be rebuilt to see the new value.
    /// </summary>
    public class DataDiscoveryModelConst
    {
        /// <summary>
        /// Timeout, in seconds, before terminating the attempt to execute a command and generating an error of Sql execution
        /// </summary>
        public const int SqlCommandTimeout = 1200;

        /// <summary>
        /// Hidden-object deletion gets 3600 s, an hour, which is three times the general
        /// SqlCommandTimeout of 1200 s.
        /// </summary>
        public const int SqlDeleteHiddenObjectsCommandTimeout = 3600;

        /// <summary>
        /// Timeout, in seconds, before terminating the attempt to execute a command and generating an error of Bulk Copy
        /// </summary>
        public const int BulkCopyTimeout = 600;

        /// <summary>
        /// If an exception occurs, the number of times the operation will be repeated
        /// </summary>
        public const int FailedBulkCopyRetryCount = 3;

        /// <summary>
        /// Delay in seconds before repeating the unsuccessful operation
        /// </summary>
        public const int FailedBulkCopyRetryDelaySeconds = 600;

        /// <summary>
        /// Batch size that will be requested from the Data Classification API
        /// </summary>
        public const int DataClassificationPageBatch = 500000;

        /// <summary>
        /// Batch size that will be inserted into the Classes table when updating the classes list
        /// </summary>
        public const int ClassesBatch = 30000;

        /// <summary>
        /// Batch size of data objects that will be inserted into the DataSources table
        /// </summary>
        public const int BulkCopyBatch = 10000;

        /// <summary>
        /// People cache batch size
        /// </summary>
        public const int CacheBatch = 2000;

        /// <summary>
        /// Time interval for executing a procedure to add new data sources in seconds
        /// </summary>
        public const int InternalDataSourceQueueInterval = 7200;

        /// <summary>
        /// The time interval in seconds to get updated data described on the server Data Classification
        /// </summary>
        public const int InternalDataSettingsReadInterval = 300;

        /// <summary>
        /// Time interval to force uploads to DD in seconds
        /// </summary>
        public const int InternalForceUploadDataInterval = 604800;

        /// <summary>
        /// Connection timeout in seconds for Classification API
        /// </summary>
        public const int DataClassificationConnectionTimeout = 60;

        /// <summary>
        /// Connection timeout in seconds for EllavanAuditor API
        /// </summary>
        public const int EllavanAuditorConnectionTimeout = 60;

        /// <summary>
        /// Batch size of leaf nodes that will be inserted into the Hidden Objects
        /// </summary>
        public const int UpdateNewHiddenBatch = 500000;

        /// <summary>
        /// Timeout, in seconds, before terminating the attempt to execute a command and generating an error Sql
        /// </summary>
        public const int SqlCalculateRequiredAttributesCommandTimeout = 7200;

        /// <summary>
        /// Count row to divide into batches while working with table ClassCounts, while query taking too much time
        /// </summary>
        public const int UpdateObjectsCountByClassesRowsPerBatch = 5_0000;

        /// <summary>
        /// Maximum number of objects to select from NewObjects to IncrementalUpdate
        /// </summary>
        public const int IncrementalUpdateDataObjectsLimit = 1000000;

        /// <summary>
        /// Log agent is running message every {InternalHealthLogNotificationInterval}
        /// </summary>
        public const int InternalHealthLogNotificationInterval = 86400;

        /// <summary>
        /// Maximum count of handles allowed in address space assigned to process
        /// </summary>
        public const int HandleCount = 500;

        /// <summary>
        /// Maximum size in virtual memory for process
        /// 2147483648L == 2Gb
        /// </summary>
        public const long WorkingSet = 2147483648L;
    }
}

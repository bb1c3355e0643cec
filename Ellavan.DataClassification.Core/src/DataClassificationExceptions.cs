using System;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// The database the configuration names does not exist on the server.
    /// </summary>
    public class DatabaseNotFoundException : Exception
    {
    }

    /// <summary>
    /// A page of data objects could not be read (a timeout among others); the page size is kept so
    /// the reader can retry with a smaller one.
    /// </summary>
    public class DataObjectsSqlPageReaderException : Exception
    {
        public DataObjectsSqlPageReaderException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        /// <summary>
        /// True when the read failed because the SQL command timed out (SqlException number -2).
        /// </summary>
        public bool HasTimeoutException()
        {
            return InnerException is System.Data.SqlClient.SqlException sqlException && sqlException.Number == -2;
        }
    }

    /// <summary>
    /// The bulk copy failed again after its retries.
    /// </summary>
    public class FailedRetrySqlBulkCopyDataWriterException : Exception
    {
        public FailedRetrySqlBulkCopyDataWriterException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    /// <summary>
    /// An incremental update holds more data objects than the configured limit allows.
    /// </summary>
    public class IncrementalUpdateToManyDataObjectsException : Exception
    {
        public IncrementalUpdateToManyDataObjectsException(int limit)
            : base($"The incremental update holds more than {limit} data objects.")
        {
            Limit = limit;
        }

        public int Limit { get; }
    }
}

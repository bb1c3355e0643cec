/*
 * Wraps another bulk-copy writer and retries its InsertBulkCopy when it throws exactly
 * InvalidOperationException or SqlException, waiting a configured number of seconds between
 * attempts. Any other exception type is logged and rethrown at once. Running out of attempts
 * throws FailedRetrySqlBulkCopyDataWriterException around the last error. Cancel forwards to the
 * wrapped writer and also sets a local flag, which the loop checks before each attempt and after
 * each failure; InsertBulkCopy clears that flag when it starts.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace Ellavan.DataClassification.Core
{
    internal class FailedRetrySqlBulkCopyDataWriter : ISqlBulkCopyDataWriter
    {
        private DataDiscoveryCoreConfiguration _configuration = null;
        private ISqlBulkCopyDataWriter _handler = null;
        private readonly ILogWriter _logWriter = null;
        private readonly ICancellationSource _cancellationSource = new CancellationSource();

        public FailedRetrySqlBulkCopyDataWriter(DataDiscoveryCoreConfiguration configuration, ISqlBulkCopyDataWriter handler, ILogWriter logWriter)
        {
            SetConfiguration(configuration);
            SetHandler(handler);
            _logWriter = logWriter;
        }

        private DataDiscoveryCoreConfiguration Configuration
        {
            get { return _configuration; }
        }

        private void SetConfiguration(DataDiscoveryCoreConfiguration configuration)
        {
            _configuration = configuration;
        }

        private ISqlBulkCopyDataWriter Handler
        {
            get { return _handler; }
        }

        private void SetHandler(ISqlBulkCopyDataWriter handler)
        {
            _handler = handler;
        }

        private ILogWriter LogWriter
        {
            get { return _logWriter; }
        }

        public void InsertBulkCopy(SqlConnection connection, IEnumerable<DataTable> data)
        {
            // Clearing the flag first means a Cancel made before this call does not stop it; only
            // a Cancel during the loop does.
            Reset();
            var iteration = 0;
            while (true)
            {
                if (_cancellationSource.IsCancellationRequested)
                {
                    // Cancellation seen here, for example after a retry delay, ends the call
                    // without an exception even though no copy succeeded.
                    break;
                }

                try
                {
                    InternalInsertBulkCopy(connection, data);
                    iteration = 0;
                    break;
                }
                catch (Exception e)
                {
                    // The test is on the exact runtime type, so subclasses of these two exceptions
                    // count as unexpected and are rethrown.
                    if (e.GetType() != typeof(InvalidOperationException) && e.GetType() != typeof(SqlException))
                    {
                        LogWriter.TraceError(string.Concat("Unexpected exception: ", e.Message, ". Stop Bulk Copy operation(s) for currently TOP 1000 host."));
                        throw;
                    }

                    iteration++;
                    // FailedBulkCopyRetryCount counts total attempts: with 3, the first and second
                    // failures log and sleep, and the third throws; a count of 0 or 1 throws on
                    // the first failure.
                    if (iteration >= Configuration.MatchingSettings.FailedBulkCopyRetryCount || _cancellationSource.IsCancellationRequested)
                    {
                        throw new FailedRetrySqlBulkCopyDataWriterException(e);
                    }

                    LogWriter.TraceError(string.Format("Bulk Copy operation in {1}th retry has failed. Reason: {0}", e.Message, iteration));
                    // The delay is in seconds, so 5 blocks the thread for 5000 ms, and a Cancel
                    // does not shorten the sleep.
                    Thread.Sleep(Configuration.MatchingSettings.FailedBulkCopyRetryDelaySeconds * 1000);
                }
            }
        }

        public void Cancel()
        {
            Handler.Cancel();
            _cancellationSource.Cancel();
        }

        private void Reset()
        {
            _cancellationSource.Reset();
        }

        private void InternalInsertBulkCopy(SqlConnection connection, IEnumerable<DataTable> data)
        {
            Handler.InsertBulkCopy(connection, data);
        }
    }
}

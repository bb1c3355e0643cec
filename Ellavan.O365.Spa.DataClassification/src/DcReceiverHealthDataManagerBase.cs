/*
 * Turns the error list of the classification receiver into health-log entries. Each public call
 * re-reads HealthLogConfiguration into a shared field that the retry, timeout and retention steps
 * then use. It fetches the receiver only if it is enabled, and returns false when either the
 * receiver or the configuration is missing. RefreshAndWriteErrorsToHealthLog first refreshes the
 * receiver's health, retrying on BusyException and aborting on timeout, then writes every error.
 * WriteErrorsIfRetentionOver skips the refresh and writes only errors whose retention has run out.
 */
using Common.Logging;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.Spa.Common.Core.Configurations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.O365.Spa.DataClassification
{
    public abstract class DcReceiverHealthDataManagerBase
    {
        protected readonly ILog logger;
        private readonly IDcReceiverHealthDataProviderManager dcReceiverManager;
        private HealthLogConfiguration healthLog;

        protected DcReceiverHealthDataManagerBase(IDcReceiverHealthDataProviderManager dcReceiverManager, ILog logger)
        {
            this.dcReceiverManager = dcReceiverManager;
            this.logger = logger;
        }

        public bool RefreshAndWriteErrorsToHealthLog()
        {
            return RefreshAndWriteErrors(true, false);
        }

        public bool WriteErrorsIfRetentionOver()
        {
            return RefreshAndWriteErrors(false, true);
        }

        private bool RefreshAndWriteErrors(bool updateDataFromDataClassification, bool omitValidationsInErrorList)
        {
            logger.Debug("Refreshing the health and writing items to logs..");
            // Read on every call so that configuration changes apply; TryRefreshHealth,
            // RefreshAndAbortIfTimeout and WriteErrors all read this field, so it must be set
            // before they run.
            healthLog = dcReceiverManager.GetConfiguration()?.HealthLogConfiguration;
            IDcReceiverHealthProvider<ErrorTarget> dcReceiverHealthProvider = GetDcReceiverHealthService();
            if (dcReceiverHealthProvider == null || healthLog == null)
            {
                return false;
            }

            var isErrorsWriteSuccess = false;
            try
            {
                // A failed refresh returns true without writing errors; the failure was already
                // logged, and a timeout was also written as a common error.
                if (updateDataFromDataClassification && !TryRefreshHealth(dcReceiverHealthProvider))
                {
                    return true;
                }

                isErrorsWriteSuccess = WriteErrors(dcReceiverHealthProvider, omitValidationsInErrorList);
            }
            catch (Exception ex)
            {
                // Any exception from refreshing or writing ends up here and leaves the result
                // false.
                logger.Error(string.Format(@"Failed to retrieve sensitive data receiver health information.
Details:
{0}", ex));
            }

            if (isErrorsWriteSuccess)
            {
                logger.Info("The health is refreshed and items written to logs successfully.");
            }
            else
            {
                logger.Info("Unable to refresh the health and write items to logs.");
            }

            return isErrorsWriteSuccess;
        }

        private IDcReceiverHealthProvider<ErrorTarget> GetDcReceiverHealthService()
        {
            return dcReceiverManager.GetDcReceiverIfEnabled();
        }

        private bool TryRefreshHealth(IDcReceiverHealthProvider<ErrorTarget> dcReceiverHealthService)
        {
            logger.Info("Refreshing the health...");

            // The loop repeats only while the last attempt was busy and Count is greater than
            // retryCount. With Count 3 and a receiver that is always busy, three attempts run,
            // each followed by a sleep, since 3 > 3 fails after the third. With Count 0 only one
            // attempt runs.
            var retryCount = 0;
            var busyExceptionOccurred = false;
            var refreshWithException = false;
            do
            {
                try
                {
                    if (!RefreshAndAbortIfTimeout(dcReceiverHealthService))
                    {
                        throw new TimeoutException();
                    }
                }
                catch (BusyException)
                {
                    busyExceptionOccurred = true;

                    ++retryCount;

                    // The delay is the same for every retry: DelaySeconds in milliseconds times
                    // DelayMultiplier, so 2 s with multiplier 3 sleeps 6000 ms; continue jumps
                    // straight to the loop condition.
                    Thread.Sleep((int)healthLog.RetryConfiguration.DelaySeconds.TotalMilliseconds * healthLog.RetryConfiguration.DelayMultiplier);
                    continue;
                }
                catch (Exception e)
                {
                    // A BusyException wrapped inside another exception is retried just like one
                    // thrown directly.
                    if (e.InnerException is BusyException)
                    {
                        busyExceptionOccurred = true;

                        ++retryCount;
                    
                        Thread.Sleep((int)healthLog.RetryConfiguration.DelaySeconds.TotalMilliseconds * healthLog.RetryConfiguration.DelayMultiplier);
                        continue;
                    }
                    // Only a timeout becomes a common health error, with a null target and
                    // DateTime.MinValue as its time; other failures are just logged, and neither
                    // is retried.
                    if (e is TimeoutException)
                        WriteCommonError(new ErrorInfo<ErrorTarget>(new ErrorTarget(null), DateTime.MinValue, e));
                    logger.Error(string.Format("Failed to refresh health. {0}", e));
                    refreshWithException = true;
                    break;
                }

                // Reached only after a refresh that threw nothing, which ends the loop.
                busyExceptionOccurred = false;
            } while (busyExceptionOccurred && healthLog.RetryConfiguration.Count > retryCount);

            // Still true only when retries ran out while busy; this does not count as a failure,
            // so the method still returns true.
            if (busyExceptionOccurred)
            {
                logger.Warn("Failed to refresh the health due to business exceptions.");
            }

            logger.Info("The health has been refreshed.");

            return !refreshWithException;
        }

        private bool RefreshAndAbortIfTimeout(IDcReceiverHealthProvider<ErrorTarget> dcReceiverHealthService)
        {
            IAsyncResult asyncResult = dcReceiverHealthService.BeginRefresh(asyncEnd =>
            {
                logger.Info("Receiving DC errors: Operation was completed.");
            }, null);

            var result = true;
            try
            {
                // Waits up to ReceiveErrorsTimeout; on expiry the operation is aborted and
                // EndRefresh is still called, so any exception it throws reaches TryRefreshHealth.
                result = asyncResult.AsyncWaitHandle.WaitOne(healthLog.ReceiveErrorsTimeout);
                if (!result)
                {
                    logger.Info("Receiving DC errors: Default timeout is expired. Operation will be aborted.");
                    dcReceiverHealthService.Abort(asyncResult);
                }

                dcReceiverHealthService.EndRefresh(asyncResult);
            }
            finally
            {
                asyncResult.AsyncWaitHandle.Close();
            }
            return result;
        }

        private bool WriteErrors(IDcReceiverHealthProvider<ErrorTarget> dcReceiverHealthService, bool omitValidationsInErrorList)
        {
            ErrorInfo<ErrorTarget> error;
            var isSuccess = false;
            
            foreach (ErrorInfo<ErrorTarget> dcErrorInfo in dcReceiverHealthService.Errors)
            {
                error = dcErrorInfo;

                // In retention mode an error is skipped while its last successful consumption plus
                // ErrorRetention is still in the future; with last success 10:00 UTC and 1 h
                // retention it is skipped at 10:30 and written at 11:30.
                if (omitValidationsInErrorList &&
                    error.LastSuccessfulConsumptionTime + healthLog.ErrorRetention > DateTime.UtcNow)
                {
                    continue;
                }

                // An error whose URL maps to no items writes nothing and does not count as
                // success; errors without a URL, or with no provider set, go to the common writer.
                if (!string.IsNullOrEmpty(error?.Target?.Url) && dcReceiverManager.ItemByScUrlProvider != null)
                {
                    IEnumerable<HostItemKey> items = dcReceiverManager.ItemByScUrlProvider.Get(error.Target.Url);
                    List<HostItemKey> itemList = items?.ToList();
                    if (itemList!=null && itemList.Any())
                    {
                        WriteItemsError(error, itemList);
                        isSuccess = true;
                    }
                }
                else
                {
                    WriteCommonError(error);
                    isSuccess = true;
                }

                if (omitValidationsInErrorList)
                {
                    logger.Debug($"Removed {error.LastSuccessfulConsumptionTime} from the errors list.");
                }
            }

            // True when at least one error was written, so an empty list or a list of only skipped
            // errors gives false.
            return isSuccess;
        }

        protected abstract void WriteCommonError(ErrorInfo<ErrorTarget> errorInfo);
        protected abstract void WriteItemsError(ErrorInfo<ErrorTarget> errorInfo, IEnumerable<HostItemKey> items);
    }
}

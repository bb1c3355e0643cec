/*
 * Wraps the writer returned by AuditArchiveWriterFactory.GetInstance and runs its bulk and
 * single-record puts inside a retry loop. After each failure the loop asks TimeoutGetter for a
 * delay in milliseconds: a delay of zero or more means sleep and try again, and a negative delay
 * or a missing getter rethrows the exception. Creating bulk containers passes straight through to
 * the wrapped writer.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.UAVR.Common.TraceService;

namespace Ellavan.UAVR.AuditArchive
{
    public class TimeoutWriterProxy : IAuditArchiveGenericWriter
    {
        private readonly IAuditArchiveGenericWriter genericWriter;
        private Func<int, Exception, int> timeoutGetter;

        private TimeoutWriterProxy(IAuditArchiveGenericWriter genericWriter)
        {
            if (genericWriter == null)
            {
                throw new ArgumentNullException("genericWriter");
            }

            this.genericWriter = genericWriter;
        }

        public static TimeoutWriterProxy GetAuditCoreWriter()
        {
            return new TimeoutWriterProxy(AuditArchiveWriterFactory.GetInstance());
        }

        public Func<int, Exception, int> TimeoutGetter
        {
            get { return timeoutGetter; }
            set { timeoutGetter = value; }
        }

        public void PutRecordsBulk(IACNode containerNode)
        {
            DoHandlingBusy(() =>
                genericWriter.PutRecordsBulk(containerNode));
        }

        string IAuditArchiveWriter.PutOneRecord(IACNode node)
        {
            return DoHandlingBusy(() =>
                genericWriter.PutOneRecord(node));
        }

        /// <summary>
        /// Runs the function through the void overload and carries its return value out in a
        /// captured local; the default value is never returned, because failure ends in a rethrow.
        /// </summary>
        private T DoHandlingBusy<T>(Func<T> function)
        {
            var result = default(T);
            DoHandlingBusy(() => { result = function(); });
            return result;
        }

        /// <summary>
        /// retryIndex is 1 on the first failure, which matches RetryDelay's numbering. Every
        /// failure is logged before deciding. The sleep blocks the calling thread, and "throw;"
        /// keeps the original stack trace. Together with RetryDelay and a retryCount of 3, this
        /// allows at most four attempts.
        /// </summary>
        private void DoHandlingBusy(Action action)
        {
            int closeTimeoutMsec = -1;
            int retryIndex = 0;
            do
            {
                ++retryIndex;
                try
                {
                    action();
                    break;
                }
                catch (Exception ex)
                {
                    CommonLogger.Error(String.Format("Attempting to put batch records: {0}, error:{1}", retryIndex, ex));
                    if (TimeoutGetter == null)
                    {
                        throw;
                    }
                    closeTimeoutMsec = TimeoutGetter.Invoke(retryIndex, ex);
                    if (closeTimeoutMsec >= 0)
                    {
                        CommonLogger.Error(String.Format("Waiting for {0}ms", closeTimeoutMsec));
                        System.Threading.Thread.Sleep(closeTimeoutMsec);
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (closeTimeoutMsec >= 0);
        }

        /// <summary>
        /// Explicit implementation, so callers reach it only through the factory interface, as
        /// RetryBusyUploader does with its cast.
        /// </summary>
        IACNode IAuditArchiveBulkContainerFactory.MakeRecordsBulkContainer()
        {
            return genericWriter.MakeRecordsBulkContainer();
        }
    }
}

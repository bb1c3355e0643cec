/*
 * Runs an action and repeats it after SQL Server errors judged retryable, waiting a fixed delay
 * between attempts. Invoke loops until the action completes, cancellation is signalled, the
 * retries are used up, or a SqlException is not retryable. Any other exception type leaves on the
 * first attempt. IsRetryable decides from the severity classes in the exception's error list. The
 * trace logger, when present, records each retry and the details of every error.
 */
using Ellavan.Common.SitLib.Utils;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using p = Ellavan.Common.SitLib.Ellavan_Audit_4_VMA_NetEnterprise;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Перезапуск операции в случае DeadLock
    /// </summary>
    public class DeadlockRetryHelper
    {
        /// <summary>
        /// Counts retries after the first run, so RetryCount 2 allows three runs: i 0 and 1 retry,
        /// i 2 rethrows.
        /// </summary>
        private readonly int _retryCount;
        private readonly TimeSpan _delay;
        private readonly bool _firstErrorOnly;
        private ITraceLogger _trace;

        public DeadlockRetryHelper(int retryCount, TimeSpan delay, bool firstErrorOnly, ITraceLogger trace)
        {
            this._retryCount = retryCount;
            this._delay = delay;
            this._firstErrorOnly = firstErrorOnly;
            this._trace = trace;
        }

        // Lost from the tree; 163 DatabaseSessionHandler builds the helper from its deadlock retry
        // settings (as 067's RetryPolicy takes them).
        public DeadlockRetryHelper(DeadlockRetryConfiguration configuration, ITraceLogger trace)
            : this(configuration.Count, configuration.Delay, configuration.FirstErrorOnly, trace)
        {
        }

        public int RetryCount { get { return _retryCount; } }
        public TimeSpan Delay { get { return _delay; } }
        public bool FirstErrorOnly { get { return _firstErrorOnly; } }

        public void Invoke(Action a, ICancellationToken ct)
        {
            Invoke(a, ct, -1);
        }

        /// <summary>
        /// A callerFrameDistance of -1 skips the stack lookup and logs n/a. With 0, the logged name
        /// is the method that called this overload, because GetMethodName adds 2 for its own frame
        /// and this one.
        /// </summary>
        public void Invoke(Action a, ICancellationToken ct, int callerFrameDistance)
        {
            SqlException sqlEx = null;
            for (int i = 0; ; i++)
            {
                // Checked before each attempt, including the first, so a token already signalled
                // throws before the action runs.
                ct.ThrowIfCancellationRequested();
                try
                {
                    a();
                    break;
                }
                catch (SqlException ex)
                {
                    // Rethrows when the attempt index has reached RetryCount or the error is not
                    // retryable; only then does the SqlException leave the loop.
                    if (i >= RetryCount || !IsRetryable(sqlEx = ex))
                        throw;
                }
                if (_trace != null)
                {
                    string method = callerFrameDistance > -1 ? GetMethodName(callerFrameDistance + 2) : "n/a";
                    _trace.TraceWarning(string.Format(p.Resources.DeadlockOccuredAndOperationWillBeRetried, i + 1, RetryCount, Delay, method));
                }
                // Waiting on the token's handle cuts the delay short when cancellation is
                // signalled, and the check at the top of the next pass then throws.
                ct.WaitHandle.WaitOne(Delay);
            }
        }

        private string GetMethodName(int frameDistance)
        {
            int i = frameDistance;
            return new StackFrame(i).GetMethod().Name;
        }

        /// <summary>
        /// An empty error list is never retryable. Only errors above severity 10 count, and
        /// severity 13, the class SQL Server uses for deadlock victims, marks a retry. With
        /// FirstErrorOnly, the first error above 10 decides alone; without it, any severity-13
        /// error in the list does. Example: classes 16 then 13 give false with FirstErrorOnly and
        /// true without it.
        /// </summary>
        private bool IsRetryable(SqlException sxe)
        {
            if (sxe.Errors.Count == 0)
            {
                if (_trace != null)
                    _trace.TraceVerbose(p.Resources.SQLErrorCollectionIsEmptySinceTheSpecifiedcondition);
                return false;
            }
            else if (_trace != null)
            {
                foreach (SqlError error in sxe.Errors)
                {
                    string traceMessage = string.Format(p.Resources.SqlExceptionError_Format_Number_State_Class, error.Number, error.State, error.Class);
                    // Error numbers from 50000 up are user-defined messages, so their text is
                    // added to the trace line.
                    if (error.Number >= 50000)
                    {
                        traceMessage += error.Message;
                    }
                    _trace.TraceVerbose(traceMessage);
                }
            }

            int retryCheck = 0;
            foreach (SqlError error in sxe.Errors)
            {
                if (error.Class > 10)
                {
                    retryCheck++;
                    if (error.Class == 13)
                    {
                        if (retryCheck > 1 && FirstErrorOnly)
                            continue;
                        return true;
                    }
                    if (FirstErrorOnly)
                        return false;
                }
            }
            return false;
        }
    }
}

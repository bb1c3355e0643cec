/*
 * Runs an action and repeats it after a fixed delay when it throws a SqlException whose errors are
 * judged repeatable. The retry count, the delay and a first-error-only switch come from the
 * constructor or from a deadlock retry configuration. Cancellation is checked before every
 * attempt, so a cancel signalled during a wait takes effect on the next pass.
 */
using System;
using System.Data.SqlClient;
using Ellavan.Common.SitLib.Utils;

#nullable enable
internal sealed class RetryPolicy
{
    private readonly int maxRepeatCnt;
    private readonly TimeSpan sleepInterval;
    private readonly bool repeatOnTransactionDeadlock;
    private ITraceLogger logger;

    public RetryPolicy(int maxRepeatCnt, TimeSpan sleepInterval, bool repeatOnTransactionDeadlock, ITraceLogger logger)
    {
        this.maxRepeatCnt = maxRepeatCnt;
        this.sleepInterval = sleepInterval;
        this.repeatOnTransactionDeadlock = repeatOnTransactionDeadlock;
        this.logger = logger;
    }

    /// <summary>
    /// Takes count, delay and the first-error-only rule from the deadlock retry settings.
    /// </summary>
    public RetryPolicy(Ellavan.Common.SitLib.Upload.DeadlockRetryConfiguration configuration, ITraceLogger logger)
        : this(configuration.Count, configuration.Delay, configuration.FirstErrorOnly, logger)
    {
    }

    public int GetMaxAttempts() => maxRepeatCnt;

    public TimeSpan GetDelay() => sleepInterval;

    public bool IsSevereRetryEnabled() => repeatOnTransactionDeadlock;

    public void Execute(Action command, ICancellationToken cancellation)
    {
        Execute(command, cancellation, null);
    }

    public void Execute(Action command, ICancellationToken cancellation, string? commandName)
    {
        // Counts retries, not calls: with maxRepeatCnt 3 the command runs at most four times, and
        // the SqlException from the last run is rethrown.
        int hasAlreadyRepated = 0;
        while (true)
        {
            cancellation.ThrowIfCancellationRequested();
            try
            {
                command();

                return; // command executed successfully
            }
            catch (SqlException sqlException)
            {
                // Exceptions other than SqlException are not caught, so they leave on the first
                // failure.
                if (hasAlreadyRepated >= GetMaxAttempts() || !CheckErrorCanBeRepeated(sqlException))

                    throw;
            }
            if (logger != null)
            {
                var name = commandName ?? "";
                logger.TraceWarning(string.Format("Repeating command {0}/{1}, (waiting {2}), command \"{3}\"",hasAlreadyRepated + 1, GetMaxAttempts(), GetDelay(), name));
            }
            cancellation.WaitHandle.WaitOne(GetDelay());
            ++hasAlreadyRepated;
        }
    }


private bool CheckErrorCanBeRepeated(SqlException exception)
    {
        // An exception with no error entries is never retried.
        if (exception.Errors.Count == 0)
        {
            if (logger != null) logger.TraceVerbose("Exception. No sql errors in Exception. Do not repeat.");
            return false;
        }
        if (logger != null)
            foreach (SqlError error in exception.Errors)
            {
                var errStr = string.Format("Number={0}, State={1}, Class={2}", error.Number, error.State, error.Class);
                if (error.Number >= 50000) errStr += error.Message;
                logger.TraceVerbose(errStr);
            }
        int transactionDeadlockCatches = 0;
        foreach (SqlError error in exception.Errors)
        {
            // Errors of class 10 and below are skipped; every higher-class error counts toward the
            // position check.
            if (error.Class <= 10) continue;
            ++transactionDeadlockCatches;
            if (error.Class == 13)
            {
                // With the flag on, class 13 retries only when it is the first error above class
                // 10, and any other such error before it returns false. With the flag off, class
                // 13 anywhere in the list retries. Example: classes 16 then 13 give false with the
                // flag on and true with it off.
                if (transactionDeadlockCatches != 1 && IsSevereRetryEnabled())
                    continue;
                return true;
            }
            if (IsSevereRetryEnabled())
                return false;
        }
        return false;
    }
}

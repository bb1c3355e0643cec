/*
 * Runs a synchronous or asynchronous action and retries it while a caller-supplied predicate
 * classes the thrown exception as transient and retries remain. Between attempts it waits on the
 * cancellation token's wait handle for a delay that grows geometrically, optionally skipping the
 * first wait. The non-generic overloads wrap the action in a function returning default(object),
 * so every path shares the generic loop. Settings are fixed at construction, so one instance can
 * serve many calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Common.Utils
{
    public class RetryHelper
    {
        private readonly Func<Exception, bool> m_ErrorIsTransient;
        private readonly int deley;

        /// <summary>
        /// Factor applied to the delay once per retry; a value of 1 keeps the delay constant.
        /// </summary>
        private readonly int delayMultiplier;

        // true if we want to make quick first retry
        private readonly bool doQuickFirstRetry;
        private readonly int m_RetryCount;

        // true if we want to put log only at Debug level (because the caller cares for separate logging)
        private readonly bool sofly;

        public RetryHelper(
            Func<Exception, bool> errorIsTransient,
            int retryCount,
            int delayInMilliseconds,
            int delayMultiplier = 1,
            bool fastFirstRetry = false,
            bool silent = false
        )
        {
            // retryCount counts retries, not attempts, so the action runs at most retryCount + 1
            // times; 0 means a single attempt.
            m_ErrorIsTransient = errorIsTransient ?? throw new ArgumentNullException("errorIsTransient");
            m_RetryCount = retryCount;
            deley = delayInMilliseconds;
            this.delayMultiplier = delayMultiplier;
            doQuickFirstRetry = fastFirstRetry;
            sofly = silent;
        }

        public void Execute(Action action, CancellationToken cancellationToken, string actionDescription = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            Execute(() =>
            {
                action();
                return default(object);
            }, cancellationToken, actionDescription);
        }

        public TResult Execute<TResult>(Func<TResult> action, CancellationToken cancellationToken,
            string actionDescription = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (string.IsNullOrEmpty(actionDescription))
            {
                actionDescription = "action";
            }

            var currentRetry = 0;

            TResult result;
            for (;;)
            {
                currentRetry++;
                cancellationToken.ThrowIfCancellationRequested();
                // Once the attempt number exceeds m_RetryCount, or the predicate returns false,
                // the exception filter does not match and the exception propagates unchanged with
                // its stack intact. The predicate is not called at all after the budget is spent.
                try
                {
                    result = action();
                    break;
                }
                catch (Exception ex) when (currentRetry <= m_RetryCount && m_ErrorIsTransient(ex))
                {
                    if (!sofly)
                    {
                        Logger.Warning(
                            $"Hint: Is there valid service account file exist in certificates folder? Action: {actionDescription} with error: {ex.Message}");
                    }

                    (sofly ? (Action<string>)Logger.Debug : Logger.Info)(
                        $"Warning: Retry - {currentRetry} time for {actionDescription}");
                }

                // wait to retry the operation
                if (!doQuickFirstRetry || currentRetry > 1)
                {
                    // Reached only after a caught failure, because success breaks out of the loop.
                    // A cancelled token ends the wait early, and the check at the top of the next
                    // iteration then throws OperationCanceledException.
                    cancellationToken.WaitHandle.WaitOne(CalculateExponentialDelay(currentRetry));
                }
            }

            return result;
        }

        public async Task ExecuteAsync(Func<Task> taskAction, CancellationToken cancellationToken,
            string actionDescription = null)
        {
            if (taskAction == null)
            {
                throw new ArgumentNullException(nameof(taskAction));
            }

            await ExecuteAsync(async () =>
            {
                await taskAction();
                return default(object);
            }, cancellationToken, actionDescription);
        }

        public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskAction,
            CancellationToken cancellationToken,
            string actionDescription = null)
        {
            if (taskAction == null)
            {
                throw new ArgumentNullException(nameof(taskAction));
            }

            if (string.IsNullOrEmpty(actionDescription))
            {
                actionDescription = "action";
            }

            var currentRetry = 0;

            TResult result;
            for (;;)
            {
                currentRetry++;
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    result = await taskAction();
                    break;
                }
                catch (Exception ex) when (currentRetry <= m_RetryCount && m_ErrorIsTransient(ex))
                {
                    // Unlike the synchronous loop, this one logs at Warning and Info whatever the
                    // silent flag says, and it leaves out the exception message.
                    Logger.Warning($"Hint: Is there valid service account file exist in certificates folder? Action: {actionDescription} failed");

                    Logger.Info($"Warning: Retry - {currentRetry} time for {actionDescription}");

                    // wait to retry the operation
                    if (!doQuickFirstRetry || currentRetry > 1)
                    {
                        cancellationToken.WaitHandle.WaitOne(CalculateExponentialDelay(currentRetry));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The delay before retry n is deley * delayMultiplier^(n-1). With 100 ms and a multiplier
        /// of 2, retries 1, 2 and 3 wait 100, 200 and 400 ms. With fastFirstRetry the wait after
        /// the first failure is skipped, so the waits become 0, 200 and 400 ms.
        /// </summary>
        private int CalculateExponentialDelay(int currentRetryCnt)
        {
            return (int)(deley * Math.Pow(delayMultiplier, currentRetryCnt - 1));
        }
    }
}

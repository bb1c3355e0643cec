/*
 * Runs PowerShell work on a single static thread pool sized to the processor count. Each run goes
 * through RetryExecutionPolicy with the given attempt count. RunInBackground starts the work
 * immediately. CreateTaskRunner builds a runner with the same work but does not call Start on it.
 * Each attempt runs a PowershellAsyncTaskRunner on the given connection pool and blocks its thread
 * until that runner finishes.
 */
using System;
using System.Threading;
using Ellavan.Common.Powershell;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.MailboxPermissions;

internal static class ThreadPoolHelper
{
    private static SmartThreadPool _pool = SmartThreadPool.CreateThreadPool(Environment.ProcessorCount, ApartmentState.MTA);

    internal static AsyncTaskRunner RunInBackground(IPowershellConnectionPool pool, Action<IPowershellConnection> task, int attemptsCount)
    {
        var runner = new AsyncTaskRunner(_pool);

        runner.Start(() => RunPowershellScope(pool, task, attemptsCount));

        return runner;
    }

    internal static AsyncTaskRunner CreateTaskRunner(IPowershellConnectionPool pool, Action<IPowershellConnection> task, int attemptsCount)
    {
        return new AsyncTaskRunner(_pool, () => RunPowershellScope(pool, task, attemptsCount));
    }

    private static void RunPowershellScope(IPowershellConnectionPool pool, Action<IPowershellConnection> task, int attemptsCount)
    {
        RetryExecutionPolicy.Execute(() => RunPowershellTask(pool, task), attemptsCount,
            (ex) =>
            {
                // Non-PowerShell exceptions are rethrown from this handler wrapped in a plain
                // Exception. PowershellException returns normally from it.
                if (!(ex is PowershellException))
                {
                    throw new Exception(ex.Message, ex);
                }
            });
    }

    private static void RunPowershellTask(IPowershellConnectionPool pool, Action<IPowershellConnection> task)
    {
        var runner = new PowershellAsyncTaskRunner(pool, task);

        runner.Start();
        // Wait blocks, so RunPowershellTask returns only after the PowerShell task has finished.
        runner.Wait();
    }
}

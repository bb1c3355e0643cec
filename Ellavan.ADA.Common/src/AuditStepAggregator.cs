/*
 * Runs a set of auditors one after another while holding a named single-instance guard, and merges
 * the result rows of each auditor into one results object that it returns.
 */
using System.Collections.Generic;

using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Threading;

internal sealed class AuditStepAggregator : IThreadRunable<AuditStepResults>
{
    readonly string singleInstanceName = ResourceStrings.GetString(-1403046301);
    private IEnumerable<IThreadRunable<AuditStepResults>> _threadTasks = new List<IThreadRunable<AuditStepResults>>();
    private AuditStepResults _result = new AuditStepResults();
    public AuditStepAggregator(IEnumerable<IThreadRunable<AuditStepResults>> threadsAuditors)
    {
        _threadTasks = threadsAuditors;
    }

    AuditStepResults IThreadRunable<AuditStepResults>.PerformAction()
    {
        using (SingleInstance singleInstance = new SingleInstance(singleInstanceName))
        {
            // The wait is given an infinite timeout, so it is never cut short by time.
            singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
            foreach (IThreadRunable<AuditStepResults> threadAction in _threadTasks)
            {
                // Rows are appended in the order the auditors were passed to the constructor.
                _result.Results.AddRange(threadAction.PerformAction().Results);
            }
            return _result;
        }
    }
}

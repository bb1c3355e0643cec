// Written from their callers (122 ChangeSummaryReportTaskManager, 171, 172 TaskService: a health
// provider read once on one thread, HealthDataProviderFactory.GetDefault(storage, new
// SingleThreadedModel(), new NullDataSetWriter<LogEventInfo>())), and 122/171's WaitPolicy over a
// cancellation wait handle: missing from the tree.
using System.Threading;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common
{
    /// <summary>For objects used by one thread only: its lock objects do nothing (055's NoLockPolicy).</summary>
    public class SingleThreadedModel : IThreadingModel
    {
        public ILockPolicy CreateLockObject() => new NoLockPolicy();
    }
}

namespace Ellavan.Spa.Common.Data
{
    /// <summary>A writer that drops every record.</summary>
    public class NullDataSetWriter<T> : IDataSetWriter<T>
    {
        public void AppendRecord(T record)
        {
        }

        public void Flush()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Ellavan.Spa.Common.Threading
{
    /// <summary>Waits on the handle (a cancellation token's), so a cancel ends the wait early.</summary>
    public class WaitPolicy : IWaitPolicy
    {
        private readonly WaitHandle waitHandle;

        public WaitPolicy(WaitHandle waitHandle)
        {
            this.waitHandle = waitHandle;
        }

        public void Wait(int milliseconds)
        {
            waitHandle.WaitOne(milliseconds);
        }
    }
}

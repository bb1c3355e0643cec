/*
 * Queues Action tasks; FinishExternalScheduling ends outside scheduling, FinishHandle is a
 * WaitHandle to wait on, and ThreadCount reports threads.
 */
using System;
using System.Threading;

namespace Ellavan.Spa.Sit.Collect.Task
{
    interface ITaskScheduler : IDisposable
    {
        void ScheduleTask(Action action);
        void FinishExternalScheduling();
        WaitHandle FinishHandle { get;}
        int ThreadCount { get; }

    }
}

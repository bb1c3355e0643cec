/*
 * Extends the thread pool with Stop, a Busy flag and a wait handle for readiness.
 */
using System.Threading;

namespace Ellavan.Common.Services.Threading.ThreadPool
{
	public interface IThreadPoolEx : IThreadPool
    {
        void Stop();
        bool Busy { get; }
        WaitHandle ReadyEvent { get; }
    }
}

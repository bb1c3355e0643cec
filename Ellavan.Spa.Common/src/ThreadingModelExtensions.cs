using System.Threading;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// The atomic flag operations of a threading model (171 BackgroundTaskManager guards its tasks
    /// with CompareExchange on int flags). The only model, MultithreadedModel, is shared between
    /// threads, so the exchange is an interlocked one.
    /// </summary>
    public static class ThreadingModelExtensions
    {
        public static int CompareExchange(this IThreadingModel threadingModel, ref int location, int value, int comparand)
        {
            return Interlocked.CompareExchange(ref location, value, comparand);
        }
    }
}

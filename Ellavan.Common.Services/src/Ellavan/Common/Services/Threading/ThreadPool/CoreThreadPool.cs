/*
 * Passes work items to the process-wide .NET thread pool. Arguments reach the action through the
 * lambda's captured variables, not through the callback's state parameter.
 */
using System;
using System.Threading;

namespace Ellavan.Common.Services.Threading.ThreadPool {
    public class CoreThreadPool : IThreadPool {
        public void QueueUserWorkItem<T>(Action<T> action, T arg) {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => action(arg), arg);
        }

        public void QueueUserWorkItem(Action action) {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => action(), null);
        }
    }
}

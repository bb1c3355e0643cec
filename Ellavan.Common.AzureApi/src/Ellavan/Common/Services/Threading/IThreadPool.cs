/*
 * Internal work queue taking either a plain action or an action with one typed parameter.
 */
using System;

namespace Ellavan.Common.Services.Threading
{
    interface IThreadPool
    {
        void QueueUserWorkItem<T>(Action<T> action, T parameter);
        void QueueUserWorkItem(Action action);
    }
}

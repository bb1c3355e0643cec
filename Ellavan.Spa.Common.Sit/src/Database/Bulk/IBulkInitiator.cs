/*
 * Declares a disposable bulk initiator that takes caller-supplied setup and teardown actions, and
 * a manager that returns one for a given context.
 */
namespace Ellavan.Spa.Common.Sit.Database.Bulk
{
    using System;

    public interface IBulkInitiator : IDisposable
    {
        void InitBulk(Action initBulkAction);

        void DeinitBulk(Action deinitBulkAction);
    }

    public interface IBulkManager<T>
    {
        IBulkInitiator GetBulkInitiator(T context);
    }
}

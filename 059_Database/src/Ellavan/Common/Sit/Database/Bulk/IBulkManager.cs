using System;

namespace Ellavan.Common.Sit.Database.Bulk
{
    /// <summary>
    /// Disposing the initiator ends its bulk scope.
    /// </summary>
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

using System;

namespace Ellavan.Common.Sit.Database.Bulk
{
    /// <summary>
    /// Disposing the initiator ends its bulk scope. It is the one the SitLib.Upload importers take.
    /// </summary>
    public interface IBulkInitiator : IDisposable, Ellavan.Common.SitLib.Upload.IBulkInitiator
    {
        void InitBulk(Action initBulkAction);

        void DeinitBulk(Action deinitBulkAction);
    }

    public interface IBulkManager<T>
    {
        IBulkInitiator GetBulkInitiator(T context);
    }
}

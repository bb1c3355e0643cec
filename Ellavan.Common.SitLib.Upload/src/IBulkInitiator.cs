/*
 * Covariant factory contract, plus a disposable bulk initiator that receives the init and deinit
 * actions to run.
 */
using System;

namespace Ellavan.Common.SitLib.Upload
{
    public interface ICreationPolicy<out T>
    {
        T Create();
    }

    public interface IBulkInitiator : IDisposable
    {
        void InitBulk(Action initBulkAction);
        void DeinitBulk(Action deinitBulkAction);
    }


}

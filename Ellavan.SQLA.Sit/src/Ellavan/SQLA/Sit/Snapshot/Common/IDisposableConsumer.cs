using System;

namespace Ellavan.SQLA.Sit.Snapshot.Common
{
    /// <summary>
    /// A consumer that the snapshot writers hand out per kind of object; the collector disposes it
    /// after Complete (SnapshotCollectorBase.WriteData).
    /// </summary>
    public interface IDisposableConsumer<T> : IConsumer<T>, IDisposable
    {
    }
}

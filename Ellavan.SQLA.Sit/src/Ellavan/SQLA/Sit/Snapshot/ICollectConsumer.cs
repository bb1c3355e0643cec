/*
 * Disposable membership sink that also hands out the server writer and per-database writers chosen
 * by integer id.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Writer;
using System;

namespace Ellavan.SQLA.Sit.Snapshot
{
    public interface ICollectConsumer : IWindowsMembershipConsumer, IDisposable
    {
        IServerWriter GetServerWriter();
        IDatabaseWriter GetDatabaseWriter(int dbId);
    }
}

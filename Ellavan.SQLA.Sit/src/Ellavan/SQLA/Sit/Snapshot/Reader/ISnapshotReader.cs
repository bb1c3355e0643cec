/*
 * Opens the server reader and per-database readers over one disposable snapshot.
 */
using System;

namespace Ellavan.SQLA.Sit.Snapshot.Reader
{
    public interface ISnapshotReader : IDisposable
    {
        IServerReader GetServerReader();
        IDatabaseReader GetDatabaseReader(int id);
    }
}

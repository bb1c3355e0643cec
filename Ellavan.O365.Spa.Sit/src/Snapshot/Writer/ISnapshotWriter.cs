/*
 * Disposable snapshot entry for writing, giving the shared writer or one site collection writer by
 * id.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    interface ISnapshotWriter : IDisposable
    {
        ICommonWriter GetCommonSnapshotWriter();
        ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId);
    }
}

/*
 * Disposable snapshot root, giving the common reader and per-id site collection readers.
 */
using System;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    interface ISnapshotReader : IDisposable
    {
        ICommonSnapshotReader GetCommonSnapshotReader();

        ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId);
    }
}

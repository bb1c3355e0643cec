/*
 * Disposable Alcyone snapshot root, giving a common reader and per-id site collection readers.
 */
using System;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    interface ISnapshotReader : IDisposable
    {
        ICommonSnapshotReader GetCommonSnapshotReader();

        ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId);
    }
}

/*
 * Disposable snapshot entry that opens the shared reader or a site collection reader by id.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader
{
    interface ISnapshotReader : IDisposable
    {
        ICommonReader GetCommonSnapshotReader();
        ISiteCollectionReader GetSiteCollectionSnapshotReader(int siteCollectionId);
    }
}

/*
 * Disposable root of a Maia snapshot, giving one common reader plus a site collection reader per
 * int id.
 */
using System;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
    interface ISnapshotReader : IDisposable
    {
        ICommonSnapshotReader GetCommonSnapshotReader();

        ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId);
    }
}

/*
 * Disposable root writer that hands out one common writer and one writer per site collection id.
 */
using System;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal interface ISnapshotWriter : IDisposable
    {
        ICommonWriter GetCommonSnapshotWriter();

        ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId);
    }
}

/*
 * Disposable entry to an older-format snapshot, giving one shared reader and a reader per site
 * collection id.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader
{
    interface ISnapshotReader: IDisposable
    {
        ICommonReader GetCommonSnapshotReader();
        ISiteCollectionReader GetSiteCollectionSnapshotReader(int siteCollectionId);
    }
}

/*
 * Entry point to a snapshot that returns one common reader and, for a given integer site
 * collection id, a site collection reader. The whole reader is disposable.
 */
using System;

using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Reader
{
    interface ISnapshotReader : IDisposable
    {
        ICommonReader GetCommonSnapshotReader();

        ISiteCollectionReader GetSiteCollectionSnapshotReader(int siteCollectionId);
    }
}

/*
 * Entry point to a snapshot. It hands out one common reader and, for each integer site collection
 * id, a site collection reader, and the whole reader is disposable.
 */
using System;

using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Reader
{
    interface ISnapshotReader : IDisposable
    {
        ICommonReader GetCommonSnapshotReader();

        ISiteCollectionReader GetSiteCollectionSnapshotReader(int siteCollectionId);
    }
}

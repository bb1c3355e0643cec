/*
 * Fixed values for the obsolete snapshot converter, grouped by the snapshot part they belong to.
 * Each value is a single static instance, so every use shares the same object.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter
{
    internal static class ObsoleteSnapshotConvertingConstants
    {
        public static class Common
        {
            public static Version Version = new Version(0, 0, 0, 0);
            /// <summary>
            /// Built with CollectMode.None.
            /// </summary>
            public static SnapshotInfo SnapshotInfo = new SnapshotInfo(CollectMode.None);
            public static CommonMetrics CommonMetrics = new CommonMetrics(0);
        }

        public static class SiteCollection
        {
            /// <summary>
            /// All three integer arguments are -1, and the flag is false.
            /// </summary>
            public static SiteCollectionMetrics SiteCollectionMetrics = new SiteCollectionMetrics(-1, -1, -1, false);
        }
    }
}

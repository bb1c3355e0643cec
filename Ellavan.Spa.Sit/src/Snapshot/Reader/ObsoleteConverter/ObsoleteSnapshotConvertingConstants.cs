using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter
{
    internal static class ObsoleteSnapshotConvertingConstants
    {
        public static class Common
        {
            public static Entity.Common.CommonMetrics CommonMetrics =
                new Entity.Common.CommonMetrics(0);

            public static Version Version = new Version(0, 0, 0, 0);
            public static class Anonymous
            {
                /// <summary>
                /// Never assigned here, so it holds the enum's zero value; ShareByLinkEnabled below
                /// likewise stays false.
                /// </summary>
                public static Entity.Enums.AnonymousAllowedState AnonymousAllowedState;
            }

            public static class SiteCollection
            {
                public static bool ShareByLinkEnabled;
            }
        }

        public static class SiteCollection
        {
            public static Entity.SiteCollection.SiteCollectionMetrics SiteCollectionMetrics =
                new Entity.SiteCollection.SiteCollectionMetrics(false, false, -1, -1, -1, -1);

            public static IEnumerable<int> EmptyGroupIds = Enumerable.Empty<int>();
            public static IEnumerable<int> AnonymousSharedSites = Enumerable.Empty<int>();
            public static IEnumerable<int> EveryoneSharedObjects = Enumerable.Empty<int>();

            public static class SPObject
            {
                public static Guid NativeId = Guid.Empty;
            }
        }
    }
}

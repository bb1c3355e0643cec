/*
 * Holds immutable security and size counts for one site collection, built either from nine given
 * values or by merging a pre-pass result with an optional post-pass result. The three post-pass
 * counts (list items, documents, everyone-shared objects) use -1 when no post pass was supplied,
 * and IsCompleted reports whether all three hold real values. ConvertToCsv writes only the six
 * pre-pass values, in the order ConvertFromCsv reads them back.
 */
using System;
using System.Linq;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection
{
    internal partial class SiteCollectionMetrics
    {
        // true if site collection has item with broken inheritance
        private readonly bool _hasBreakInheritance;

        // true if ShareByLinkEnabled is turned on
        private readonly bool _shareByLinkEnabled;

        // count of sites with anonymous access enabled
        private readonly int _anonymousSharingSitesCount;

        // count of subsites
        private readonly int _sitesCount;

        // count of groups without members
        private readonly int _emptyGroupsCount;

        // count of groups
        private readonly int _groupsCount;

        // count of list items
        private readonly int _listItemsCount;

        // count of documents
        private readonly int _documentsCount;

        // count of items with everyone permissions
        private readonly int _everyoneSharedObjectsCount;

        /// <summary>
        /// Stores all nine values as given, with no range checks, so a negative post-pass count
        /// passed here also makes IsCompleted false.
        /// </summary>
        public SiteCollectionMetrics(
            bool hasBreakInheritance,
            bool shareByLinkEnabled,
            int anonymousSharingSitesCount,
            int sitesCount,
            int emptyGroupsCount,
            int groupsCount,
            int listItemsCount,
            int documentsCount,
            int everyoneSharedObjectsCount)
        {
            _hasBreakInheritance = hasBreakInheritance;
            _shareByLinkEnabled = shareByLinkEnabled;
            _anonymousSharingSitesCount = anonymousSharingSitesCount;
            _sitesCount = sitesCount;
            _emptyGroupsCount = emptyGroupsCount;
            _groupsCount = groupsCount;
            _listItemsCount = listItemsCount;
            _documentsCount = documentsCount;
            _everyoneSharedObjectsCount = everyoneSharedObjectsCount;
        }

        /// <summary>
        /// The pre-pass result is required, while the post-pass result may be null; for example,
        /// with pos == null, ListItemsCount, DocumentsCount and EveryoneSharedObjectsCount are all
        /// -1 and IsCompleted is false.
        /// </summary>
        public SiteCollectionMetrics(PreSiteCollectionMetrics pre, PostSiteCollectionMetrics pos)
        {
            if (pre == null)
                throw new ArgumentNullException("pre");
            
            // The null-conditional access gives null when pos is missing, and ?? turns that into
            // the -1 marker that IsCompleted tests.
            _listItemsCount = pos?.ListItemsCount ?? -1;
            _documentsCount = pos?.DocumentsCount ?? -1;
            _everyoneSharedObjectsCount = pos?.EveryoneSharedObjectsCount ?? -1;

            _hasBreakInheritance = pre.HasBreakInheritance;
            _shareByLinkEnabled = pre.ShareByLinkEnabled;
            _anonymousSharingSitesCount = pre.AnonymousSharingSitesCount;
            _sitesCount = pre.SitesCount;
            _emptyGroupsCount = pre.EmptyGroupsCount;
            _groupsCount = pre.GroupsCount;
        }


        public bool HasBreakInheritance { get { return _hasBreakInheritance; } }

        public bool ShareByLinkEnabled { get { return _shareByLinkEnabled; } }

        public int AnonymousSharingSitesCount { get { return _anonymousSharingSitesCount; } }

        public int SitesCount { get { return _sitesCount; } }

        public int EmptyGroupsCount { get { return _emptyGroupsCount; } }

        public int GroupsCount { get { return _groupsCount; } }

        public int ListItemsCount { get { return _listItemsCount; } }

        public int DocumentsCount { get { return _documentsCount; } }

        public int EveryoneSharedObjectsCount { get { return _everyoneSharedObjectsCount; } }

        /// <summary>
        /// True only when none of the three post-pass counts is negative; the six pre-pass values
        /// are not checked.
        /// </summary>
        public bool IsCompleted
        {
            get
            {                
                if (ListItemsCount < 0)
                    return false;

                if (DocumentsCount < 0)
                    return false;

                if (EveryoneSharedObjectsCount < 0)
                    return false;

                return true;
            }
        }


        /// <summary>
        /// Writes six fields in fixed order: the two flags as bool.ToString text, then the four
        /// pre-pass counts; the three post-pass counts are left out of the line.
        /// </summary>
        public static string ConvertToCsv(SiteCollectionMetrics metrics)
        {            
            return Ellavan.Spa.Common.Obsolete.Meissa_9_96.CsvHelper.Join(new[]
            {
                metrics.HasBreakInheritance.ToString(),
                metrics.ShareByLinkEnabled.ToString(),
                metrics.AnonymousSharingSitesCount.ToString(),
                metrics.SitesCount.ToString(),
                metrics.EmptyGroupsCount.ToString(),
                metrics.GroupsCount.ToString()
            });
        }


        /// <summary>
        /// Expects exactly the six fields ConvertToCsv writes, in the same order; bool.Parse and
        /// int.Parse throw a FormatException on a malformed field.
        /// </summary>
        public static SiteCollectionMetrics ConvertFromCsv(string csv)
        {
            var parts = Ellavan.Spa.Common.Obsolete.Meissa_9_96.CsvHelper.Split(csv, 6);
            
            return new SiteCollectionMetrics(
                bool.Parse(parts[0]), 
                bool.Parse(parts[1]), 
                int.Parse(parts[2]), 
                int.Parse(parts[3]), 
                int.Parse(parts[4]), 
                int.Parse(parts[5]));
        }
    }
}

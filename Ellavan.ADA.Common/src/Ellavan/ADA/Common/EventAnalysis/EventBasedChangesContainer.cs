/*
 * Looks up change records by object SID: first a comparer-based search over the list passed in,
 * then, if that finds nothing, a case-insensitive scan of changes added through AddChange. Each
 * added change goes into both collections.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.ADA.Common.Data;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public class EventBasedChangesContainer
    {
        private readonly IList<ADChangeElem> changes;
        private readonly BinarySearcher<ADChangeElem> searcher;
        /// <summary>
        /// Holds only changes added through AddChange, newest first, so the fallback scan returns
        /// them in reverse order of addition.
        /// </summary>
        private readonly LinkedList<ADChangeElem> eventChanges = new LinkedList<ADChangeElem>();

        public EventBasedChangesContainer(IList<ADChangeElem> changes)
        {
            this.changes = changes;
            searcher = new BinarySearcher<ADChangeElem>(changes, new ActiveDirectoryObjectSidComparer());
        }

        internal IList<ADChangeElem> GetChangesByObjectSid(ELEntry elem)
        {
            // The probe element carries only the SID, so the comparer decides what counts as a
            // match.
            List<ADChangeElem> collection = new List<ADChangeElem>(searcher.Search(new ADChangeElem()
            {
                ObjectSid = elem.ObjectSid
            }));
            // Results never come from both sources; the scan runs only when the search found
            // nothing.
            if (collection.Count == 0)
                collection.AddRange((IEnumerable<ADChangeElem>) FindChangesByObjectSid(eventChanges, elem.ObjectSid));
            TraceHelper.TraceVerbose("Sid: {0} found here: {1}", (object) elem.ObjectSid, collection.Count > 0 ? (object) "inline changes" : (object) "event changes");
            return (IList<ADChangeElem>) collection;
        }

        private static IList<ADChangeElem> FindChangesByObjectSid(IEnumerable<ADChangeElem> changes, string objectSid)
        {
            List<ADChangeElem> adChangeElemList = new List<ADChangeElem>();
            foreach (ADChangeElem adChangeElem in changes)
            {
                // SIDs that differ only in letter case match here.
                if (adChangeElem.ObjectSid.Equals(objectSid, StringComparison.OrdinalIgnoreCase))
                    adChangeElemList.Add(adChangeElem);
            }
            return (IList<ADChangeElem>) adChangeElemList;
        }

        internal void AddChange(ADChangeElem change)
        {
            // AddFirst keeps the newest change at the front of the scan.
            this.eventChanges.AddFirst(change);
            changes.Add(change);
        }
    }
}

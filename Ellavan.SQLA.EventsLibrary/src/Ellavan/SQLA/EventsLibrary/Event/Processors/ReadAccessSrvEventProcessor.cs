/*
 * Reports read access across the server, leaving out the databases listed at construction. It
 * starts from the shared read-access filters and adds one inequality per excluded database id.
 */
using System.Collections.Generic;
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public class ReadAccessSrvEventProcessor:ReadAccessBaseEventProcessor
    {
        /// <summary>
        /// Holds the caller's list by reference, so items added to it after construction show up in
        /// later GetAccessFilter calls.
        /// </summary>
        private readonly List<int> ExcludedDbs;

        public ReadAccessSrvEventProcessor(List<int> excludedDbs, Dictionary<OmitType, List<string>> omits)
            :base (omits)
        {
            ExcludedDbs = excludedDbs;
        }

        #region Overrides of EventProcessorBase

        public override EventType EventType { get { return EventType.ReadAccess; } }

        protected override string GetTraceName()
        {
            return "Read Access";
        }

        protected override List<string> GetAccessFilter()
        {
            var accessFilter = GetBaseReadAccessFilters();
            // For excluded ids 5 and 9 this adds "DatabaseID <> 5" and "DatabaseID <> 9". An empty
            // list adds nothing, and a null list throws here.
            foreach (var excluded in ExcludedDbs)
            {
                accessFilter.Add(string.Format("DatabaseID <> {0}",excluded));
            }
            return accessFilter;
        }
        #endregion
    }
}

/*
 * Builds trace setup for logon processors from a subclass-supplied name, event ID list and filter
 * list, and offers a shared filter list that excludes each configured database.
 */
using System.Collections.Generic;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public abstract class LogonEventProcessorBase :
        EventProcessor
    {
        private readonly List<int> _excludedDbs;

        /// <summary>
        /// The list is kept by reference, so later changes to it show up in filters built
        /// afterwards.
        /// </summary>
        public LogonEventProcessorBase(List<int> excludedDbs)
        {
            _excludedDbs = excludedDbs;
        }

        protected override Common.TraceInitInfo GetInitInfo()
        {
            string name = GetTraceName();
            var events = GetEvents();
            var filter = GetAccessFilter();

            var traceInitInfo = new Common.TraceInitInfo(name, events, filter);
            return traceInitInfo;
        }

        protected abstract string GetTraceName();
        protected abstract List<int> GetEvents();
        protected abstract List<string> GetAccessFilter();

        /// <summary>
        /// Produces one DBLogonFilter string per excluded database ID, in list order; an empty list
        /// gives no filters.
        /// </summary>
        protected List<string> GetBaseLogonFilter()
        {
            int databaseId = 0;
            var filter = new List<string>();
            
            foreach (var excludedDb in _excludedDbs)
            {
                databaseId = excludedDb;
                filter.Add(Resources.SqlTraceColumns.DBLogonFilter.F(databaseId));
            }

            return filter;
        }
    }
}

/*
 * Reports read access for a single database, chosen by its id at construction. Both the trace name
 * and the access filter carry that id, added on top of the shared read-access filters.
 */
using System.Collections.Generic;
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public class ReadAccessDbEventProcessor : ReadAccessBaseEventProcessor
    {
        /// <summary>
        /// The database id is fixed for the processor's lifetime and used in both the trace name
        /// and the filter.
        /// </summary>
        private readonly int Dbid;

        public ReadAccessDbEventProcessor(int dbId, Dictionary<OmitType, List<string>> omits)
            :base (omits)
        {
            Dbid = dbId;
        }

        #region Overrides of EventProcessorBase

        public override EventType EventType { get { return EventType.ReadAccessDb; } }

        protected override string GetTraceName()
        {
            // For a Dbid of 7 this gives "Read Access DBID:7", so processors for different
            // databases get different trace names.
            var template = "{0} DBID:{1}";
            return string.Format(template, "Read Access", Dbid);
        }

        protected override List<string> GetAccessFilter()
        {
            var accessFilter = GetBaseReadAccessFilters();
            // Adds "DatabaseID = 7" for a Dbid of 7, next to the shared read-access conditions.
            accessFilter.Add(string.Format("DatabaseID = {0}",Dbid));
            return accessFilter;
        }
        #endregion
    }
}

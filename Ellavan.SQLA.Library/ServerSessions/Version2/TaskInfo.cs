// Part of Ellavan.SQLA.Library, missing from the tree and written from its callers (152 TraceCollector,
// TraceSessionRw, TraceReaderHelper): what a collect task of a monitoring plan runs with.
using System;
using Ellavan.SQLA.Helper.CS.Configuration;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
    public class TaskInfo
    {
        /// <summary>The monitoring plan's folder for its session files.</summary>
        public string LocalSavePath { get; set; }

        public Guid ManagedObjectGuid { get; set; }

        public EventsTraceSettings EventsTraceSettings { get; set; }
    }
}

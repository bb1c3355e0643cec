// Part of Ellavan.SQLA.Helper.CS, missing from the tree and written from its callers (152 EventsLibrary:
// SqlTraceReader, ServerTraceCollector, IncludeUIFilter): the trace's file settings and the omit values a
// user sets for a monitoring plan.
namespace Ellavan.SQLA.Helper.CS.Configuration
{
    /// <summary>The size of each trace file (MB) and how many files roll over.</summary>
    public class EventsTraceSettings
    {
        public int MaxFileSize { get; set; }

        public int MaxRolloverFiles { get; set; }
    }

    /// <summary>Values whose events are left out: application, account (who) and workstation.</summary>
    public interface IOmitValue
    {
        string Application { get; }

        string Who { get; }

        string Workstation { get; }
    }
}

// Part of EventCollectorLib, the interop of ELM's native event-filter component (a COM server of
// the product), missing from the tree and written from its callers (004 EventManager): the
// interfaces and classes they use. The COM server is a native Windows component that is not
// here, so creating its filter set fails as COM does when a class is not registered
// (REGDB_E_CLASSNOTREG), and the callers' error paths run.
using System.Collections;
using System.Runtime.InteropServices;

namespace EventCollectorLib
{
    public interface EventLog
    {
        string Name { get; }
    }

    public interface IECEventLogEnum : IEnumerable { }

    /// <summary>The native filter set of one computer: the logs to collect and the filter text.</summary>
    public interface Filters
    {
        void Init(string templateFile);
        object EventLogs { get; }
        bool UseFilter { get; }
        void AddFilter(string eventLog, int flags, string eventId, string source, string user, string computer, int eventType, int category);
    }

    public interface IECFilters : Filters { }

    public class FiltersClass : IECFilters
    {
        public FiltersClass() => throw new COMException("The event filter class FiltersClass is not registered (the native ELM event collector is not installed).", unchecked((int)0x80040154));
        public void Init(string templateFile) { }
        public object EventLogs => null;
        public bool UseFilter => false;
        public void AddFilter(string eventLog, int flags, string eventId, string source, string user, string computer, int eventType, int category) { }
    }
}

// Written from its callers (120 EventsHelper): the category an event log entry of a task is filed under.
namespace Ellavan.Spa.Common.Core.Logging
{
    /// <summary>The category numbers of the product's event log entries (LogEventInfo.Category).</summary>
    public enum TaskCategory
    {
        None = 0,
        Common = 1,
        General = 2,
        Report = 3
    }
}

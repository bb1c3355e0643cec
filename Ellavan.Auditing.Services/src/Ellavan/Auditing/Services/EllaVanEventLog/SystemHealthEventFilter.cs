namespace Ellavan.Auditing.Services.EllaVanEventLog
{
    /// <summary>
    /// Missing from the tree; written from its callers (the collector event loggers of 102, 111
    /// and 114). A true result means the event is written; Filter lets every event through, as
    /// 011's event loggers do with their "_ => true".
    /// </summary>
    public static class SystemHealthEventFilter
    {
        public static bool Filter(SystemHealthLogEvents ev)
        {
            return true;
        }

        /// <summary>
        /// Written from its callers (113's executors): only the start of a managed object's run is
        /// written to the event log; its end is reported through the run's status.
        /// </summary>
        public static bool FilterOnlyStart(SystemHealthLogEvents ev)
        {
            return ev == SystemHealthLogEvents.evStartMO;
        }
    }
}

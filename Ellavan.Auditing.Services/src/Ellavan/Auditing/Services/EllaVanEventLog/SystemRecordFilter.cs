using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.Auditing.Services.EllaVanEventLog
{
    /// <summary>
    /// Missing from the tree; written from its callers (the collector event loggers of 102, 111,
    /// 113 and 114 pass FilterMessageText as the record filter). A true result means the record is
    /// written: a record with no message text has nothing to write to the event log.
    /// </summary>
    public static class SystemRecordFilter
    {
        public static bool FilterMessageText(ServiceRecord record)
        {
            return record != null && !string.IsNullOrEmpty(record.Message);
        }
    }
}

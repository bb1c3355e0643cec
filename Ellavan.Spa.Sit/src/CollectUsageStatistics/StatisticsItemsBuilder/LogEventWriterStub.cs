/*
 * Implements IDataSetWriter<LogEventInfo> with empty members, so appended records are discarded
 * and Flush and Dispose do nothing.
 */
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Sit.CollectUsageStatistics.StatisticsItemsBuilder
{
    internal class LogEventWriterStub : IDataSetWriter<LogEventInfo>
    {
        public void Dispose()
        {
        }

        public void AppendRecord(LogEventInfo item)
        {
        }

        public void Flush()
        {
        }
    }
}

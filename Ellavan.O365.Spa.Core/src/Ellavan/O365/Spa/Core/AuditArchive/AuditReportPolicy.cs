// Written from its caller (AuditArchiveManager.SaveReportItems): the report's data sets opened for
// copying into the audit archive, one navigable reader per data set, paired with its key.
using System.Collections.Generic;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.AuditArchive
{
    public class AuditReportPolicy
    {
        private readonly IReportDataItem<string, AuditRecord, long> reportItem;
        private readonly IDataSetWriter<LogEventInfo> logWriter;

        public AuditReportPolicy(IReportDataItem<string, AuditRecord, long> reportItem, IDataSetWriter<LogEventInfo> logWriter)
        {
            this.reportItem = Throw.IfNullElseReturn(reportItem, nameof(reportItem));
            this.logWriter = logWriter;
        }

        /// <summary>
        /// Lazy: each data set is opened when the caller reaches it. A data set that cannot be
        /// opened is reported to the log writer and left out.
        /// </summary>
        public IEnumerable<KeyValuePair<string, INavigableDataSetReader<AuditRecord, long>>> Create()
        {
            var reader = new DataSetCustomReader(new LogEventFactory());
            foreach (var item in reportItem.GetItems())
            {
                var dataSetReader = reader.TryOpenNavigableReader(item.DataSetAccessor, logWriter);
                if (dataSetReader != null)
                    yield return new KeyValuePair<string, INavigableDataSetReader<AuditRecord, long>>(item.Key, dataSetReader);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// Gives the audit archive manager a snapshot of the event data sets waiting for the archive
    /// and their position logs. The service host sets the writers that currently write into the
    /// archive data path; a snapshot closes them first, so their files are read whole.
    /// </summary>
    public class AuditArchiveDataFactory : ICreationPolicy<IReportDataItem<string, Event, long>>, ICreationPolicy<ILogDataHolder<string, string>>
    {
        private readonly IReportDataHolder<string, Event, long> _reportHolder;
        private readonly ILogDataHolder<string, string> _positionDataHolder;

        public AuditArchiveDataFactory(IReportDataHolder<string, Event, long> reportHolder, ILogDataHolder<string, string> positionDataHolder)
        {
            _reportHolder = reportHolder;
            _positionDataHolder = positionDataHolder;
        }

        public IFileDataSetWriter<Event> CurrentAuditEventWriter { get; set; }

        public IFileDataSetWriter<SecurityEvent> CurrentSecurityEventWriter { get; set; }

        public IFileDataSetWriter<ViewEvent> CurrentViewEventWriter { get; set; }

        /// <summary>The storage that queued files are added to.</summary>
        public IFileStorage ReportStorage => _reportHolder;

        public IReportDataItem<string, Event, long> Create()
        {
            // Materialized before the open writers are closed, so files they start afterwards
            // wait for the next move.
            var sortedEvents = _reportHolder.GetSortedItems().ToList();
            CurrentAuditEventWriter?.Close();
            CurrentSecurityEventWriter?.Close();
            CurrentViewEventWriter?.Close();
            return new StoredReportDataItem(sortedEvents);
        }

        public ILogDataHolder<string, string> GetPositionLogHolder()
        {
            return _positionDataHolder;
        }

        ILogDataHolder<string, string> ICreationPolicy<ILogDataHolder<string, string>>.Create()
        {
            return _positionDataHolder;
        }

        private sealed class StoredReportDataItem : IReportDataItem<string, Event, long>
        {
            private readonly IEnumerable<DataStorageItem<string, Event, long>> _storedItems;

            public StoredReportDataItem(IEnumerable<DataStorageItem<string, Event, long>> storedItems)
            {
                _storedItems = storedItems;
            }

            public IEnumerable<DataStorageItem<string, Event, long>> GetItems()
            {
                return _storedItems;
            }
        }
    }
}

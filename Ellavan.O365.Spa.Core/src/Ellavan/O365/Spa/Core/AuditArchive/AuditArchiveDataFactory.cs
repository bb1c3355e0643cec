/*
 * Supplies the audit archive with its two inputs. The first is a snapshot of the sorted stored
 * audit items, taken from the report holder and wrapped as a report data item. The second is the
 * position log holder given at construction. Creating the snapshot also closes the current audit
 * record writer, if one is set. The lazy-load flag decides whether the snapshot is a list built on
 * the spot or the holder's sequence handed on as is. It also exposes the file storage to which new
 * report files are added.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.AuditArchive
{
    /// <summary>
    /// Создает <see cref="IReportDataItem{TKey, TValue, TSort}"/>
    /// </summary>
    public class AuditArchiveDataFactory : ICreationPolicy<IReportDataItem<string, AuditRecord, long>>, ICreationPolicy<ILogDataHolder<string, string>>
    {
        private readonly IReportDataHolder<string, AuditRecord, long> _reportHolder;
        private IFileDataSetWriter<AuditRecord> _currentAuditTimestampWriter;
        private readonly IFileStorage _reportStorage;
        private readonly ILogDataHolder<string, string> _positionDataHolder;
        private readonly bool _lazyLoad;

        public AuditArchiveDataFactory(IReportDataHolder<string, AuditRecord, long> reportHolder, ILogDataHolder<string, string> positionDataHolder,
            IFileStorage reportStorage, bool lazyLoad)
        {
            _reportHolder = reportHolder;
            _reportStorage = reportStorage;
            _positionDataHolder = positionDataHolder;
            _lazyLoad = lazyLoad;
        }

        public IReportDataItem<string, AuditRecord, long> Create()
        {
            // With lazy load off, ToList reads all sorted items before the writer is closed on the
            // next line. With it on, the sequence is kept as returned and is only enumerated when
            // a consumer walks it, after that close.
            var sortedAuditEvents = _lazyLoad ? _reportHolder.GetSortedItems() : _reportHolder.GetSortedItems().ToList();
            // The writer may be unset; the null-conditional skips the close in that case.
            CurrentAuditRecordWriter?.Close();

            return new StoredReportDataItem<string, long>(sortedAuditEvents);
        }

        public ILogDataHolder<string, string> GetPositionLogHolder()
        {
            return _positionDataHolder;
        }

        /// <summary>
        /// Both this explicit implementation and GetPositionLogHolder return the same holder
        /// instance, so callers share one position log state.
        /// </summary>
        ILogDataHolder<string, string> ICreationPolicy<ILogDataHolder<string, string>>.Create()
        {
            return _positionDataHolder;
        }

        public IFileDataSetWriter<AuditRecord> CurrentAuditRecordWriter
        {
            get { return _currentAuditTimestampWriter; }
            set { _currentAuditTimestampWriter = value; }
        }

        /// <summary>
        /// Holds the sequence it was given and returns it unchanged from GetItems, so whether
        /// repeated enumeration re-reads storage depends on the lazy-load choice in Create.
        /// </summary>
        private sealed class StoredReportDataItem<T1, T3>
            : IReportDataItem<T1, AuditRecord, T3>
        {
            readonly IEnumerable<DataStorageItem<T1, AuditRecord, T3>> _storedItems;

            public StoredReportDataItem(IEnumerable<DataStorageItem<T1, AuditRecord, T3>> storedItems)
            {
                _storedItems = storedItems;
            }

            public IEnumerable<DataStorageItem<T1, AuditRecord, T3>> GetItems()
            {
                return _storedItems;
            }
        }

        public IFileStorage ReportStorage { get { return _reportStorage; } }
    }
}

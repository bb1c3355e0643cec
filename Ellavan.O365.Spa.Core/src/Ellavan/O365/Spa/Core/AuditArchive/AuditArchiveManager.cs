/*
 * Copies pending audit records into archive files and then, by default, deletes the source files
 * that were copied. MoveToArchive holds an operation lock for the whole run. Inside it, under a
 * second collection lock, it takes a snapshot of report items and position logs from the data
 * factory. It then saves them in bulk through a copier wrapped with logging and cancellation,
 * collecting the saved keys. Finally it deletes only those keys' report files and position logs.
 * AddFileToQueue takes the same collection lock, so a new file cannot join storage while a
 * snapshot is being built, though it can while saving runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.AuditArchive
{
    /// <summary>
    /// Copy AuditRecord to Audit archive files.
    /// </summary>
    public sealed class AuditArchiveManager : IAuditArchiveManager, IDisposable
    {
        private bool _deleteDataAfterCopy;
        private readonly AuditArchiveManagerParams _auditArchiveManagerParams;
        private readonly ILockPolicy _threadOperationLock;
        private readonly ILockPolicy _threadCollectionLock;

         public AuditArchiveManager(AuditArchiveManagerParams auditArchiveManagerParams)
        {
            if (auditArchiveManagerParams == null) throw new ArgumentNullException("auditArchiveManagerParams");

            _auditArchiveManagerParams = auditArchiveManagerParams;
            _threadOperationLock = auditArchiveManagerParams.ThreadingModel.CreateLockObject();
            _threadCollectionLock = auditArchiveManagerParams.ThreadingModel.CreateLockObject();
            // Copied files are deleted unless a caller sets this to false.
            DeleteDataAfterCopy = true;
        }

        static readonly ILog _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Delete or not items that have been copied to Audit Archive files
        /// </summary>
        public bool DeleteDataAfterCopy
        {
            get { return _deleteDataAfterCopy; }
            set
            {
                _deleteDataAfterCopy = value;
            }
        }

        public void MoveToArchive(CancellationToken cancellationToken)
        {
            using (var autoLock = new AutoLock(_threadOperationLock))
            {
                // Only snapshot creation runs under the collection lock; saving and deleting below
                // hold just the operation lock.
                var reportAndPositions = Utils.ExecuteWithLock(
                    _threadCollectionLock, CreateAuditDataItems);
                SaveBulk(reportAndPositions.GetFirst(), reportAndPositions.GetSecond(), DeleteDataAfterCopy, cancellationToken);                
            }
        }

        private void SaveBulk(IReportDataItem<string, AuditRecord, long> reportItem, ILogDataHolder<string, string> positionItems,
            bool deleteData, CancellationToken cancellationToken)
        {
            try
            {
                // Receives the keys of saved items from the save step; deletion later touches only
                // these keys, so unsaved items keep their files.
                var keyToSave = new HashSet<string>();
                SaveReportItems(reportItem, positionItems, keyToSave, cancellationToken);

                // Deletion gets CancellationToken.None, so once saving has finished, a
                // cancellation request does not stop the cleanup halfway through.
                if (deleteData)
                    DeleteSavedItems(reportItem, positionItems, keyToSave, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _log.Error("Exception catch while saving in Audit Archive", ex);
                // The failure is logged here and rethrown to the caller, which then skips the
                // delete step.
                throw;
            }
        }

        private void SaveReportItems(IReportDataItem<string, AuditRecord, long> reportItem, ILogDataHolder<string, string> positionItems,
            HashSet<string> saveProcessed, CancellationToken cancellationToken)
        {
            var bulkPolicy = new AuditReportPolicy(reportItem, _auditArchiveManagerParams.LogWriter);
            var bulkCount = _auditArchiveManagerParams.BulkNodeCount;
            var bulk = bulkPolicy.Create();
            SaveBulk(bulk, positionItems, saveProcessed, bulkCount, cancellationToken);
        }

        private void SaveBulk(IEnumerable<KeyValuePair<string, INavigableDataSetReader<AuditRecord, long>>> bulk,
            ILogDataHolder<string, string> positionItems, ICollection<string> saveProcessed, int bulkCount,
            CancellationToken cancellationToken)
        {
            // A new copier is created for every save, and it is given the configured bulk node
            // count before the wrapper uses it.
            IAuditArchiveBulkDataCopier<AuditRecord> auditArchiveDataCopier =
                    _auditArchiveManagerParams.AuditArchiveDataCopierFactory.Create();
            auditArchiveDataCopier.BulkNodeCount = bulkCount;
            var wrapper = new WriterWrapper<AuditRecord>(auditArchiveDataCopier,
                _auditArchiveManagerParams.LogWriter, new LogEventFactory(), cancellationToken);
            _log.InfoFormat(CultureInfo.InvariantCulture, "Batch count = {0}", auditArchiveDataCopier.BulkNodeCount);
            wrapper.Save(bulk, positionItems, saveProcessed);
        }

        private void DeleteSavedItems(IReportDataItem<string, AuditRecord, long> reportItem,
            ILogDataHolder<string, string> positionItems, HashSet<string> saveProcessed, CancellationToken cancellationToken)
        {
            // Example: items A, B and C exist and only A and C were saved; then the report files
            // and position logs of A and C are deleted and B is kept for a later run.
            reportItem.GetItems().Where(item => saveProcessed.Contains(item.Key)).ForEach(item =>
            {
                DeleteFile(item.DataSetAccessor, cancellationToken);
                DeleteFile(positionItems.GetPositionLog(item.Key).DataSetAccessor, cancellationToken);
            });
        }

        private void DeleteFile<T>(IDataSetAccessor<T> positionItemDataSetAccessor, CancellationToken cancellationToken)
        {
            // Checked before each file, so a cancelled token stops deletion between files rather
            // than in the middle of one.
            cancellationToken.ThrowIfCancellationRequested();
            // A file that fails to delete is logged and recorded as an event, not thrown, so the
            // remaining files are still processed.
            try
            {
                if (positionItemDataSetAccessor.Exists)
                    positionItemDataSetAccessor.Delete();
            }
            catch (Exception ex)
            {
                _log.Error("Cannot delete file", ex);
                Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(_auditArchiveManagerParams.LogWriter, new LogEventFactory().CannotDeleteAuditArchiveFileEvent(ex.Message));
            }
        }

        /// <summary>
        /// The collection lock keeps this addition from interleaving with the snapshot taken in
        /// CreateAuditDataItems.
        /// </summary>
        public void AddFileToQueue(string fileName, bool move)
        {
            Utils.ExecuteWithLock(_threadCollectionLock, () => _auditArchiveManagerParams.DataFactory.ReportStorage.AddFile(fileName, move));
        }



        /// <summary>
        /// Creating the report item also closes the factory's current writer, which is why this
        /// runs under the collection lock.
        /// </summary>
        private Pair<IReportDataItem<string, AuditRecord, long>, ILogDataHolder<string, string>> CreateAuditDataItems()
        {
            var reportItem = _auditArchiveManagerParams.DataFactory.Create();
            var positionItems = _auditArchiveManagerParams.DataFactory.GetPositionLogHolder();
            return new Pair<IReportDataItem<string, AuditRecord, long>, ILogDataHolder<string, string>>(reportItem, positionItems);
        }

        /// <summary>
        /// Releases both lock objects, which were created from the threading model in the
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            Utils.DisposeManagedResourceIfNeeded(_threadCollectionLock, true);
            Utils.DisposeManagedResourceIfNeeded(_threadOperationLock, true);
        }
    }
}

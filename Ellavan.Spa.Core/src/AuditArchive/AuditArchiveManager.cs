using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Spa.Core.Membership;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;
using ILog = global::Common.Logging.ILog;
using LogManager = global::Common.Logging.LogManager;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// Copies the instance's event data sets into the audit archive and then deletes the copied
    /// files with their position logs. One move runs at a time; files can be queued meanwhile,
    /// except while a move takes its snapshot.
    /// </summary>
    public sealed class AuditArchiveManager : IAuditArchiveManager, IDisposable
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        private readonly AuditArchiveManagerParams parameters;
        private readonly ILockPolicy operationLock;
        private readonly ILockPolicy collectionLock;

        public AuditArchiveManager(AuditArchiveManagerParams auditArchiveManagerParams)
        {
            parameters = auditArchiveManagerParams ?? throw new ArgumentNullException("auditArchiveManagerParams");
            operationLock = parameters.ThreadingModel.CreateLockObject();
            collectionLock = parameters.ThreadingModel.CreateLockObject();
            DeleteDataAfterCopy = true;
        }

        /// <summary>Delete or not the data sets that have been copied to the archive.</summary>
        public bool DeleteDataAfterCopy { get; set; }

        public void MoveToArchive(CancellationToken cancellationToken)
        {
            MoveToArchive(null, cancellationToken);
        }

        public void MoveToArchive(ICreationPolicy<IMembershipProvider> membershipProviderFactory, CancellationToken cancellationToken)
        {
            using (new AutoLock(operationLock))
            {
                var snapshot = Utils.ExecuteWithLock(collectionLock, () => new Pair<IReportDataItem<string, Event, long>, ILogDataHolder<string, string>>(
                    parameters.DataFactory.Create(), parameters.DataFactory.GetPositionLogHolder()));
                try
                {
                    var saved = new HashSet<string>();
                    using (var membershipProvider = membershipProviderFactory?.Create())
                        Save(snapshot.GetFirst(), snapshot.GetSecond(), saved, membershipProvider, cancellationToken);
                    if (DeleteDataAfterCopy)
                        DeleteSavedItems(snapshot.GetFirst(), snapshot.GetSecond(), saved);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception catch while saving in Audit Archive", ex);
                    parameters.SaveErrorHandlerFactory.Create()?.Invoke(ex);
                    throw;
                }
            }
        }

        private void Save(IReportDataItem<string, Event, long> reportItem, ILogDataHolder<string, string> positionItems,
            ICollection<string> saved, IMembershipProvider membershipProvider, CancellationToken cancellationToken)
        {
            var copier = parameters.AuditArchiveDataCopierFactory.Create();
            if (copier is EventBulkCopier eventCopier)
                eventCopier.MembershipProvider = membershipProvider;
            copier.BulkNodeCount = parameters.BulkNodeCount;
            Log.InfoFormat(parameters.Culture, "Batch count = {0}", copier.BulkNodeCount);
            var wrapper = new WriterWrapper<Event>(copier, parameters.LogWriter, new LogEventFactory(), cancellationToken);
            wrapper.Save(OpenReaders(reportItem), positionItems, saved);
        }

        /// <summary>Lazy: each data set is opened when reached; one that cannot be opened is reported and left out.</summary>
        private IEnumerable<KeyValuePair<string, INavigableDataSetReader<Event, long>>> OpenReaders(IReportDataItem<string, Event, long> reportItem)
        {
            foreach (var item in reportItem.GetItems())
            {
                var reader = parameters.DataSetReader.TryOpenNavigableReader(item.DataSetAccessor, parameters.LogWriter);
                if (reader != null)
                    yield return new KeyValuePair<string, INavigableDataSetReader<Event, long>>(item.Key, reader);
            }
        }

        private void DeleteSavedItems(IReportDataItem<string, Event, long> reportItem, ILogDataHolder<string, string> positionItems, HashSet<string> saved)
        {
            foreach (var item in reportItem.GetItems().Where(i => saved.Contains(i.Key)))
            {
                DeleteFile(item.DataSetAccessor);
                DeleteFile(positionItems.GetPositionLog(item.Key).DataSetAccessor);
            }
        }

        /// <summary>A failed delete is logged and reported, so the other files are still tried.</summary>
        private void DeleteFile<T>(IDataSetAccessor<T> accessor)
        {
            try
            {
                if (accessor.Exists)
                    accessor.Delete();
            }
            catch (Exception ex)
            {
                Log.Error("Cannot delete file", ex);
                parameters.LogWriter.LogEvent(new LogEventFactory().CannotDeleteAuditArchiveFileEvent(ex.Message));
            }
        }

        public void AddFileToQueue(string fileName, bool move)
        {
            Utils.ExecuteWithLock(collectionLock, () => parameters.DataFactory.ReportStorage.AddFile(fileName, move));
        }

        public void Dispose()
        {
            Utils.DisposeManagedResourceIfNeeded(collectionLock, true);
            Utils.DisposeManagedResourceIfNeeded(operationLock, true);
        }
    }
}

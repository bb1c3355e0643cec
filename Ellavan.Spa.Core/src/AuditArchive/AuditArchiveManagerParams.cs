using System;
using System.Globalization;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Common.Threading;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// What an on-premises audit archive manager needs; the constructor rejects null for each.
    /// </summary>
    public class AuditArchiveManagerParams
    {
        private readonly IConsoleConfiguration configuration;

        public AuditArchiveManagerParams(AuditArchiveDataFactory dataFactory, IConsoleConfiguration consoleConfiguration,
            ICreationPolicy<Action<Exception>> saveErrorHandlerFactory,
            ICreationPolicy<IAuditArchiveBulkDataCopier<Event>> auditArchiveDataCopierFactory,
            IDataSetWriter<LogEventInfo> logWriter, IThreadingModel threadingModel, CultureInfo culture,
            DataSetCustomReader dataSetReader)
        {
            DataFactory = dataFactory ?? throw new ArgumentNullException("dataFactory");
            configuration = consoleConfiguration ?? throw new ArgumentNullException("consoleConfiguration");
            SaveErrorHandlerFactory = saveErrorHandlerFactory ?? throw new ArgumentNullException("saveErrorHandlerFactory");
            AuditArchiveDataCopierFactory = auditArchiveDataCopierFactory ?? throw new ArgumentNullException("auditArchiveDataCopierFactory");
            LogWriter = logWriter ?? throw new ArgumentNullException("logWriter");
            ThreadingModel = threadingModel ?? throw new ArgumentNullException("threadingModel");
            Culture = culture ?? throw new ArgumentNullException("culture");
            DataSetReader = dataSetReader ?? throw new ArgumentNullException("dataSetReader");
        }

        public AuditArchiveDataFactory DataFactory { get; }

        public ICreationPolicy<Action<Exception>> SaveErrorHandlerFactory { get; }

        public ICreationPolicy<IAuditArchiveBulkDataCopier<Event>> AuditArchiveDataCopierFactory { get; }

        public IDataSetWriter<LogEventInfo> LogWriter { get; }

        public IThreadingModel ThreadingModel { get; }

        public CultureInfo Culture { get; }

        public DataSetCustomReader DataSetReader { get; }

        /// <summary>Read on each access under the configuration lock, so a new setting is seen at once.</summary>
        public int BulkNodeCount => configuration.ExecuteWithLock(() => configuration.GetAuditArchiveConfiguration().BulkNodeCount);

        /// <summary>
        /// The copier of the instance's events (171 BackgroundTaskManagerHelper): each one made reads the
        /// archive settings under the configuration lock and writes through the audit archive writer, whose
        /// waits end on the wait policy (the service's cancellation). Modelled on the Online twin's.
        /// </summary>
        public static ICreationPolicy<IAuditArchiveBulkDataCopier<Event>> GetDefaultAuditArchiveCopierFactory(IManagedObject managedObject,
            Func<string> getItemValueFunc, IConsoleConfiguration configuration, IWaitPolicy waitPolicy, IDataSetWriter<LogEventInfo> logWriter)
        {
            if (logWriter == null)
                throw new ArgumentNullException("logWriter");
            return CreationPolicyFactory.Create<IAuditArchiveBulkDataCopier<Event>>(() =>
            {
                configuration.ExecuteWithLock(configuration.GetAuditArchiveConfiguration);
                var archiveWriter = new AuditArchiveWriterProxy(AuditArchiveWriterFactory.GetInstance(), waitPolicy) { TimeoutGetter = null };
                return new EventBulkCopier(managedObject, getItemValueFunc, archiveWriter,
                    new DataSetCustomReader(new LogEventFactory()).TryGetNextRecordDelegate<Event>(logWriter));
            });
        }
    }
}

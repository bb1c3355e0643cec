/*
 * Builds the realtime mailbox-audit workflow as a composite. One branch reads new changes from a
 * data provider into a new timestamped buffer file. One more branch is added for each buffer file
 * that the buffer repository lists, and each of these is built without a provider. Every branch
 * gets two handlers: one converts changes to nodes and writes them to the audit archive, and the
 * other dumps the changes in binary form to a change-dump file. The provider type comes from the
 * collector settings stored for the tenant's organizational unit. All buffer and dump paths sit
 * under the data folder of the path manager built in the constructor.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using Ellavan.O365.CloudServices.DataCollectionSettings;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeAuditServices.DomainMetadata;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.O365.MailboxAudit.NodeConverters;

namespace Ellavan.O365.MailboxAudit
{
    internal class MailboxAuditRealtimeWorkflowManager
    {
        private readonly Auditing.Services.EllavanLogging.ILogger _log;

        private readonly NombaOnlineSettings _config;

        private readonly MailboxAuditRepositoryPathManager _repositoryManager;

        public MailboxAuditRealtimeWorkflowManager(NombaOnlineSettings configuration, Auditing.Services.EllavanLogging.ILogger logger)
        {
            _config = configuration;
            _log = logger;
            // Built once per manager; the path manager caches GetDataPath, so every CreateWorkflow
            // call on this instance resolves the same data folder.
            _repositoryManager = new MailboxAuditRepositoryPathManager(configuration.ScopeSettings.Id,
                configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
        }

        /// <summary>
        /// A new Session is built on each call, so each archive handler gets its own instance
        /// filled from audit-system, meta and scope settings.
        /// </summary>
        private static Session InitSessionProperties(NombaOnlineSettings configuration)
        {
            var session = new Session
            {
                AuditSystem = configuration.AuditSystemSettings.Id,
                ManagedObjectName = configuration.AuditSystemSettings.ContainerName,
                ManagedObject = configuration.AuditSystemSettings.ContainerId,
                ProductId = configuration.CommonSettings.Meta.MailboxAuditProductId,
                AuditItemType = configuration.ScopeSettings.Type,
                AuditItemValue = configuration.ScopeSettings.Name
            };
            return session;
        }

        private IAuditDataProvider<Change> CreateDataProvider()
        {
            Trace.TraceInformation(LogMessages.MailboxAuditDataProviderCreationLogMessage);

            // The tenant metadata gives the organizational unit, which locates both the collector
            // settings and the MAAPI repository paths.
            var tenantMetadataContainer = TenantMetadataContainerProvider.GetTenantMetadataContainer(_config.ScopeSettings, _config.CommonSettings.AuditArchive.ShortTermArchivePath);
            // The bool returned by TryLoad is not checked; the out value is read directly on the
            // next line.
            new ExchangeOnlineCollectorSettingsManager(_config.CommonSettings.AuditArchive.ShortTermArchivePath,
                    tenantMetadataContainer.OrganizationalUnit)
                .TryLoad(out ExchangeOnlineCollectorSettings exchangeOnlineCollectorSettings);

            // Only the ExchangeAuditLogs collection type selects the audit-log repository reader;
            // every other type falls through to the MAAPI provider.
            if (exchangeOnlineCollectorSettings.AuditLogDataCollectionType == 
                AuditLogDataCollectionType.ExchangeAuditLogs)
            {
                return new MailboxAuditDataProvider(_config.ScopeSettings.Id, _config.CommonSettings.AuditArchive.ShortTermArchivePath,
                    MailboxAuditLogRepositoryReaderFactory.CreateAuditLogReader(_config.ScopeSettings.Id, 
                        _config.CommonSettings.AuditArchive.ShortTermArchivePath), _log);
            }
            
            // MAAPI repository paths are keyed by organizational unit and scope id.
            var maapiRepositoryPathManager =
                new ExchangeMaapiRepositoryPathManager(tenantMetadataContainer.OrganizationalUnit,
                    _config.ScopeSettings.Id);

            return new MaapiExchangeMailboxAuditDataProvider(_config.ScopeSettings.Id, _config.CommonSettings.AuditArchive.ShortTermArchivePath,
                maapiRepositoryPathManager, _config, _log);
        }

        /// <summary>
        /// Serializes Change items with BinarySerializer into the given file; the handler name is
        /// "Backup" plus the file name without extension, so "buffer.dat" gives "Backupbuffer".
        /// </summary>
        private AuditDataHandler<Change> CreateBackupHander(string bufferFileName)
        {
            var handler = new AuditDataStorageHandler<Change>(bufferFileName, new BinarySerializer<Change>())
                          {
                              Name = "Backup" + Path.GetFileNameWithoutExtension(bufferFileName)
                          };

            return handler;
        }

        /// <summary>
        /// Named "ChangesToNodes" plus the buffer file name without extension, so handler names
        /// tell branches apart; the converter gets the mailbox audit product id.
        /// </summary>
        private AuditDataHandler<Change> CreateNodeWriterHandler(string bufferFileName)
        {
            var nodeWriterHandler = AuditDataHandlerFactory.CreateAuditArchiveHandler(
                "ChangesToNodes" + Path.GetFileNameWithoutExtension(bufferFileName),
                InitSessionProperties(_config),
                new MailboxAuditChangeToNodeConverter(_config.CommonSettings.Meta.MailboxAuditProductId));

            return nodeWriterHandler;
        }

        public IWorkflow CreateWorkflow()
        {
            var compositeWorkflow = new CompositeWorkflow();

            var exceptionHandler = new WorkflowExceptionHandler(_log, _config.ScopeSettings.Name, CollectorResources.EventSource);

            // Read once so the new buffer file and its dump file are named from the same
            // timestamp.
            DateTime utcNow = DateTime.UtcNow;
            string dataPath = _repositoryManager.GetDataPath();
            
            // The data folder is created before the repository managers build paths and list files
            // in it.
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }
            var changeDumpRepositoryManager = new ChangeDumpRepositoryManager(dataPath);
            var bufferRepositoryManager = new BufferRepositoryManager(dataPath, "MailboxAuditData");
            string bufferFileName = bufferRepositoryManager.CreateFilePath(utcNow);

            Trace.TraceInformation("Buffer file: {0}", bufferFileName);

            // A provider is created only for the new buffer branch.
            IAuditDataProvider<Change> dataProvider = CreateDataProvider();
            var newBufferWorkflowFactory = new BinaryBufferedWorkflowBuilder<Change>(bufferFileName, dataProvider, exceptionHandler);
            // The node writer is added before the backup handler, so the builder receives them in
            // that order.
            newBufferWorkflowFactory.Handlers.Add(CreateNodeWriterHandler(bufferFileName));
            newBufferWorkflowFactory.Handlers.Add(CreateBackupHander(changeDumpRepositoryManager.CreateFilePath(utcNow)));

            var newBufferWorkflow = newBufferWorkflowFactory.CreateWorkflow();
            compositeWorkflow.AddWorkflow(newBufferWorkflow);

            // The file list is copied into an array before the loop, so later changes in the
            // folder do not affect the branches built here.
            string[] convertFiles = System.Linq.Enumerable.ToArray(bufferRepositoryManager.GetFiles());
            foreach (string convertFile in convertFiles)
            {
                // This builder overload takes no data provider; the branch works from the existing
                // buffer file.
                var convertFileWorkflowFactory = new BinaryBufferedWorkflowBuilder<Change>(convertFile, exceptionHandler);
                convertFileWorkflowFactory.Handlers.Add(CreateNodeWriterHandler(convertFile));
                // The dump file name reuses the timestamp read from the buffer file's name, so
                // each replayed buffer pairs with a dump of the same time.
                convertFileWorkflowFactory.Handlers.Add(
                    CreateBackupHander(changeDumpRepositoryManager.CreateFilePath(
                        DateTimeFileRepositoryManager.GetFileDateTime(convertFile))));

                // The new-buffer branch was added first; replay branches follow in the order
                // GetFiles returned them.
                compositeWorkflow.AddWorkflow(convertFileWorkflowFactory.CreateWorkflow());
            }

            return compositeWorkflow;
        }
    }
}

/*
 * Bundles the dependencies an audit archive manager needs: the data factory, console
 * configuration, a creation policy for bulk record copiers, a log writer and a threading model.
 * The constructor rejects any null dependency, and the getters hand the stored objects back
 * unchanged. BulkNodeCount is not a stored value; it is read from configuration under its lock on
 * every access. The static GetDefaultAuditArchiveCopierFactory builds nothing itself. It wraps a
 * builder lambda in a creation policy, and when the policy runs it,
 * DoCreateDefaultAuditArchiveCopier picks a Teams or archive-proxy writer by product and connects
 * the copier to records pulled from the log writer.
 */
using System;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using static Ellavan.Spa.Common.Core.Delegates;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Threading;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Ellavan.AuditCore;
using Ellavan.AuditCore.AuditArchive;
using Ellavan.Common.AuditCore.AuditArchive;


namespace Ellavan.O365.Spa.Core.AuditArchive
{
    public class AuditArchiveManagerParams
    {
        private readonly IConsoleConfiguration m_Configuration;

        private readonly AuditArchiveDataFactory m_DataFactory;

        private readonly ICreationPolicy<IAuditArchiveBulkDataCopier<AuditRecord>>  m_AuditArchiveDataCopierFactory;
               
        private readonly IDataSetWriter<LogEventInfo> m_LogWriter;

        private readonly IThreadingModel m_ThreadingModel;
      


        /// <summary>
        /// Each argument is checked before any field is assigned, so a half-built instance is never
        /// left behind and none of the properties can return null.
        /// </summary>
        public AuditArchiveManagerParams(AuditArchiveDataFactory dataFactory, IConsoleConfiguration consoleConfiguration,
            ICreationPolicy<IAuditArchiveBulkDataCopier<AuditRecord>> auditArchiveDataCopierFactory,
            IDataSetWriter<LogEventInfo> logWriter, IThreadingModel threadingModel)
        {
            if (dataFactory == null)
            {
                throw new ArgumentNullException("dataFactory");
            }
            if (consoleConfiguration == null)
            {
                throw new ArgumentNullException("consoleConfiguration");
            }
            if (auditArchiveDataCopierFactory == null)
            {
                throw new ArgumentNullException("auditArchiveDataCopierFactory");
            }
            if (logWriter == null)
            {
                throw new ArgumentNullException("logWriter");
            }
            if (threadingModel == null)
            {
                throw new ArgumentNullException("threadingModel");
            }

            m_DataFactory = dataFactory;
            m_Configuration = consoleConfiguration;
            m_LogWriter = logWriter;
            m_ThreadingModel = threadingModel;
            m_AuditArchiveDataCopierFactory = auditArchiveDataCopierFactory;
        }

        public AuditArchiveDataFactory DataFactory { get { return m_DataFactory; } }
       
        public ICreationPolicy<IAuditArchiveBulkDataCopier<AuditRecord>> AuditArchiveDataCopierFactory { get { return m_AuditArchiveDataCopierFactory; } }
        
        /// <summary>
        /// Nothing is cached: every read runs GetBulkNodeCount inside ExecuteWithLock, so callers
        /// see the current configured count, and the read is serialized with other locked
        /// configuration access.
        /// </summary>
        public int BulkNodeCount { get { return m_Configuration.ExecuteWithLock(GetBulkNodeCount); } }
        

        public IDataSetWriter<LogEventInfo> LogWriter { get { return m_LogWriter; } }
        
        public IThreadingModel ThreadingModel { get { return m_ThreadingModel; } }

        /// <summary>
        /// All arguments are captured in the closure. The copier and its writer are only
        /// constructed when the returned policy invokes the lambda, not when this method is called.
        /// </summary>
        public static ICreationPolicy<IAuditArchiveBulkDataCopier<AuditRecord>> GetDefaultAuditArchiveCopierFactory(IManagedObject managedObject, IConsoleConfiguration configuration,
            string tenantName, Func<string> getItemValueFunc, IUserAgentProcessor<String> userAgentProcessor, IWaitPolicy waitPolicy,
            IDataSetWriter<LogEventInfo> logWriter, SharePointServiceProvider serviceProvider)
        {
            return CreationPolicyFactory.Create(() => DoCreateDefaultAuditArchiveCopier(managedObject, configuration, tenantName,
                 getItemValueFunc, userAgentProcessor, waitPolicy, logWriter, serviceProvider));
        }

        private static IAuditArchiveBulkDataCopier<AuditRecord> DoCreateDefaultAuditArchiveCopier(IManagedObject managedObject, IConsoleConfiguration configuration, string tenantName,
            Func<string> getItemValueFunc, IUserAgentProcessor<string> userAgentProcessor, IWaitPolicy waitPolicy, IDataSetWriter<LogEventInfo> logWriter, SharePointServiceProvider serviceProvider)
        {

            IAuditArchiveGenericWriter  archiveWriter;

            // In the Teams product the writer is built directly on the configuration. Otherwise a
            // proxy over the shared AuditArchiveWriterFactory instance is used, paced by the
            // supplied waitPolicy.
            if (ProductInfo.Get().IsTeams)
            {
                archiveWriter = new Teams.TeamsAuditWriter(configuration);
            }
            else
            {
                configuration.ExecuteWithLock(configuration.GetAuditArchiveConfiguration);

                archiveWriter = new Ellavan.Spa.Common.Core.AuditArchive.AuditArchiveWriterProxy(AuditArchiveWriterFactory.GetInstance(), waitPolicy) { TimeoutGetter = null };
            }
           
            // The copier is tagged with the online collector node's Guid and pulls its input
            // through the delegate built from logWriter.
            return new AuditRecordBulkCopier(GetOnlineCollectorNodeId(), managedObject, tenantName, getItemValueFunc, archiveWriter, new NodeFactory(), GetNextDataEventDelegate(logWriter), userAgentProcessor, serviceProvider);
        }
        /// <summary>
        /// new Guid(string) throws FormatException if the node's Name is not in a Guid format, so
        /// that name must stay a Guid string.
        /// </summary>
        private static Guid GetOnlineCollectorNodeId()
        {
            return new Guid(Configurations.Interfaces.Nodes.AuditedSystems.SpaOnlineCollectorNode.Name);
        }

        private static int GetRetryWait(int retryCount, Exception e, AuditArchiveConfiguration config)
        {
            if (!CoreUtils.IsCoreServiceBusyError(e))
                return -1;
            return GetRetryWait(retryCount, config);
        }

        private static int GetRetryWait(int retryCount, AuditArchiveConfiguration config)
        {
            if (retryCount <= 0)
                return 0;

            if (retryCount > config.CopyRetryCount)
                return -1;

            // Exponential delay
            return (int)(config.CopyRetryDelayMilliseconds * Math.Pow(config.CopyRetryDelayMultiplier, retryCount - 1));
        }


        /// <summary>
        /// src is rejected up front. The returned delegate reads AuditRecords out of src through a
        /// DataSetCustomReader that builds entries with LogEventFactory.
        /// </summary>
        private static TryGetNextRecordStrategy<AuditRecord> GetNextDataEventDelegate(IDataSetWriter<LogEventInfo> src)
        {
            if (src == null)
                throw new ArgumentNullException("src");

            var reader = new DataSetCustomReader(new LogEventFactory());

            return reader.TryGetNextRecordDelegate<AuditRecord>(src);
        }

        /// <summary>
        /// In this class it is only reached through BulkNodeCount, which already holds the
        /// configuration lock; calling it directly would skip that lock.
        /// </summary>
        private int GetBulkNodeCount()
        {
            return m_Configuration.GetBulkActivityRecordCount();
        }
      
    }
}

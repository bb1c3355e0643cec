// Written from its one caller, Deprecated/StateInTimeUIManagerFacade, and its sibling 024
// StateInTimeManager: the old state-in-time orchestrator of the
// Spa console. It runs the audited system's AuditedSystemStateInTimeManager (143) over the
// configuration store, with the readers, loggers and failure texts the facade hands in.
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;
using Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync;
using Ellavan.Spa.Common.Sit.Deprecated.StaticReports;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAudit;

namespace Ellavan.Spa.Common.Sit.Deprecated
{
    internal class StateInTimeManager
    {
        private readonly IAuditedSystemStateInTimeManager auditedSystemManager;

        /// <param name="auditedSystemId">The audited system whose containers are synchronized (the facade's first argument).</param>
        /// <param name="readOnly">True keeps the synchronized state out of the configuration store.</param>
        /// <param name="importFailureDescription">The status text of a failed import.</param>
        /// <param name="partialFailureDescription">The status text of an import with some errors.</param>
        public StateInTimeManager(string auditedSystemId, bool readOnly, ITraceLogger traceLogger, IHealthLogger healthLogger,
            IBulkStateManagerProvider bulkStateManagerProvider, ILongTermArchiveSnapshotReader longTermArchiveSnapshotReader,
            IRefrashableConfigurationProvider configurationProvider,
            Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> databaseSnapshotReaderFactory,
            string importFailureDescription, string partialFailureDescription)
        {
            auditedSystemManager = new AuditedSystemStateInTimeManager(ConfigServerFactory.GetInstance(), auditedSystemId,
                longTermArchiveSnapshotReader, databaseSnapshotReaderFactory, healthLogger, traceLogger, configurationProvider,
                bulkStateManagerProvider, partialFailureDescription, importFailureDescription, readOnly);
        }

        public void Start()
        {
            auditedSystemManager.Start();
        }

        public void Stop()
        {
            auditedSystemManager.Stop();
        }

        public void ClearContainers(IEnumerable<Guid> containerIds)
        {
            auditedSystemManager.ClearContainers(containerIds);
        }

        public void UpdateDisplayState()
        {
            auditedSystemManager.UpdateDisplayState();
        }
    }
}

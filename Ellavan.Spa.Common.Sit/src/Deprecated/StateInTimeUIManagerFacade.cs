/*
 * Builds a state-in-time manager, passes it the collaborators it needs, and exposes a small
 * control surface over it. The constructor creates a configuration provider and gives it to the
 * manager, so container lists later set through the facade reach the manager through that same
 * instance. Start, Stop, ClearContainers and UpdateDisplayState go straight to the manager. Any
 * handled event leads to a display refresh. Disposal stops the manager and then disposes the
 * configuration provider.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Deprecated.Adapter;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;
using Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync;
using Ellavan.Spa.Common.Sit.Deprecated.StaticReports;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAudit;
using Ellavan.Spa.Common.Sit.UI;


namespace Ellavan.Spa.Common.Sit.Deprecated
{
    internal class StateInTimeUIManagerFacade : IEventHandler<EventArgs>, IDisposable
    {
        private readonly StateInTimeManager _stateInTimeManager;
        /// <summary>
        /// Shared with the manager: the facade writes container lists here and the manager reads
        /// them.
        /// </summary>
        private readonly RefrashableConfigurationProviderFixedList _refrashableConfigurationProvider;

        public StateInTimeUIManagerFacade(string workingDirectory, bool sqlServerAgentWorkAround, ILog log, Func<Guid, IHistoricalSessionsUploader> sessionUploader, IProvider<Catalog.CollectorSessions.ICollectorSessions> collectorSessions, string archiveSessionDirectory, string archiveSessionGroupDirectory)
        {
            // Must exist before the manager is built, because the same instance is passed into it.
            _refrashableConfigurationProvider = new RefrashableConfigurationProviderFixedList();

            _stateInTimeManager = CreateStateInTimeManager(workingDirectory, sqlServerAgentWorkAround, log, _refrashableConfigurationProvider, sessionUploader, collectorSessions, archiveSessionDirectory, archiveSessionGroupDirectory);
        }

        /// <summary>
        /// Sender and args are ignored, so every event of any kind triggers a display refresh.
        /// </summary>
        public void HandleEvent(Object sender, EventArgs args)
        {
            UpdateDisplayState();
        }

        public void Start()
        {
            _stateInTimeManager.Start();
        }

        public void Stop()
        {
            _stateInTimeManager.Stop();
        }

        public void SetContainersToProcess(IDictionary<Guid, Boolean> idsAndSyncStateDict)
        {
            // A null dictionary becomes an empty one, so passing null sets an empty list instead
            // of handing null to SetList.
            _refrashableConfigurationProvider.SetList(idsAndSyncStateDict ?? new Dictionary<Guid, Boolean>());
        }

        public void ClearContainers(IEnumerable<Guid> ids)
        {
            _stateInTimeManager.ClearContainers(ids);
        }

        public void UpdateDisplayState()
        {
            _stateInTimeManager.UpdateDisplayState();
        }

        public void Dispose()
        {
            // The manager is stopped first, so it is no longer running when the provider it reads
            // from is disposed.
            Stop();
            _refrashableConfigurationProvider.Dispose();
        }


        private static StateInTimeManager CreateStateInTimeManager(String workingDirectory, Boolean sqlServerAgentWorkAround, ILog log,
           IRefrashableConfigurationProvider refrashableConfigurationProvider, Func<Guid, IHistoricalSessionsUploader> sessionUploader, IProvider<Ellavan.Spa.Common.Sit.Catalog.CollectorSessions.ICollectorSessions> collectorSessions, String archiveSessionDirectory, String archiveSessionGroupDirectory)
        {
            // Each facade gets its own trace logger, health logger, bulk state provider and
            // collector-sessions reader, all built here.
            return new StateInTimeManager(workingDirectory, sqlServerAgentWorkAround, CreateTraceLogger(log),
                CreateHealthLogger(), CreateBulkStateManagerProvider(), CreateCollectorSessionsReader(collectorSessions), refrashableConfigurationProvider, CreateAuditDatabaseSnapshotReader(sessionUploader), archiveSessionDirectory, archiveSessionGroupDirectory);
        }

        private static ITraceLogger CreateTraceLogger(ILog log)
        {
            return new TraceLoggerAdapter(log);
        }

        private static IBulkStateManagerProvider CreateBulkStateManagerProvider()
        {
            return new BulkStateManagerProviderDummy();
        }

        private static Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> CreateAuditDatabaseSnapshotReader(Func<Guid, IHistoricalSessionsUploader> sessionUploader)
        {
            // Each call to the returned factory looks up an uploader by the container's Id and
            // builds a reader for that same Id. For example, a configuration with Id X gets
            // sessionUploader(X) paired with X.
            return (IContainerConfiguration containerConfiguration) => { var tuploader = sessionUploader(containerConfiguration.Id); return CreateAuditDatabaseSnapshotReader(tuploader, containerConfiguration.Id); };
        }

        private static IAuditDatabaseSnapshotReader CreateAuditDatabaseSnapshotReader(IHistoricalSessionsUploader sessionUploader, Guid containerId)
        {
            return new AuditDatabaseSnapshotReaderAdapter(sessionUploader, containerId);
        }


        private static ILongTermArchiveSnapshotReader CreateCollectorSessionsReader(IProvider<Ellavan.Spa.Common.Sit.Catalog.CollectorSessions.ICollectorSessions> collectorSessions)
        {
            return new CollectorSessionsAdapter(collectorSessions);
        }

        private static IHealthLogger CreateHealthLogger()
        {
            return new HealthLoggerStub();
        }
    }
}

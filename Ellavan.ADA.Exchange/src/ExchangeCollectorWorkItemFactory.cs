/*
 * Builds the Exchange collector's work items and the handler that consumes their changes. The
 * constructor sets up, once, the conveyor settings source, a composite logger and the collector
 * settings read from the short-term archive. The composite logger writes both to a service-message
 * log file in the real-time changes directory and to the caller's logger. CreateConveyorWorkItem
 * chooses between an asynchronous bulk collector and a synchronous provider collector from those
 * stored settings; both paths share a snapshot-based native change provider, a subjects handler
 * and a summary event processor. CreateConveyorHandler hands the same settings source and logger
 * to ExchangeChangeHandlerFactory.
 */
using System;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProviders;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.ProductConfiguration;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.ScopeAndTarget;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Exchange.ChangeProviders;
using Ellavan.ADA.Workflow;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Exchange.Workflow;

using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.Time;

using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Workflow.NativeChangeProviders;
using System.Collections.Concurrent;

sealed partial class ExchangeCollectorWorkItemFactory
{
    public ExchangeCollectorWorkItemFactory(ExchangeSettings settings,
                                            ILogger reportingLogger,
                                            String activeDirectoryForestRepresenatativeDC
                                                  )
    {
        this._exchangeSettings = settings;
        this._conveyorSettingsCreator = new ConveyorSettingsManager(activeDirectoryForestRepresenatativeDC, false);

        // The legacy logger writes into the repository's real-time changes directory, so
        // settings.TaskInfo and its Repository must be non-null at construction.
        _loggerManager = new LegacyLoggerManager(settings.TaskInfo.Repository.RealTimeChangesDirectory, UntranslatableRes.ServiceMessagesLogFileNameExchange);
        // Entries logged through _loggerTaskResult, here and in the collectors and handlers built
        // below, reach both the file logger and reportingLogger through this composite.
        _loggerTaskResult = new Ellavan.Auditing.Services.EllavanLogging.CompositeLoger(this._loggerManager.GetLogger(), reportingLogger);

        _licenseManager = new LicenseManager(settings.AuditSystemSettings.Id);

        // Collector settings are read once for this scope name and kept for the object's lifetime;
        // later changes on disk are not seen by this instance.
        ExchCollectorSettingsReader settingsReader = new ExchCollectorSettingsReader(this._exchangeSettings.CommonSettings.AuditArchive.ShortTermArchivePath,
                                                                                     this._exchangeSettings.ScopeSettings.Name);

        this._exchangeDataCollectionSettings = settingsReader.GetSettings();
    }
    /// <summary>
    /// restructedSettings supplies only the last-saved event files and admin audit log settings for
    /// the summary processors; the continuous-versus-batch choice below reads the constructor-time
    /// _exchangeDataCollectionSettings instead.
    /// </summary>
    IWorkItem CreateConveyorWorkItem(ISnapshotInfoProvider snapshotInfoProvider,
                                     ExchangeDataCollectionSettings restructedSettings,
                                     LazyHandler handler,
                                     ICancellationToken cancellationToken)
    {
        INativeChangeProvider nativeChangesProvider = SnapshotChangeProviderBuilder
                .BuildSnapshotChangeProvider(
                    _exchangeSettings.AuditSystemSettings.Id,
                    _exchangeSettings.TaskInfo,
                    snapshotInfoProvider,
                    _exchangeSettings,
                    null);

        // Logon subjects are tracked only when logon auditing is enabled; otherwise a disabled
        // handler stands in, so the providers always receive a non-null subjects handler.
        ISubjectsHandler subjectsHandler = new DisabledSubjectsHandler();
        if (_exchangeSettings.AuditSystemSettings.Logon)
            subjectsHandler = new SubjectsLogonHandler(_exchangeSettings.TaskInfo.Repository);

        // The summary processor receives ProcessLogonEvents as a callback; that method re-checks
        // the logon flag itself, so invoking it while logon auditing is off does nothing.
        Action LogonProcessorDelegate = ProcessLogonEvents;
        var summaryProviderEventProcessor = new SummaryProviderEventProcessor(new ExchangeSummaryEventProcessorsFactory(_exchangeSettings.TaskInfo,
                                                                                                                        snapshotInfoProvider,
                                                                                                                        restructedSettings.LastSavedAdevtFiles,
                                                                                                                        restructedSettings.AdminAuditLogSettings),
                                                                              _loggerTaskResult,
                                                                              _exchangeSettings.ScopeSettings.Name,
                                                                              LogonProcessorDelegate);

        // With continuous event analysis the bulk provider feeds an asynchronous collector that
        // also takes the stored collector settings and the cancellation token; otherwise a regular
        // change provider feeds a ProviderChangeCollector, which gets neither.
        if (_exchangeDataCollectionSettings.EventsAnalyzeContinuous)
        {
            var bulkChangeProvider = new ExchangeServersBulkChangeProvider(_exchangeSettings.TaskInfo,
                                                                           nativeChangesProvider,
                                                                           subjectsHandler,
                                                                           _loggerTaskResult);
            var changeCollectorAsync = new ChangeCollectorAsync<ADChanges>(bulkChangeProvider,
                                                                          summaryProviderEventProcessor,
                                                                          _exchangeDataCollectionSettings,
                                                                          cancellationToken);
            return new DataCollectionWorkItemAsync(changeCollectorAsync, handler);

        }
        var reportingChangeProvider = new ExchangeServersChangeProvider(_exchangeSettings.TaskInfo,
                                                                        nativeChangesProvider,
                                                                        subjectsHandler,
                                                                        _loggerTaskResult);
        var changeCollector = new ProviderChangeCollector(reportingChangeProvider,
                                                          summaryProviderEventProcessor,
                                                          null);
        return new CollectorWorkItem(changeCollector, handler); 
    }
    /// <summary>
    /// A new factory is built on each call, sharing this instance's settings source and composite
    /// logger.
    /// </summary>
    IChangeHandler CreateConveyorHandler()
    {
        return new ExchangeChangeHandlerFactory(_exchangeSettings,
                                                _conveyorSettingsCreator,
                                                _loggerTaskResult)
            .CreateChangeHandler();
    }
    void ProcessLogonEvents()
    {
        if (_exchangeSettings.AuditSystemSettings.Logon)
        {
            // Logon events are processed from the repository's short-term archive path for the
            // task's domain, with the composite logger passed along.
            var lastSavedExchangeLogonFilesDirectory = _exchangeSettings.TaskInfo.Repository.ShortTermArchivePath;
            var processor = new EventLogLogonProcessor(lastSavedExchangeLogonFilesDirectory,
                                                       _exchangeSettings.TaskInfo.DomainName,
                                                       _loggerTaskResult);
            processor.Process();
        }
    }
    readonly ExchangeSettings _exchangeSettings;
    readonly IConveyorSettingsCreator _conveyorSettingsCreator;
    readonly ILogger _loggerTaskResult;
    readonly ILoggerManager _loggerManager;
    readonly LicenseManager _licenseManager;
    readonly ExchCollectorSettings _exchangeDataCollectionSettings;
}

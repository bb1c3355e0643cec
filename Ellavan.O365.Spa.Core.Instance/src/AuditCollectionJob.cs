/*
 * Runs one pass of audit collection for a managed object. It first validates and refreshes the
 * configuration under its lock, then pushes values derived from it (omit lists, source patterns,
 * excluded event ids, user agent patterns) into shared holders keyed by hostItemKey. Only with a
 * valid license does it synchronize configuration, store audit events and move data to the
 * archive. Cancellation ends the pass quietly through Run, while other failures are written to the
 * health data provider and rethrown.
 */
using Common.Logging;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.AuditArchive;
using Ellavan.O365.Spa.Core.Audit;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.O365.Spa.Core.Teams;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.UserAgent;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CommonLogUtils = Ellavan.Spa.Common.Core.Logging.LogUtils;
using SharePointLogUtils = Ellavan.O365.Spa.Core.Logging.LogUtils;

internal sealed class AuditCollectionJob
{
  #region fields
  private readonly HostItemKey hostItemKey;
  private readonly IManagedObject managedObject;
  private readonly IManagedObjectConfiguration configuration;
  private readonly ISharePointServiceProvider serviceProvider;
  private readonly EventWriterHolder eventWriterHolder;
  private readonly IAuditArchiveManager auditArchiveManager;
  private readonly ILicenseManager licenseManager;
  private readonly IConfigurationSynchronizer configurationSynchronizer;
  private readonly IHealthDataProvider healthDataProvider;
  private readonly IOmitHolder<SpDocumentOmitList> omitHolder;
  private readonly ISpSourceHolder sourceHolder;
  private readonly IAuditRecordClassifier auditRecordClassifier;
  /// <summary>
  /// One token serves the storage manager, the archive move and the explicit check between
  /// collection and archiving.
  /// </summary>
  private readonly CancellationToken cancellationToken;
  private readonly IUserAgentProcessor<string> userAgentProcessor;
  private readonly bool logTeamsInfo;
  /// <summary>
  /// Static, so every job instance writes to the same logger.
  /// </summary>
  private static readonly ILog changedContent = LogManager.GetCurrentClassLogger();
  #endregion

  public AuditCollectionJob(
    IManagedObject managedObject,
    HostItemKey hostItemKey,
    IManagedObjectConfiguration configuration,
    ISharePointServiceProvider serviceProvider,
    EventWriterHolder eventWriterHolder,
    IAuditArchiveManager auditArchiveManager,
    ILicenseManager licenseManager,
    IUserAgentProcessor<string> userAgentProcessor,
    IConfigurationSynchronizer configurationSynchronizer,
    IAuditRecordClassifier auditRecordClassifier,
    IOmitHolder<SpDocumentOmitList> omitHolder,
    ISpSourceHolder sourceHolder,
    IHealthDataProvider healthDataProvider,
    bool logTeamsInfo,
    CancellationToken cancellationToken)
  {
    this.managedObject = managedObject;
    this.hostItemKey = hostItemKey;
    this.configuration = configuration;
    this.serviceProvider = serviceProvider;
    this.eventWriterHolder = eventWriterHolder;
    this.auditArchiveManager = auditArchiveManager;
    this.licenseManager = licenseManager;
    this.userAgentProcessor = userAgentProcessor;
    this.configurationSynchronizer = configurationSynchronizer;
    this.healthDataProvider = healthDataProvider;
    this.omitHolder = omitHolder;
    this.sourceHolder = sourceHolder;
    // The classifier is checked at construction, so a null fails here rather than later inside
    // event storage.
    this.auditRecordClassifier = Throw.IfNullElseReturn(auditRecordClassifier, nameof(auditRecordClassifier));
    this.logTeamsInfo = logTeamsInfo;
    this.cancellationToken = cancellationToken;
  }

  /// <summary>
  /// OperationCanceledException counts as a normal stop: it is logged and not rethrown. Any other
  /// exception is recorded in the health data before propagating to the caller.
  /// </summary>
  public void Run()
  {
    try
    {
      performInternal();
    }
    catch (OperationCanceledException)
    {
      CommonLogUtils.LogOperationCanceled(changedContent);
    }
    catch (Exception ex)
    {
      logFailure(ex);
      throw;
    }
  }

  private void logFailure(Exception exception)
  {
    // The health provider is cast to a log writer; the cast throws if the provider does not
    // implement IDataSetWriter<LogEventInfo>.
    SharePointLogUtils.LogUnexpectedError((IDataSetWriter<LogEventInfo>)healthDataProvider, exception);
  }

  private void performInternal()
  {
    changedContent.Info("creating certificate started");
    // These steps run on every pass, even with an expired license, so configuration and the shared
    // holders stay current. An exception from any of them aborts the pass before the license
    // check.
    validateConfiguration();
    updateConfiguration();
    updateDataClassification();
    updateExcludedEvents();
    logConfiguration();
    setUserAgentPatterns(configuration.UserAgentPatterns.ToList());
    if (isLicenseValid())
    {
      try
      {
        synchronizeConfiguration();
        auditCollect();
      }
      catch (WebException ex)
      {
        // A WebException from synchronizing or collecting is logged and swallowed, so archiving
        // below still runs.
        ExceptionHelper.LogException(changedContent, ex, "WebException while processing audit data for tenant");
        logFailure(ex);
      }
      // If cancellation was requested during collection, the archive move is skipped and Run logs
      // the cancellation.
      cancellationToken.ThrowIfCancellationRequested();
      moveAuditDataToArchive();
    }
    changedContent.Info("creating certificate finished");
  }

  private void logConfiguration()
  {
    ConfigurationLogger.LogConfiguration(managedObject, configuration, changedContent);
  }

  private bool isLicenseValid()
  {
    if (checkLicense())
    {
      return true;
    }
    changedContent.Info("License expired. Reset argument");
    return false;
  }

  private void updateConfiguration()
  {
    try
    {
      // The update runs under the configuration's lock so it does not overlap the locked reads
      // made by the later steps.
      Utils.ExecuteWithLock((ILockPolicy)configuration, () => { configuration.UpdateConfiguration(); });
    }
    catch (Exception ex)
    {
      // When the core service is unreachable, a communication event is added to the health data
      // first. Every error is rethrown either way, ending this pass.
      if (CoreUtils.IsCoreServiceUnavailableError(ex))
      {
        changedContent.Error("ConfigurationService is unavailable. Unsuccessful attempt to write to the event log");
        ((IDataSetWriter<LogEventInfo>)healthDataProvider).AppendRecord(EventsHelper.GetConfigurationServiceCommunicationError(ex.Message));
      }
      throw;
    }
  }

  private void moveAuditDataToArchive()
  {
    AuditArchiveHelper.MoveNoThrowException(auditArchiveManager, (IDataSetWriter<LogEventInfo>)healthDataProvider, cancellationToken);
  }

  private bool auditCollect()
  {
    bool result;
    // The same writer is read from the holder twice: its EventWriter feeds the processor and its
    // Cache goes to the storage manager. The processor is disposed when storing finishes or fails.
    using (IEventProcessor<AuditRecord> eventProcessor = new EventProcessorFactory(configuration, eventWriterHolder.GetEventWriter().EventWriter).Create())
    {
      SharePointEventStorageManager storageManager = new SharePointEventStorageManager(
        configuration,
        eventProcessor,
        eventWriterHolder.GetEventWriter().Cache,
        healthDataProvider,
        (ICreationPolicy<CustomResourceWrapper<IManagementDataService>>)serviceProvider,
        auditRecordClassifier,
        cancellationToken,
        SystemDateTime.Instance);
      // Errors from StoreEvents go to onCollectError, with false given as the fallback result. The
      // returned flag is not used by performInternal.
      result = ActionHelper.ExecuteNoThrowFunction<bool>(storageManager.StoreEvents, onCollectError, false, new Type[] { ExceptionHelper.OperationCanceledExceptionType });
    }
    return result;
  }

  private bool checkLicense()
  {
    // Expiry is checked first. A license that is not expired but is unavailable also counts as
    // invalid, so both flags must be clear.
    if (licenseManager.GetLicense().IsExpired)
    {
      return false;
    }
    return !licenseManager.GetLicense().IsUnavailable;
  }

  private void synchronizeConfiguration()
  {
    ActionHelper.ExecuteNoThrowAction(synchronize, onSynchronizeError, new Type[] { ExceptionHelper.OperationCanceledExceptionType });
  }

  private void synchronize()
  {
    ITeamsSearchService searchService = serviceProvider.GetTeamsSearchService();
    // The Teams search refresh starts asynchronously and overlaps configuration synchronization.
    // EndRefresh then waits for it, so the refresh is complete before Teams info is logged.
    IAsyncResult refreshResult = searchService.BeginRefresh();
    configurationSynchronizer.Synchronize();
    searchService.EndRefresh(refreshResult);
    // Teams details are logged only when logTeamsInfo was set at construction.
    if (!logTeamsInfo)
      return;
    searchService.LogTeamsInfos();
  }

  private void updateExcludedEvents()
  {
    ExcludeEventsFilter excludeFilter = healthDataProvider.ExcludeFilter;
    // Ids are copied into a HashSet under the lock, so duplicates collapse. The filter is then
    // updated and assigned back to the provider.
    HashSet<int> excludedEvents = Utils.ExecuteWithLock<HashSet<int>>((ILockPolicy)configuration, () => configuration.ExcludedEventLogIds.ToHashSet());
    CollectionExtensions.Assign(excludeFilter.ExcludeEvents, excludedEvents);
    healthDataProvider.ExcludeFilter = excludeFilter;
  }

  private void updateDataClassification()
  {
    // Each set is read under its own lock call, so the two reads are not taken as one snapshot.
    // Both holders are updated under this hostItemKey.
    SpDocumentOmitList omitList = new SpDocumentOmitList(Utils.ExecuteWithLock<HashSet<string>>((ILockPolicy)configuration, getExcludedItemLocations));
    HashSet<string> sourcePatterns = Utils.ExecuteWithLock<HashSet<string>>((ILockPolicy)configuration, getSiteCollectionPatterns);
    sourceHolder.UpdateSourcePatterns(sourcePatterns, hostItemKey);
    omitHolder.UpdateOmits(omitList, hostItemKey);
    changedContent.Info("Configure data classification completed");
  }

  private void setUserAgentPatterns(IReadOnlyCollection<UserAgentApplicationPattern> patterns)
  {
    // Patterns are replaced on every pass from the configuration's current list.
    userAgentProcessor.SetPatterns(patterns);
  }

  private void validateConfiguration()
  {
    // Validation runs first and under the lock; if it throws, nothing else in the pass runs.
    Utils.ExecuteWithLock((ILockPolicy)configuration, () => { configuration.ValidateConfiguration(); });
  }

  private void onCollectError(Exception exception)
  {
    ExceptionHelper.LogException(changedContent, exception, "Unexpected error while collecting audit records");
    // Communication errors are rethrown out of the handler; all other errors become a health event
    // and are swallowed.
    if (SharePointLogUtils.IsCommunicationError(exception))
    {
      throw exception;
    }
    CommonLogUtils.LogEvent((IDataSetWriter<LogEventInfo>)healthDataProvider, EventsHelper.GetCollectAuditRecordsUnexpectedError(exception.Message));
  }

  private void onSynchronizeError(Exception exception)
  {
    ExceptionHelper.LogException(changedContent, exception, "Unexpected error while synchronizing configuration");
    // Same split as onCollectError, but non-communication errors are logged with the general
    // unexpected-error event.
    if (SharePointLogUtils.IsCommunicationError(exception))
    {
      throw exception;
    }
    CommonLogUtils.LogEvent((IDataSetWriter<LogEventInfo>)healthDataProvider, EventsHelper.GetUnexpectedError(exception.Message));
  }

  private HashSet<string> getExcludedItemLocations()
  {
    // Called inside the configuration lock; duplicate locations collapse into one entry.
    return configuration.ExcludedItemLocations.ToHashSet();
  }

  private HashSet<string> getSiteCollectionPatterns()
  {
    return configuration.SiteCollectionPatterns.ToHashSet();
  }
}

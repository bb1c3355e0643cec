/*
 * Runs one Exchange collection pass as a work item. Process takes an Active Directory snapshot for
 * the task's domain, reports each object listed in the snapshot's error log, then runs an event
 * workflow over the snapshot. Failures go to the trace and are logged as error service records
 * through the injected logger, not thrown out of Process. The shared cancellation token source is
 * cancelled when no snapshot is produced or when the analysis fails.
 */
using System;
using System.Diagnostics;
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.Workflow.Providers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;

internal sealed class ExchangeCollectWorkItem : WorkItem
{
  private ExchangeSettings m_ExchSettings;
  private DateTime m_RunTime;
  private SnapshotInformationManager m_snapshotManager;
  private ExchCollectorSettings m_ExchCollectorSettings;
  private ILogger m_Logger;
  /// <summary>
  /// Shared with the event workflow, and cancelled here to stop the wider collection task.
  /// </summary>
  private CancellationTokenSource m_CancellationTokenSource;

  public ExchangeCollectWorkItem(ExchangeSettings exchangeSettings, SnapshotInformationManager snapshotManager,
    ExchCollectorSettings settings, ILogger logger, Ellavan.Common.Services.Threading.CancellationTokenSource cancellationTokenSource) : base()
  {
    this.m_ExchSettings = exchangeSettings;
    this.m_snapshotManager = snapshotManager;
    this.m_Logger = logger;
    this.m_ExchCollectorSettings = settings;
    this.m_CancellationTokenSource = cancellationTokenSource;
  }

  public override void Process()
  {
    ISnapshotInformation snapInfo = null;
    try
    {
      // Only non-managed collection passes the snapshot manager to the collector.
      snapInfo = SuperSettings.Instance.DataCollectionSettings.DataCollectionType != DataCollectionType.Managed 
        ? ProviderSnapshotCollector.CollectActiveDirectorySnapshot(this.m_ExchSettings.TaskInfo, this.m_snapshotManager) 
        : ProviderSnapshotCollector.CollectActiveDirectorySnapshot(this.m_ExchSettings.TaskInfo);
    }
    catch (Exception ex)
    {
      // A failed collection leaves snapInfo null, so the next block takes the cancel branch.
      Trace.TraceError("Failed to collect Exchange changes for '" +
        this.m_ExchSettings.TaskInfo.DomainName + "'. " + ex);

      LogCriticalEvent(EllavanLoggingRecords.FailedCollectExchChanges);
    }

    try
    {
      if (snapInfo != null)
      {
        // Each snapshot comes with its own error log, which is reported before the analysis runs.
        ArchiveErrorFileList(snapInfo.ErrorLogName, this.m_ExchSettings.TaskInfo.DomainName);

        AnalyzeExchangeChanges(snapInfo.Name);
      }
      else
      {
        Trace.TraceInformation("Exchange has no snapshot collected. Collection task will be cancelled");
        // The null-conditional call lets the item run without a token source.
        this.m_CancellationTokenSource?.Cancel();
      }
    }
    catch (Exception ex)
    {
      Trace.TraceError("Failed to collect Exchange changes for '" +
        this.m_ExchSettings.TaskInfo.DomainName + "'. " + ex);

      LogCriticalEvent(EllavanLoggingRecords.FailedCollectExchChanges);
    }
  }

  private void ArchiveErrorFileList(string fileName, string folder)
  {
    try
    {
      // A missing error log means nothing failed, so there is nothing to report.
      if (File.Exists(fileName) == false)
        return;

      FileBasedCollection fbc = new FileBasedCollection(fileName);
      string url = null;
      // Each entry in the file yields its own error record, so a log with three entries produces
      // three records.
      foreach (string s in fbc)
      {
        url = s;
        // Only placeholders {1} and {2} appear in the message, so fileName is passed but not
        // shown.
        Trace.TraceInformation("Some Exchange data for object '{1}' is not collected for {2}", fileName, url, folder);
        LogCriticalEvent(string.Format(EllavanLoggingRecords.FailedCollectExchChangesWithMessage, url));
      }
    }
    catch (Exception ex)
    {
      Trace.TraceError("Failed to process error log file. {0}", ex);
    }
  }

  /// <summary>
  /// Logger failures are caught and traced so that reporting an error cannot abort Process.
  /// </summary>
  private void LogCriticalEvent(string message)
  {
    try
    {
      this.m_Logger.LogRecord(new ServiceRecord(message, this.m_ExchSettings.TaskInfo.DomainName, Status.Error, ChangeProviderType.Exchange.ToString()));
    }
    catch (Exception ex)
    {
      Trace.TraceError("Failed to process error log file. {0}", ex);
    }
  }

  private void AnalyzeExchangeChanges(string buf)
  {
    try
    {
      // Collector settings come from the short-term archive path and the scope name.
      EventCollectorSettings settings = (new EventCollectorSettingsManager(
        m_ExchSettings.CommonSettings.AuditArchive.ShortTermArchivePath, 
        m_ExchSettings.ScopeSettings.Name)).GetSettings();

      DcOptionsContainer optionsContainer = new DcOptionsContainer(EventCollectOptionsFactory.GetSummaryCollectorOptions(this.m_ExchSettings.AuditSystemSettings, settings),
        EventCollectReportingOptionsFactory.GetSummaryCollectorOptions(), SkipOption.None);

      optionsContainer.CollectOptions.CollectTimestamps = true;
      // The timestamp file is found from the snapshot name passed in as buf.
      optionsContainer.CollectOptions.TimestampFileName = ADSnapshot.GetTimeStampFile(buf);

      var analyzer = new EventWorkflowManager(this.m_ExchSettings, optionsContainer, this.m_Logger, false, this.m_ExchCollectorSettings.EventsAnalyzeContinuous, m_CancellationTokenSource);
      analyzer.CreateWorkflow().Run();
    }
    catch
    {
      // The token is cancelled before rethrowing, and Process's second catch then logs the
      // failure.
      this.m_CancellationTokenSource.Cancel();
      throw;
    }
  }
}

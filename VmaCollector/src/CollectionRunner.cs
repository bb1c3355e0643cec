/*
 * Runs one collection task for every configured scope item and then handles what follows: a
 * license check, clearing stale collect data, starting one external collector per item and
 * retrying it against lower-priority API directories, and merging the results into flags. It can
 * then send an initial or summary email and re-translate stored configurations. RunCollection is
 * the only entry point and calls the private helpers in a fixed order. State carried between runs
 * lives in files under hostInfo.SavePath: the map file, the accumulated collect-result file, the
 * email failure counter and the per-item email buffers. Health events go to the injected provider
 * throughout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Vma.ChangeProcessing;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Api;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Configurations.Host;
using Ellavan.Vma.Common.Configurations.Host.Constants;
using Ellavan.Vma.Common.Email.Sender;
using Ellavan.Vma.Common.EmailNotifier;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.Host.BLL;
using Ellavan.Vma.Host.Helpers;
using Ellavan.Common.Sit.LockPolicy;

internal sealed partial class CollectionRunner
{
    /// <summary>
    /// Compared with the error code of an Hrx thrown while sending email. A match makes
    /// TrySendInitialMessage report the buffers as usable, so the failure counter is used instead
    /// of deleting the buffers at once.
    /// </summary>
    private const int BufferNotFoundErrorCode = -2147219963;

    /// <summary>
    /// Base folder for the per-item path passed to each external collector. Map, result and counter
    /// files use hostInfo.SavePath instead.
    /// </summary>
    private readonly string savePath;
    private readonly HostInfo hostInfo;
    private readonly ILicenseManager licenseManager;
    private readonly IDataPathResolver _dataPathResolver;
    private readonly CancellationToken cancellationToken;
    private readonly IApiInfoCollection apiInfos;
    private readonly IHealthDataProvider healthDataProvider;
    private readonly ResultReporter resultReporter;

    /// <summary>
    /// Together with sendNotifications, this flag gates health events, per-item collection and
    /// result reporting; if both are false, no items are collected.
    /// </summary>
    private readonly bool insertSystemLog;
    private readonly bool sendNotifications;
    /// <summary>
    /// Enables the email step after collection, which may send mail and clear email buffers and
    /// counters.
    /// </summary>
    private readonly bool cleanupConfigurations;
    private readonly bool retranslateConfigurations;


    /// <summary>
    /// Validates every dependency except resultReporter, which may be null because it is only used
    /// through a null-conditional call. An empty savePath also throws ArgumentNullException, and
    /// apiInfos must hold at least one entry because CollectData always starts with entry 0.
    /// </summary>
    public CollectionRunner(string savePath, HostInfo hostInfo, ILicenseManager licenseManager, IDataPathResolver dataPathResolver, IApiInfoCollection apiInfos,
        IHealthDataProvider healthDataProvider, ResultReporter resultReporter, CancellationToken cancellationToken,
        bool insertSystemLog, bool sendNotifications, bool cleanupConfigurations, bool retranslateConfigurations)
    {
        if (string.IsNullOrEmpty(savePath))
        {
            throw new ArgumentNullException(nameof(savePath));
        }

        if (hostInfo == null)
        {
            throw new ArgumentNullException(nameof(hostInfo));
        }

        if (licenseManager == null)
        {
            throw new ArgumentNullException(nameof(licenseManager));
        }

        if (dataPathResolver == null)
        {
            throw new ArgumentNullException(nameof(dataPathResolver));
        }

        if (apiInfos == null)
        {
            throw new ArgumentNullException(nameof(apiInfos));
        }

        if (apiInfos.Infos.Length == 0)
        {
            throw new ArgumentException("apiInfos argument should contains at least one value");
        }

        if (healthDataProvider == null)
        {
            throw new ArgumentNullException(nameof(healthDataProvider));
        }

        this.savePath = savePath;
        this.hostInfo = hostInfo;
        this.licenseManager = licenseManager;
        this._dataPathResolver = dataPathResolver;
        this.apiInfos = apiInfos;
        this.healthDataProvider = healthDataProvider;
        this.resultReporter = resultReporter;
        this.insertSystemLog = insertSystemLog;
        this.sendNotifications = sendNotifications;
        this.cleanupConfigurations = cleanupConfigurations;
        this.retranslateConfigurations = retranslateConfigurations;
        this.cancellationToken = cancellationToken;
    }


    /// <summary>
    /// The returned value holds the health-log flags plus any flags added by the email and
    /// re-translation steps, or Error or Canceled on failure. Per-item flags only reach the
    /// end-of-task event and the result file. If the license check fails, the method returns before
    /// the end-of-task event is written.
    /// </summary>
    public CollectResult RunCollection(bool writeSystemInfo)
    {
        CollectResult result = CollectResult.Completed;
        // Lazy sequence: every enumeration builds new ScopeItem objects, so dictionaries keyed by
        // them only match within a single enumeration.
        var emailHostItems = null as IEnumerable<ScopeItem>;

        // Stays Completed when collection is skipped, so the end-of-task event then depends only
        // on the health summary and later steps.
        CollectResult completeCollectResult = CollectResult.Completed;

        try
        {
            if (!AppCommon.CheckLicense())
            {
                // The license error email goes out only when at least one recipient entry has a
                // true value.
                if (hostInfo.NotificationConfiguration.EmailRecipients
                    .Any(e => e.Value))
                {
                    this.SendLicenseErrorMessage();
                }
                return CollectResult.LoadFullConfigurationFail;
            }

            if (writeSystemInfo)
            {
                if (this.insertSystemLog || this.sendNotifications)
                {
                    healthDataProvider.AppendRecord(EventsHelper.GetStartTaskEvent());
                }
            }

            // Stale collect data is removed before any collector starts so that new results do not
            // mix with data from a replaced configuration.
            this.DeleteMapFile();

            emailHostItems = this.GetHostItems();
            if (this.insertSystemLog || this.sendNotifications)
            {
                Dictionary<ScopeItem, CollectResult> hostItemCollectResult = this.CollectData(emailHostItems, writeSystemInfo, this.sendNotifications);

                // Items that ended with ApiNotAvailable after every API directory was tried become
                // error events here, before the health summary is read, so they also count toward
                // the Error flag.
                this.UpdateNotifyGatherExceptions(hostItemCollectResult);

                result = this.GetCompleteHealthCollectResult();
                completeCollectResult = this.GetCompleteCollectResult(hostItemCollectResult);

                this.cancellationToken.ThrowIfCancellationRequested();

                // Without notifications the combined flags are appended to the result file. The
                // email step reads them back on a later run as the previous result.
                if (!this.sendNotifications)
                {
                    this.UpdateCollectResult(result | completeCollectResult);
                }
            }

            if (this.cleanupConfigurations)
            {
                bool needSendInitialEmail = false;

                IEnumerable<string> hostItemNames = emailHostItems.Select(hi => hi.GetCollectPath());

                if (this.hostInfo.NotificationConfiguration.EmailRecipients
                    .Any(e => e.Value))
                {
                    // An initial email replaces the summary only when some item reported
                    // InitialDataCollected in this run.
                    bool sendInitialEmail = completeCollectResult.HasFlag(CollectResult.InitialDataCollected);
                    var initialSendResult = this.TrySendInitialMessage(this.LoadCollectResult(), hostItemNames, sendInitialEmail);

                    // Buffers are cleared when the email was sent (signalled by
                    // LoadFullConfigurationFail) or when not all of it could be delivered.
                    // Otherwise the failure counter decides.
                    needSendInitialEmail = initialSendResult.Item1 == CollectResult.LoadFullConfigurationFail || !initialSendResult.Item2;
                    // The sent signal is not a real failure, so it is kept out of the result. A
                    // Warning from a failed send is kept.
                    if (initialSendResult.Item1 != CollectResult.LoadFullConfigurationFail)
                    {
                        result |= initialSendResult.Item1;
                    }

                    if (!needSendInitialEmail)
                    {
                        int failureCount = this.GetInitialMessageFailureCount();
                        // The stored count is incremented before the check. For example, a stored
                        // 1 becomes 2 and is saved; on the next run 2 becomes 3, which reaches the
                        // limit, logs a warning and clears the buffers, and clearing also deletes
                        // the counter file.
                        if (++failureCount >= 3)
                        {
                            needSendInitialEmail = true;
                            healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(ResourceStrings.GetText7()));
                        }
                        else
                        {
                            this.SetInitialMessageFailureCount(failureCount);
                        }
                    }
                }
                else
                {
                    // With no enabled recipient the buffered messages can never be sent, so they
                    // are dropped right away.
                    needSendInitialEmail = true;
                }

                if (needSendInitialEmail)
                {
                    this.DeleteEmailMessageBuffer(this.savePath, hostItemNames);
                }
            }

            if (this.retranslateConfigurations)
            {
                string logPath = this._dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm);
                string storePath = CollectorConfigStorePaths.GetCollectorOwnPath(logPath);
                string sitStorePath = CollectorConfigStorePaths.GetCollectorSitPath(logPath);

                // Each item is re-translated into both the own store and the Sit store. result is
                // passed by ref so each call can change the returned flags.
                foreach (var hostItem in emailHostItems)
                {
                    ReTranslateConfiguration(storePath, false, hostItem, ref result);
                    ReTranslateConfiguration(sitStorePath, true, hostItem, ref result);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation keeps the flags already gathered and adds Canceled, unlike the general
            // handler below, which replaces them with Error.
            result |= CollectResult.Canceled;
            Trace.TraceInformation(@"Operation have been cancelled");
        }
        catch (Exception ex)
        {
            Trace.TraceError($@"VMA Host error: {ex}");
            result = CollectResult.Error;
            string msg = string.Format(ResourceStrings.GetText10(), ex.Message);
            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(msg));
        }

        if (writeSystemInfo)
        {
            if (this.insertSystemLog || this.sendNotifications)
            {
                // The end event combines health and per-item flags, so an item error shows here
                // even when the returned value does not carry it.
                this.WriteTaskEndLog(result | completeCollectResult);
            }
        }
        return result;
    }


    //Data collect
    private Dictionary<ScopeItem, CollectResult> CollectData(IEnumerable<ScopeItem> hostItems, bool writeSystemInfo, bool sendNotifications)
    {
        var result = new Dictionary<ScopeItem, CollectResult>();

        Queue<ScopeItem> allItems = new Queue<ScopeItem>(hostItems);
        Dictionary<ScopeItem, IAsyncResult> asyncCollectProcessor = new Dictionary<ScopeItem, IAsyncResult>();

        ApiInfo[] sortedByPriority = this.apiInfos.Infos.ToArray();
        Dictionary<ScopeItem, int> apiDirectoryIndex = new Dictionary<ScopeItem, int>();

        int maxThreadCount = int.MaxValue;
        int currentThreadCount = 0;

        // Runs one external collector synchronously on a pool thread through BeginInvoke. Any
        // exception becomes an error event and the Error result, so EndInvoke only rethrows what
        // this wrapper cannot catch.
        Func<ScopeItem, string[], CollectResult> handler =
        (item, parameters) =>
        {
            CollectResult res;

            try
            {
                var collector = new ExternalCollectorRunner(parameters, this.cancellationToken);
                res = collector.Collect();
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format(Messages.lg_taskFailedWithException, item.GetName(), ex));
                string msg = string.Format(ResourceStrings.GetText9(), item.GetName(), ex.Message);
                this.healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(msg));
                res = CollectResult.Error;
            }

            return res;
        };

        Trace.TraceInformation(string.Format("Maximum number of threads: {0}, sendNotifications: {1}", maxThreadCount, sendNotifications));

        // hostItems is counted again on each pass. This only works because the count does not
        // change between enumerations.
        while (result.Count < hostItems.Count())
        {
            this.cancellationToken.ThrowIfCancellationRequested();

            int canCreateMaxCount = Math.Min(maxThreadCount - currentThreadCount, allItems.Count);

            // With an unlimited thread count, the first pass dequeues every item and later passes
            // dequeue none, because the queue is empty.
            for (int i = 0; i < canCreateMaxCount; ++i)
            {
                ScopeItem hostItem = allItems.Dequeue();
                apiDirectoryIndex.Add(hostItem, 0);
                // Always four arguments in fixed positions: the item folder, the API directory,
                // then "-si" and "-sn" or empty strings when those options are off.
                string[] parameters = new string[] { this.GetItemPath(hostItem.GetCollectPath()), sortedByPriority[0].Directory, writeSystemInfo ? "-si" : string.Empty, sendNotifications ? "-sn" : string.Empty };
                IAsyncResult hostItemProcessAsyncRes = handler.BeginInvoke(hostItem, parameters, null, null);
                asyncCollectProcessor.Add(hostItem, hostItemProcessAsyncRes);
                ++currentThreadCount;
            }

            Thread.Sleep(1000);

            foreach (var item in asyncCollectProcessor.Where(it => it.Value.IsCompleted).ToArray())
            {
                // Completed items are removed from asyncCollectProcessor, so this guard only
                // matters if an entry remains after its result is stored.
                if (!result.ContainsKey(item.Key))
                {
                    CollectResult itemResult = handler.EndInvoke(item.Value);

                    // Retries with the next API directory in priority order. With two entries, an
                    // ApiNotAvailable at index 0 reruns the item with index 1. A second
                    // ApiNotAvailable fails the check 1 + 1 < 2 and is stored as final, with the
                    // flag still set.
                    if (itemResult.HasFlag(CollectResult.ApiNotAvailable) && apiDirectoryIndex[item.Key] + 1 < sortedByPriority.Length)
                    {
                        Trace.TraceWarning($"{item.Key.GetName()} will be running again for {sortedByPriority[apiDirectoryIndex[item.Key]]}");

                        string parameter = sortedByPriority[++apiDirectoryIndex[item.Key]].Directory;

                        Trace.TraceInformation($"Running for {item.Key.GetName()} with {sortedByPriority[apiDirectoryIndex[item.Key]]}");

                        // The retry reuses the item's slot, so currentThreadCount is left
                        // unchanged.
                        asyncCollectProcessor[item.Key] = handler.BeginInvoke(item.Key, new string[] { this.GetItemPath(item.Key.GetCollectPath()), parameter, writeSystemInfo ? "-si" : string.Empty, sendNotifications ? "-sn" : string.Empty }, null, null);
                    }
                    else
                    {
                        if (insertSystemLog || sendNotifications)
                        {
                            // Each final per-item result goes to the reporter under the item's
                            // full path, but only when logging or notifications are on.
                            resultReporter?.StoreCollectResult(item.Key.GetFullPath(), itemResult);
                        }

                        result[item.Key] = itemResult;

                        asyncCollectProcessor.Remove(item.Key);
                        --currentThreadCount;
                    }
                }
            }
        }

        Trace.TraceInformation("All threads completed");

        return result;
    }

    private string GetItemPath(string basePath)
    {
        // Joins with a backslash, for example savePath "root" and collect path "itemA" give
        // "root\itemA".
        string path = this.savePath + $@"\{basePath}";
        return path;
    }

    /// <summary>
    /// Turns the provider's event counts into flags: any Error or Fatal event adds Error, and any
    /// Warning event adds Warning. A missing level counts as zero.
    /// </summary>
    private CollectResult GetCompleteHealthCollectResult()
    {
        CollectResult result = CollectResult.Completed;

        IDictionary<LogEventLevel, uint> overwritingSummary = healthDataProvider.GetLogEventsSummary();

        if (overwritingSummary.ContainsKey(LogEventLevel.Error))
        {
            if (overwritingSummary[LogEventLevel.Error] > 0)
            {
                result |= CollectResult.Error;
            }
        }

        if (overwritingSummary.ContainsKey(LogEventLevel.Fatal))
        {
            if (overwritingSummary[LogEventLevel.Fatal] > 0)
            {
                result |= CollectResult.Error;
            }
        }

        if (overwritingSummary.ContainsKey(LogEventLevel.Warning))
        {
            if (overwritingSummary[LogEventLevel.Warning] > 0)
            {
                result |= CollectResult.Warning;
            }
        }

        return result;
    }

    /// <summary>
    /// Only the Error, Warning and InitialDataCollected flags are carried over from the items.
    /// Other item flags such as ApiNotAvailable do not appear in the combined value, and an empty
    /// dictionary gives Completed.
    /// </summary>
    private CollectResult GetCompleteCollectResult(Dictionary<ScopeItem, CollectResult> overallCollectResult)
    {
        CollectResult result = CollectResult.Completed;

        if (overallCollectResult.Values.Any(i => i.HasFlag(CollectResult.Error)))
        {
            result |= CollectResult.Error;
        }

        if (overallCollectResult.Values.Any(i => i.HasFlag(CollectResult.Warning)))
        {
            result |= CollectResult.Warning;
        }

        if (overallCollectResult.Values.Any(i => i.HasFlag(CollectResult.InitialDataCollected)))
        {
            result |= CollectResult.InitialDataCollected;
        }

        return result;
    }

    //End Data Collect


    private void UpdateNotifyGatherExceptions(Dictionary<ScopeItem, CollectResult> overallCollectResult)
    {
        foreach (var pair in overallCollectResult.Where(i => i.Value.HasFlag(CollectResult.ApiNotAvailable)))
        {
            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(ResourceStrings.GetText1(), pair.Key.GetName()));
        }
    }


    private void WriteTaskEndLog(CollectResult result)
    {
        if (result.HasFlag(CollectResult.Error))
        {
            this.healthDataProvider.AppendRecord(EventsHelper.GetTaskCompletedWithErrorsEvent());
        }
        else if (result.HasFlag(CollectResult.Warning))
        {
            this.healthDataProvider.AppendRecord(EventsHelper.GetTaskCompletedWithWarningsEvent());
        }
        else
        {
            this.healthDataProvider.AppendRecord(EventsHelper.GetTaskSuccessfullyCompletedEvent());
        }
    }


    /// <summary>
    /// Each nonblank line of the result file is parsed as an integer and ORed in. Lines "1" and "4"
    /// give 5. A missing file gives Completed. A line that fails to parse stops reading, and the
    /// flags gathered before it are still returned.
    /// </summary>
    private CollectResult LoadCollectResult()
    {
        string logPath = this.GetInitialMessagePath();
        CollectResult result = CollectResult.Completed;
        try
        {
            if (File.Exists(logPath))
            {
                var lines = File.ReadAllLines(logPath);
                foreach (var line in lines)
                {
                    string trimmedLine = line.Trim();
                    if (!string.IsNullOrEmpty(trimmedLine))
                    {
                        result |= (CollectResult)int.Parse(trimmedLine.Trim());
                    }
                }
            }

            Trace.TraceInformation(string.Format("Getting collect result from map: {0}, {1}", EnumHelper.DetailedInfo(result), (uint)result));

            return result;
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(@"Error while loading collect result from '" + logPath + @"': " + ex.Message);
        }
        return result;
    }

    private string GetInitialMessagePath()
    {
        var mapFilePath = Path.Combine(this.hostInfo.SavePath, ConfigurationHelper.InitialMessageFileName);
        return mapFilePath;
    }

    /// <summary>
    /// Appends one line per call, written as an unsigned decimal, so the file builds up the results
    /// of successive runs until DeleteEmailMessageBuffer removes it. Write errors are only traced.
    /// </summary>
    private void UpdateCollectResult(CollectResult status)
    {
        StreamWriter streamWriter = null;
        string logFilePath = this.GetInitialMessagePath();
        try
        {
            streamWriter = File.AppendText(logFilePath);
            uint s0 = (uint)(int)status;
            streamWriter.WriteLine(s0.ToString());
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(string.Format(@"Can't update collect result '{0}' in '{1}': {2}", status, logFilePath, ex.Message));
        }
        finally
        {
            if (streamWriter != null)
            {
                streamWriter.Dispose();
            }
        }
    }


    /// <summary>
    /// Uses the first line that parses as an integer. Blank lines are skipped. Nonnumeric lines are
    /// passed over but leave the count at zero, and a missing or unreadable file also gives zero.
    /// </summary>
    private int GetInitialMessageFailureCount()
    {
        string[] lines = Array.Empty<string>();
        int failureCount = 0;
        string path = this.GetInitialMessageFailureCountPath();
        try
        {
            if (File.Exists(path))
            {
                lines = File.ReadAllLines(path);
                foreach (var line in lines)
                {
                    string trimmedLine = line.Trim();
                    if (!string.IsNullOrEmpty(trimmedLine) && int.TryParse(trimmedLine, out failureCount))
                    {
                        break;
                    }
                }
            }

            Trace.TraceInformation(string.Format($"Count of initial email failures: {failureCount}"));
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(@"Error while loading prev result from '" + path + @"': " + ex.Message);
        }
        return failureCount;
    }

    private string GetInitialMessageFailureCountPath()
    {
        return Path.Combine(this.hostInfo.SavePath, ConfigurationHelper.InitialMessageFailureCountFileName);
    }

    /// <summary>
    /// File.CreateText replaces any earlier content, so the file always holds just the latest
    /// count.
    /// </summary>
    private void SetInitialMessageFailureCount(int failureCount)
    {
        StreamWriter streamWriter = null;
        string path = this.GetInitialMessageFailureCountPath();
        try
        {

            streamWriter = File.CreateText(path);
            streamWriter.WriteLine(failureCount.ToString());
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(string.Format("Error while receiving failure count '{0}' from '{1}': {2}", failureCount, path, ex.Message));
        }
        finally
        {
            if (streamWriter != null)
            {
                streamWriter.Dispose();
            }
        }
    }

    private string GetHostItemEmailBufferPath(string objectName)
    {
        string objectMessagePath = EmailConfigurationHelper.GetEmailBufferPath(this.hostInfo.SavePath, objectName);
        return objectMessagePath;
    }

    /// <summary>
    /// Logs the outcome of a send and returns false when some part could not be delivered: for
    /// NoData, NoRecipients, or Unknown with per-recipient errors. Every other status returns true.
    /// </summary>
    private bool LogSendResult(SendEmailResult result)
    {
        bool isAllDomainSent = true;

        string logMessage = null;
        switch (result.Status)
        {
            case SendStatus.NoData:
            case SendStatus.NoRecipients:
                logMessage = ResourceStrings.GetText8();
                isAllDomainSent = false;
                break;
            case SendStatus.NoChanges:
                logMessage = ResourceStrings.GetText3();
                break;
            case SendStatus.Unknown:
                // Each recipient error becomes its own warning. logMessage is then cleared so that
                // the last of them is not logged a second time below.
                if (result.RecepientsStatus.Any(r => !string.IsNullOrEmpty(r.Error)))
                {
                    foreach (var error in result.RecepientsStatus.Where(r => !string.IsNullOrEmpty(r.Error)))
                    {
                        logMessage = String.Format(ResourceStrings.GetText6(), error.Address, error.Error);
                        healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(logMessage));
                    }
                    isAllDomainSent = false;
                    logMessage = null;
                }
                else if (result.ErrorCode != default(int))
                {
                    string message = new Hrx(result.ErrorCode).Message;
                    logMessage = String.Format(ResourceStrings.GetText4(), message);
                }
                else
                {
                    logMessage = ResourceStrings.GetText5();
                }
                break;
            case SendStatus.Sent:
                break;
            default:
                break;
        }

        if (logMessage != null)
        {
            healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(logMessage));
        }

        return isAllDomainSent;
    }


    /// <summary>
    /// Returns the flag to merge and whether the buffered email can be kept. The first value is
    /// LoadFullConfigurationFail after a successful send and Warning otherwise. An
    /// OperationCanceledException is rethrown so RunCollection marks the run as Canceled rather
    /// than treating it as a send failure.
    /// </summary>
    private (CollectResult, bool) TrySendInitialMessage(CollectResult previousResult, IEnumerable<string> hostItemNames, bool sendInitialEmail)
    {
        IAcNodeChangesProvider changesProvider = null;
        SendEmailResult sendResult;
        try
        {
            if (sendInitialEmail)
            {
                sendResult = new InitialEmailNotifier(hostInfo, licenseManager, previousResult, cancellationToken).Send();
            }
            else
            {
                // The summary is built from the changes read out of the per-item email buffers
                // under hostInfo.SavePath.
                changesProvider = AcNodeChangesProviderFactory.GetEmailProvider(this.hostInfo.SavePath, hostItemNames, this.cancellationToken);
                sendResult = new SummaryEmailNotifier(hostInfo, licenseManager, changesProvider.GetChanges(), previousResult, cancellationToken).Send();
            }

            bool isAllDomainSent = this.LogSendResult(sendResult);

            if (sendResult.Status == SendStatus.Sent)
            {
                (changesProvider as IDisposable)?.Dispose();
                return (CollectResult.LoadFullConfigurationFail, false);
            }

            return (CollectResult.Warning, isAllDomainSent);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Trace.TraceError($@"Can't send summary email: {ex}");
            string msg = string.Format(ResourceStrings.GetText11(), ex.Message);
            healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(msg));

            CollectResult collectResult = CollectResult.Warning;

            // After an exception the buffers count as usable only when the error is an Hrx whose
            // code is BufferNotFoundErrorCode. Any other exception yields false, which makes
            // RunCollection clear the buffers.
            return (collectResult, (ex as Hrx)?.ErrorCode == BufferNotFoundErrorCode);
        }
    }

    #region messages

    private void SendLicenseErrorMessage()
    {
        var notifier = new LicenseEmailNotifier(this.hostInfo, this.licenseManager, CollectResult.LoadFullConfigurationFail, cancellationToken);
        SendEmailResult result = notifier.Send();
        // The delivery flag is ignored here; only the warnings it logs matter.
        this.LogSendResult(result);
    }

    #endregion


    // Item names
    private IEnumerable<ScopeItem> GetHostItems()
    {
        // Each dictionary key becomes the item path and each value its display name.
        return hostInfo.ScopeItemsNames.Select(i => new ScopeItem(i.Value, i.Key));
    }

    /// <summary>
    /// Works in the parent folder of hostInfo.SavePath. When the map file is there, the collect
    /// folder, email buffer and collector trace log of every configured item are deleted, and then
    /// the map file itself. Any exception is only traced. Because the map file is deleted last, an
    /// error midway leaves it in place and the next run repeats the cleanup.
    /// </summary>
    private void DeleteMapFile()
    {
        string rootFolderPath;
        string filePath;

        try
        {
            rootFolderPath = Path.GetDirectoryName(hostInfo.SavePath);
            filePath = Path.Combine(rootFolderPath, MapFile.FileName);
            if (File.Exists(filePath))
            {
                // The named mutex is held until the end of this block, and the existence check is
                // repeated under it because another process may have already removed the file.
                using var mutex = new AutoLock(new MutexLockPolicy(MapFile.MutexName));

                if (File.Exists(filePath)) //double checking
                {
                    Trace.TraceInformation(
                        $"Deleting {MapFile.FileName} and collect data subdirectories for all configurations...");

                    using (IEnumerator<HostItemConfiguration<HostItemKey>> hostItems = HostConfigurationHelper
                        .CreateHostConfigurationManager(rootFolderPath).GetItems().GetEnumerator())
                    {
                        while (hostItems.MoveNext())
                        {
                            var hostItem = hostItems.Current;
                            string nodeDirPath = Path.Combine(rootFolderPath, hostItem.FolderName);
                            if (Directory.Exists(nodeDirPath))
                            {
                                Trace.TraceInformation("Deleting collect storage directory " + nodeDirPath + @" ...");
                                Directory.Delete(nodeDirPath, true);
                                Trace.TraceInformation(@"Collect data directory have been deleted.");
                            }

                            string hostItemEmailMessageBufferPath = EmailConfigurationHelper.GetEmailBufferPath(rootFolderPath, hostItem.FolderName);
                            if (Directory.Exists(hostItemEmailMessageBufferPath))
                            {
                                Trace.TraceInformation("Deleting email message buffer directory " +
                                                       hostItemEmailMessageBufferPath + @" ...");
                                Directory.Delete(hostItemEmailMessageBufferPath, true);
                                Trace.TraceInformation(@"Collect data directory have been deleted.");
                            }

                            // in local logs path
                            string processHelperLogName = CmdLineParser.GetTraceLogName(hostItem.FolderName, false);
                            // The trace log lives in the collect-log folder under the product's
                            // log data path, named from the item folder with a ".log" extension.
                            var traceLogPath = Path.Combine(Path.Combine(_dataPathResolver.ResolveDataPath(WellKnownDataPath.Logs + $@"\{ProductInfo.Get().ProductName}"), Paths.CollectLogs), processHelperLogName) + @".log";
                            if (File.Exists(traceLogPath))
                            {
                                Trace.TraceInformation("Deleting ProcessHelper log " + traceLogPath + @" ...");
                                File.Delete(traceLogPath);
                                Trace.TraceInformation(@"Collect data directory have been deleted.");
                            }
                        }
                    }

                    File.Delete(filePath);
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceInformation("Failed deleting with error " + ex.Message);
        }
    }

    /// <summary>
    /// Removes the email buffer of each item, then the result file and the failure counter, so the
    /// next cycle starts with no stored state. Each delete failure is traced and does not stop the
    /// others.
    /// </summary>
    private void DeleteEmailMessageBuffer(string savePath, IEnumerable<string> hostItemNames)
    {
        foreach (string name in hostItemNames)
        {
            DirectoryHelper.TryDeleteDirectory(this.GetHostItemEmailBufferPath(name));
        }

        string path = this.GetInitialMessagePath();
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(@"Could not delete '" + path + @"': " + ex.Message);
        }

        path = this.GetInitialMessageFailureCountPath();
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(@"Could not delete '" + path + @"': " + ex.Message);
        }
    }

    /// <summary>
    /// Pairs a display name with a path. It does not override equality, so dictionaries keyed by it
    /// compare references.
    /// </summary>
    private sealed class ScopeItem
    {
        private readonly string name;
        private readonly string path;

        public ScopeItem(string name, string path)
        {
            this.name = name;
            this.path = path;
        }

        /// <summary>
        /// Same value as GetFullPath. It is used when building collector arguments and email buffer
        /// names, while GetFullPath is used when reporting results.
        /// </summary>
        public string GetCollectPath()
        {
            return this.GetFullPath();
        }

        public string GetName()
        {
            return this.name;
        }

        public string GetFullPath()
        {
            return this.path;
        }
    }
}

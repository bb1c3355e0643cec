/*
 * Runs the collector host process: it parses the command-line arguments, may send usage
 * statistics, picks a run mode from the flags (regular collection, summary calculation, statistic
 * calculation or online configuration), and takes per-installation named locks. It then sets up
 * tracing and status reporting and passes the work to CollectionRunner. The three static
 * ExclusiveAccess fields are shared between Main and the TryEnter helpers: a helper first probes a
 * lock, is later called with isWait to block on it, and Main's finally disposes all three.
 * ExternalCollectorRunner starts VmaHost.exe with the same arguments, waits on its process handle
 * and the cancellation handle together, and maps the exit code to a CollectResult.
 */
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Services.Threading;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Api;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.Common.UsageStatistics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Entry point whose locks live in static fields, so the probing helpers and Main's finally block
/// share the same ExclusiveAccess instances.
/// </summary>
internal static class CollectorHost
{
    /// <summary>
    /// Summary lock, created lazily by TryEnterOneInstanceOnly with isRegular false. Main releases
    /// it early when the quiet flag is set, and otherwise in its finally block.
    /// </summary>
    private static ExclusiveAccess _exclusiveSummaryAccess;
    /// <summary>
    /// Regular-collection lock, created lazily by TryEnterOneInstanceOnly with isRegular true. Main
    /// releases it early when the quiet flag is absent.
    /// </summary>
    private static ExclusiveAccess _exclusiveRegularAccess;
    /// <summary>
    /// Manual-instance lock, created by TryEnterManualInstanceOnly. Unlike the other two, its name
    /// keeps the Global\ prefix.
    /// </summary>
    private static ExclusiveAccess _exclusiveVmaAccess;
    private static void Main(string[] args)
    {
        // These are declared outside the try block so the finally block can report through
        // whichever of them were created; each starts as null.
        var hostInfo = default(HostInfo);
        var commandLineArgs = default(CommandLineArgs);
        var cancelChecker = default(CancelChecker);
        var healthDataProvider = default(IHealthDataProvider);
        var startupDataCollectionStatusMessageReceiver = default(ResultReporter);
        var statusUpdater = default(StatusUpdater);
        // Starts as Failed, so if an exception is thrown before RunCollection assigns it, the
        // finally block reports Failed (or Failed|Cancelled).
        CollectResult result = CollectResult.Failed;
        try
        {
            // CatchException sends Windows Forms thread exceptions to the ThreadException handler;
            // this mode has to be set before any window is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += OnThreadException;
            AppDomain.CurrentDomain.UnhandledException += OnExceptionThrown;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Trace.TraceInformation("ProcessExit");

            commandLineArgs = new CommandLineArgs(args);

            IDataPathResolver resolver;
            // With arguments, validity is checked first; an invalid call logs and returns before
            // any lock or tracing setup.
            if (commandLineArgs.HasAnyArguments())
            {
                using (new TraceScope("ListsUsageStatistics"))
                {
                    resolver = GetDataPathResolver();
                    if (!commandLineArgs.IsValidInvocation())
                    {
                        commandLineArgs.LogMessage(false);
                        return;
                    }

                    // Usage statistics are sent in their own try block, so a failure here is only
                    // traced and startup continues.
                    try
                    {
                        string collectorOwnPath = CollectorConfigStorePaths.GetCollectorOwnPath(resolver.ResolveDataPath(WellKnownDataPath.ShortTerm));
                        using (var cm = new ConfigurationManager(ConfigServerFactory.GetInstance(), collectorOwnPath))
                        {
                            if (cm.IsUsageStatisticsEnabled())
                            {
                                UsageStatisticsSender.Send(new VmaListsUsageStatistics().CheckResourceFilesChange(collectorOwnPath), null, null);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"UnableToSendUsageStatistics: {ex}");
                    }
                }

                // When there is exactly one argument, the process returns after the usage
                // statistics step and does no collection.
                if (args.Length == 1)
                {
                    return;
                }
            }

            string productInstallationId = commandLineArgs.GetFirstArgument();
            bool onlineConfigurationMode = commandLineArgs.HasLoggingFlag();
            // Outside online configuration (logging flag), startup pauses for 2 seconds when the
            // quiet flag is set and 3 seconds otherwise.
            if (!onlineConfigurationMode)
            {
                if (commandLineArgs.HasQuietFlag())
                {
                    Thread.Sleep(2000);
                }
                else
                {
                    Thread.Sleep(3000);
                }
            }

            // The token stays None until WatchCancellation creates the real one after tracing is
            // set up, so the locks created below hold CancellationToken.None.
            CancellationToken token = CancellationToken.None;

            // Mode flags, traced case by case. With no flags, only regular is true. Quiet makes
            // regular and summaries both true. Force without quiet gives summaries only. Dry run
            // without quiet or force gives neither, so the statistic node is used. The logging
            // flag forces both to false.
            bool bRegular = !onlineConfigurationMode && (commandLineArgs.HasQuietFlag() || !commandLineArgs.HasForceFlag() && !commandLineArgs.HasDryRunFlag());
            bool calculateSummaries = !onlineConfigurationMode && (commandLineArgs.HasQuietFlag() || commandLineArgs.HasForceFlag());
            bool runningSoleProcess = false;
            bool runningSummaryProcess = false;
            bool runningStatisticCalculationProcess = false;
            // All lock probing, waiting and early releases below happen inside this guard, which
            // is disposed when the block ends.
            using (new ExclusiveAccess("IsRunningOneInstanceOnlyAccess", token, true))
            {
                // The helper returns true when TryLock fails, so this is true when another process
                // already holds the regular lock.
                runningSoleProcess = TryEnterOneInstanceOnly(productInstallationId, token, true, false);
                // The summary lock is never probed in online configuration mode.
                runningSummaryProcess = !onlineConfigurationMode && TryEnterOneInstanceOnly(productInstallationId, token, false, false);
                // The manual lock is probed only in online configuration mode or when the quiet
                // flag is set.
                runningStatisticCalculationProcess = onlineConfigurationMode || commandLineArgs.HasQuietFlag()
                    ? TryEnterManualInstanceOnly(productInstallationId, token)
                    : false;

                // If another process holds the regular lock and this run is not quiet, the run
                // only sets up tracing with the Autodeploy postfix and then returns.
                bool skipCollection = runningSoleProcess && !commandLineArgs.HasQuietFlag();
                // Used only to choose the Waiting log postfix.
                bool waitForRunningProcess = !skipCollection && (runningSoleProcess || runningSummaryProcess || runningStatisticCalculationProcess);
                string logPostfix = skipCollection ? "Autodeploy" : waitForRunningProcess ? "Waiting" : string.Empty;

                // Invalid arguments are logged again here, now with tracing registered, and the
                // process returns.
                if (!commandLineArgs.IsValidInvocation())
                {
                    RegistHostAndLoadLicense(onlineConfigurationMode, logPostfix, out resolver);
                    commandLineArgs.LogMessage(true);
                    return;
                }

                // Tracing is set up with a per-installation log file name that includes the
                // postfix.
                Guid traceListenerId = RegistHostAndLoadLicense(onlineConfigurationMode, productInstallationId, logPostfix, out resolver);
                commandLineArgs.LogMessage(false);

                token = AppCommon.WatchCancellation(true, out cancelChecker);

                Trace.TraceInformation($"IsRunningOneInstance: {runningSoleProcess}{(!onlineConfigurationMode ? $", IsRunningSummaryProcess: {runningSummaryProcess}" : string.Empty)}{((onlineConfigurationMode || commandLineArgs.HasQuietFlag()) ? $", IsRunningStatisticCalculationProcess: {runningStatisticCalculationProcess}" : string.Empty)}");

                if (skipCollection)
                {
                    Trace.TraceInformation($"{(runningSoleProcess ? "Data" : "Summaries" )} collection isn't started. Just Autodeploy mode");
                    return;
                }

                // An early health provider without a managed object name lets the catch block
                // record an error if GetHostInfo fails.
                healthDataProvider = AppCommon.GetHealthDataProvider(false, null, null);

                // A mode-specific updater is created early so the finally block can write a status
                // even if later steps throw. Online maps to the SIT node, regular to Default,
                // summaries to Summaries, and anything else to Statistic.
                statusUpdater = new StatusUpdater(
                    productInstallationId,
                    token,
                    onlineConfigurationMode ? StatusUpdater.SITStatusNodeName
                    : bRegular ? StatusUpdater.DefaultStatusNodeName : calculateSummaries ? StatusUpdater.SummariesStatusNodeName : StatusUpdater.StatisticStatusNodeName,
                    null);

                hostInfo = GetHostInfo(productInstallationId, resolver);

                // Replaced with a provider bound to the host's managed object name.
                healthDataProvider = AppCommon.GetHealthDataProvider(onlineConfigurationMode, hostInfo.ManagedObjectName, null);
                // An online run stops here when SIT is disabled; result is still Failed, and the
                // finally block writes that status.
                if (onlineConfigurationMode && !hostInfo.StateInTimeConfiguration.Enabled)
                {
                    Trace.TraceInformation("SIT mode disabled");
                    return;
                }

                if (bRegular || onlineConfigurationMode)
                {
                    // For regular runs with SIT enabled, the SIT and SIT upload nodes are passed
                    // as extra nodes; online runs pass none.
                    statusUpdater = new StatusUpdater(
                        productInstallationId,
                        token,
                        onlineConfigurationMode ? StatusUpdater.SITStatusNodeName : StatusUpdater.DefaultStatusNodeName,
                        onlineConfigurationMode ? null
                        : hostInfo.StateInTimeConfiguration.Enabled ? new[] { StatusUpdater.SITStatusNodeName, StatusUpdater.SITUploadStatusNodeName } : null);

                    // Regular runs start the updater now; online, summary and dry-run updaters
                    // start only after the lock waits.
                    if (!onlineConfigurationMode)
                        statusUpdater.StartAsync();

                    // A quiet online run is checked against the previous status. It is skipped if
                    // there were earlier item statuses, no configured scope item is marked Error,
                    // and the previous time either cannot be parsed or is under 24 hours old,
                    // unless the clean flag is set. For example, a status from 10 hours ago skips
                    // the run, while one from 30 hours ago lets it continue.
                    if (onlineConfigurationMode && commandLineArgs.HasQuietFlag() && statusUpdater.InitialItemsStatus.Count() > 0 &&
                        !statusUpdater.InitialItemsStatus.Any(x =>
                            hostInfo.ScopeItemsNames.ContainsKey(x.Key) && x.Value == StatusUpdater.Error))
                    {
                        if (!DateTime.TryParse(statusUpdater.InitialStatusDateTime, out var statusUpdateDateTime) ||
                            DateTime.UtcNow - statusUpdateDateTime < TimeSpan.FromHours(24))
                        {
                            if (!commandLineArgs.HasCleanFlag())
                            {
                                Trace.TraceInformation("No Start method because of some scope items were errored at previous time");
                                return;
                            }
                            else
                                Trace.TraceInformation("Start method regardless of previous items status");
                        }
                    }

                    // The receiver wraps the updater and the configured scope item names, and
                    // takes over final reporting from it.
                    startupDataCollectionStatusMessageReceiver = GetStatusReceiver(statusUpdater, hostInfo.ScopeItemsNames.Keys);
                }
                else if (calculateSummaries || commandLineArgs.HasDryRunFlag())
                {
                    statusUpdater = new StatusUpdater(
                        productInstallationId,
                        token,
                        calculateSummaries ? StatusUpdater.SummariesStatusNodeName : StatusUpdater.StatisticStatusNodeName,
                        null);
                }

                // This branch is reached only with the quiet flag (otherwise skipCollection
                // already returned). It blocks until the other holder frees the regular lock, then
                // re-registers tracing without a postfix.
                if (runningSoleProcess)
                {
                    Trace.TraceInformation("Start configuration");
                    TryEnterOneInstanceOnly(productInstallationId, token, true, true);
                    traceListenerId = RegistHostAndLoadLicense(onlineConfigurationMode, productInstallationId, string.Empty, resolver, traceListenerId);
                    commandLineArgs.LogMessage(false);
                }

                // Runs without the quiet flag release the regular lock here, while quiet runs keep
                // it until the finally block.
                if (!commandLineArgs.HasQuietFlag())
                {
                    _exclusiveRegularAccess?.Dispose();
                    _exclusiveRegularAccess = null;
                }

                // Blocks until the summary lock is free, then re-registers tracing without a
                // postfix.
                if (runningSummaryProcess)
                {
                    Trace.TraceInformation("Start calculation of summaries");
                    TryEnterOneInstanceOnly(productInstallationId, token, false, true);
                    traceListenerId = RegistHostAndLoadLicense(onlineConfigurationMode, productInstallationId, string.Empty, resolver, traceListenerId);
                    commandLineArgs.LogMessage(false);
                }

                // Quiet runs release the summary lock here, while non-quiet runs keep it until the
                // finally block.
                if (commandLineArgs.HasQuietFlag())
                {
                    _exclusiveSummaryAccess?.Dispose();
                    _exclusiveSummaryAccess = null;
                }

                // Blocks until the manual lock is free, then re-registers tracing without a
                // postfix.
                if (runningStatisticCalculationProcess)
                {
                    Trace.TraceInformation("Start statistic calculation");
                    TryEnterManualInstanceOnly(productInstallationId, token, true);
                    traceListenerId = RegistHostAndLoadLicense(onlineConfigurationMode, productInstallationId, string.Empty, resolver, traceListenerId);
                    commandLineArgs.LogMessage(false);
                }
            }

            // Cancellation requested during the waits above stops the run here, before any
            // collection starts.
            token.ThrowIfCancellationRequested();

            // Starts the updaters whose start was deferred until the lock waits finished.
            if (onlineConfigurationMode || calculateSummaries || commandLineArgs.HasDryRunFlag())
            {
                statusUpdater.StartAsync();
            }

            // With a receiver present, the updater is cleared so the finally block reports only
            // through the receiver.
            if (startupDataCollectionStatusMessageReceiver != null)
            {
                statusUpdater = null;
            }

            IApiInfoCollection apiInfoCollection = ApiInfoFactory.CreateApiInfoCollection();

            result = new CollectionRunner(productInstallationId, hostInfo, GetLicenseManager(), resolver, apiInfoCollection, healthDataProvider, startupDataCollectionStatusMessageReceiver, token, bRegular, onlineConfigurationMode, calculateSummaries, commandLineArgs.HasDryRunFlag()).RunCollection(commandLineArgs.HasQuietFlag());
        }
        catch (OperationCanceledException)
        {
            Trace.TraceError("Canceled");
            // Combined with the existing value, so a cancellation before RunCollection returns
            // gives Failed|Cancelled.
            result |= CollectResult.Cancelled;
        }
        catch (Exception ex)
        {
            Trace.TraceError($"Exception: {ex}");

            // GetText10 reads the CommonError resource, which is formatted with the exception
            // message.
            string message = string.Format(ResourceStrings.GetText10(), ex.Message);
            healthDataProvider?.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(message));
        }
        finally
        {
            // The locks are released and the cancellation watch is stopped before the result is
            // reported.
            _exclusiveSummaryAccess?.Dispose();
            _exclusiveRegularAccess?.Dispose();
            _exclusiveVmaAccess?.Dispose();
            cancelChecker?.Stop();
            startupDataCollectionStatusMessageReceiver?.DataCollectionCompleted(result);
            statusUpdater?.WriteStatus(result);
        }
    }

    /// <summary>
    /// Creates the selected lock once and reuses it, so a later isWait call blocks on the same
    /// object that was probed. With isWait false, it returns true when TryLock fails, meaning
    /// another holder has the lock. With isWait true, it blocks in Lock and returns false.
    /// </summary>
    private static bool TryEnterOneInstanceOnly(string productInstallationId, CancellationToken token, bool isRegular, bool isWait = false)
    {
        var singleInstanceName = @"Global\IsRunningOneInstanceOnlyAccess" + productInstallationId;

        if (isRegular)
        {
            if (_exclusiveRegularAccess == null)
            {
                // Swapping Global\ for Local\ places the named object in the per-session
                // namespace.
                _exclusiveRegularAccess = new ExclusiveAccess(new SingleInstance(singleInstanceName.Replace(@"Global\", @"Local\")), token);
            }

            if (isWait)
            {
                _exclusiveRegularAccess.Lock();
            }
            else
                return !_exclusiveRegularAccess.TryLock();
        }
        else
        {
            if (_exclusiveSummaryAccess == null)
            {
                // The Summary suffix is appended before the prefix swap, giving a separate
                // per-session name for the same installation id.
                _exclusiveSummaryAccess = new ExclusiveAccess(new SingleInstance((singleInstanceName + "Summary").Replace(@"Global\", @"Local\")), token);
            }

            if (isWait)
            {
                _exclusiveSummaryAccess.Lock();
            }
            else
                return !_exclusiveSummaryAccess.TryLock();
        }

        return false;
    }

    /// <summary>
    /// Probe-or-wait helper with the same return rules as TryEnterOneInstanceOnly, but the name
    /// stays in the Global\ namespace.
    /// </summary>
    private static bool TryEnterManualInstanceOnly(string productInstallationId, CancellationToken token, bool isWait = false)
    {
        var singleInstanceName = @"Global\IsRunningManualOneInstanceOnlyAccess" + productInstallationId;

        if (_exclusiveVmaAccess == null)
        {
            _exclusiveVmaAccess = new ExclusiveAccess(new SingleInstance(singleInstanceName), token);
        }

        if (isWait)
            _exclusiveVmaAccess.Lock();
        else
            return !_exclusiveVmaAccess.TryLock();

        return false;
    }

    /// <summary>
    /// Any unhandled UI-thread exception is traced, and then the process exits with code -1.
    /// </summary>
    private static void OnThreadException(object _, ThreadExceptionEventArgs e)
    {
        Trace.TraceError($"ExceptionOnThreadException: {e.Exception}");

        Environment.Exit(-1);
    }

    /// <summary>
    /// Any unhandled AppDomain exception is traced, and then the process exits with code -1.
    /// </summary>
    private static void OnExceptionThrown(object _, UnhandledExceptionEventArgs e)
    {
        Trace.TraceError($"ExceptionThrown: {e.ExceptionObject}");

        Environment.Exit(-1);
    }

    /// <summary>
    /// Overload without an installation id, so the log file name contains only the prefix and
    /// postfix.
    /// </summary>
    private static Guid RegistHostAndLoadLicense(bool isCollector, string postfix, out IDataPathResolver resolver)
    {
        return RegistHostAndLoadLicense(isCollector, string.Empty, postfix, out resolver);
    }

    /// <summary>
    /// Creates a fresh resolver, returns it through the out parameter in place of the caller's one,
    /// and traces its paths once tracing is active.
    /// </summary>
    private static Guid RegistHostAndLoadLicense(bool isCollector, string productInstallationId, string postfix, out IDataPathResolver resolver)
    {
        resolver = GetDataPathResolver();
        Guid traceListenerId = RegistHostAndLoadLicense(isCollector, productInstallationId, postfix, resolver, default(Guid?));

        DumpPaths(resolver);

        return traceListenerId;
    }

    private static Guid RegistHostAndLoadLicense(bool isCollector, string productInstallationId, string postfix, IDataPathResolver resolver, Guid? hostEntityId)
    {
        // The postfix becomes a leading-dot segment, or nothing when empty.
        string logFileName = string.IsNullOrEmpty(postfix) ? string.Empty : @"." + postfix;

        string logFilePrefix;
        if (isCollector)
        {
            logFilePrefix = Assembly.GetExecutingAssembly().GetName().Name + ".Collector";
        }
        else
        {
            logFilePrefix = Assembly.GetExecutingAssembly().GetName().Name;
        }

        if (string.IsNullOrEmpty(productInstallationId))
        {
            // For example, a collector run with id abc and postfix Waiting gives
            // "<assembly>.Collector.abc.Waiting.{pid:d5}.log". The {pid:d5} part is left in the
            // name as written for TraceHelper.
            logFileName = logFilePrefix + logFileName + @".{pid:d5}.log";
        }
        else
        {
            logFileName = logFilePrefix + @"." + productInstallationId + logFileName + @".{pid:d5}.log";
        }

        // Logs go to the resolved Logs path under an Ellavan folder and the product name.
        string sitLocalDataPath = resolver.ResolveDataPath(WellKnownDataPath.Logs + @"\Ellavan" + @"\" + ProductInfo.Get().ProductName);
        Guid traceListenerId = TraceHelper.InitTracing(sitLocalDataPath, logFileName);

        return traceListenerId;
    }

    /// <summary>
    /// Traces the base, Logs and ShortTerm paths. Any exception is traced instead of thrown, so
    /// this step cannot abort startup.
    /// </summary>
    private static void DumpPaths(IDataPathResolver resolver)
    {
        try
        {
            var baseDataPath = @"BaseDataPath: " + resolver.GetBaseDataPath() + $"{Environment.NewLine}";
            var logData = WellKnownDataPath.Logs + @": " + resolver.ResolveDataPath(WellKnownDataPath.Logs) + $"{Environment.NewLine}";
            var shortTermData = WellKnownDataPath.ShortTerm + @": " + resolver.ResolveDataPath(WellKnownDataPath.ShortTerm) + $"{Environment.NewLine}";

            Trace.TraceInformation(baseDataPath);
            Trace.TraceInformation(logData);
            Trace.TraceInformation(shortTermData);
        }
        catch (Exception ex)
        {
            Trace.TraceError($@"{@"UnableToDumpPathsException"}{Environment.NewLine}Exception: {ex}");
        }
    }

    /// <summary>
    /// Reads the configuration for the installation id from the ShortTerm data path, and disposes
    /// the manager before returning.
    /// </summary>
    private static HostInfo GetHostInfo(string productInstallationId, IDataPathResolver resolver)
    {
        HostInfo hostInfo = null;

        using (var cm = new ConfigurationManager(ConfigServerFactory.GetInstance(), resolver.ResolveDataPath(WellKnownDataPath.ShortTerm)))
        {
            var info = cm.GetConfiguration(productInstallationId);

            hostInfo = info;
        }

        return hostInfo;
    }

    private static ILicenseManager GetLicenseManager()
    {
        return new LicenseManager();
    }

    private static IDataPathResolver GetDataPathResolver()
    {
        return RegistryDataPathResolver.CreateInstance();
    }

    /// <summary>
    /// Adapts the updater into the ResultReporter that CollectionRunner and the finally block
    /// report to.
    /// </summary>
    private static ResultReporter GetStatusReceiver(StatusUpdater statusUpdater, IEnumerable<string> configuredScopeItemNames)
    {
        return new ItemStatusCallback(statusUpdater, configuredScopeItemNames);
    }
}

#region class

/// <summary>
/// Keys each element by its major and minor numbers joined by a backslash and colon; for example, 2
/// and 1 give "2\:1".
/// </summary>
[System.Configuration.ConfigurationCollection(typeof(VersionConfigElement), AddItemName = "apiInfo")]
public sealed class ApiInfoElementCollection : System.Configuration.ConfigurationElementCollection
{
    #region ConfigurationElementCollection members

    protected override System.Configuration.ConfigurationElement CreateNewElement()
    {
        return new VersionConfigElement();
    }

    protected override object GetElementKey(System.Configuration.ConfigurationElement element)
    {
        return string.Format(@"{0}\:{1}", ((VersionConfigElement)element).MajorNumber, ((VersionConfigElement)element).MinorNumber);
    }

    #endregion ConfigurationElementCollection members

    /// <summary>
    /// Looks up an element by position, not by key.
    /// </summary>
    public VersionConfigElement this[int index] =>
        (VersionConfigElement)BaseGet(index);
}

public static class ApiInfoFactory
{
    /// <summary>
    /// Returns a new ApiInfoList on every call.
    /// </summary>
    public static IApiInfoCollection CreateApiInfoCollection()
    {
        return new ApiInfoList();
    }
}

/// <summary>
/// Runs the collector as a child process with this process's arguments, and turns its exit code
/// into a CollectResult.
/// </summary>
internal sealed class ExternalCollectorRunner
{
    /// <summary>
    /// Resolved against the application's base directory when the process is started.
    /// </summary>
    private const string CollectorExecutableName = "VmaHost.exe";

    private readonly string[] _args;
    private readonly string _arguments;
    private readonly CancellationToken _token;

    /// <summary>
    /// A null args throws; the joined string is used both as the child's command line and in trace
    /// messages.
    /// </summary>
    public ExternalCollectorRunner(string[] args, CancellationToken token)
    {
        if (args == null)
            throw new ArgumentNullException(nameof(args));

        _args = args;
        _arguments = string.Join(@" ", args);
        _token = token;
    }

    public CollectResult Collect()
    {
        // The lock name is the arguments joined with no separator. If another holder has it, the
        // whole process exits with code 0 instead of returning.
        using (var exclusive = new ExclusiveAccess(string.Join(string.Empty, _args), _token, false))
        {
            if (!exclusive.TryLock())
            {
                Trace.TraceInformation(@"Process" + $"`{_arguments}`" + @" is already in progress. No need to start new one.");

                Environment.Exit(0);
            }
        }

        var process = Process.Start(ProcessStartInfo());
        Trace.TraceInformation(@"Process" + $"`{_arguments}`" + @" has been started and we can proceed to await process completion");
        // uint.MaxValue is passed as the timeout, so only process exit or cancellation ends this
        // wait.
        var awaitResult = AwaitProcess(process, timeout: uint.MaxValue);
        var result = ProcessAwaitResult(awaitResult, process);

        Trace.TraceInformation($@"Process `{_arguments}` was completed. Result value (as int) is: {EnumHelper.DetailedInfo(result)}.  Result value (as aggregated enum value) is: {result}");

        return result;
    }

    /// <summary>
    /// Looks for a running VmaHost process whose recorded arguments equal this run's, ignoring
    /// case.
    /// </summary>
    private bool GetProcess(out Process process)
    {
        var arguments = _arguments;
        var existingProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(CollectorExecutableName));
        process = existingProcesses.FirstOrDefault(p => p.StartInfo.Arguments.Equals(arguments, StringComparison.InvariantCultureIgnoreCase));

        if (process != null)
        {
            Trace.TraceInformation($@"Process `{arguments}` was already started and we just can proceed to await process completion");

            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts the executable hidden and without the shell, passing the joined arguments.
    /// </summary>
    private ProcessStartInfo ProcessStartInfo()
    {
        return new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CollectorExecutableName))
        {
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true,
            Arguments = _arguments
        };
    }

    /// <summary>
    /// Index 0 is the process handle. Index 1 is the cancellation handle, which is added only when
    /// waitCancellation is false, so the grace-period wait watches the process alone.
    /// </summary>
    private WaitResult AwaitProcess(Process process, uint timeout, bool waitCancellation = false)
    {
        var handlesToWait = new List<IntPtr> { process.Handle };
        if (!waitCancellation)
        {
            handlesToWait.Add(_token.WaitHandle.SafeWaitHandle.DangerousGetHandle());
        }

        // With waitAll set to false, the call returns as soon as any handle is signalled, giving
        // that handle's index.
        uint signaledHandleIndex = WinPreparation.WaitForMultipleObjects((uint)handlesToWait.Count, handlesToWait.ToArray(), false, timeout);
        Trace.TraceInformation($@"Process `{_arguments}` has returned result which value is: {signaledHandleIndex}");

        // uint.MaxValue is the Win32 wait-failed code; the last error code is turned into a
        // Win32Exception.
        if (signaledHandleIndex == uint.MaxValue)
        {
            int ex = Marshal.GetLastWin32Error();
            Trace.TraceError($@"Call to `{nameof(WinPreparation.WaitForMultipleObjects)}` is failed for `{_arguments}`. Last error code is {ex}");

            throw new Win32Exception(ex);
        }

        // 129 is the abandoned code for index 1.
        if (signaledHandleIndex == 129u)
        {
            Trace.TraceError($@"Process `{_arguments}` has been started but execution is useless due to next wait operation has indicated that mutex is abandoned:");

            throw new AbandonedMutexException();
        }

        // Index 1 being signalled means cancellation was requested.
        if (signaledHandleIndex == 1u)
        {
            return new WaitResult(WaitReason.Canceled);
        }

        // 258 is the Win32 timeout code.
        if (signaledHandleIndex == 258u)
        {
            return new WaitResult(WaitReason.Timeout);
        }

        // Any other value is treated as the process having exited, and its exit code is read.
        return new WaitResult(WaitReason.Completed, process.ExitCode);
    }

    private CollectResult ProcessAwaitResult(WaitResult awaitResult, Process process)
    {
        switch (awaitResult.GetReason())
        {
            case WaitReason.Completed: return ProcessResult(awaitResult.GetExitCode());
            case WaitReason.Timeout:
                process.Kill();
                return CollectResult.Failed;
            // After cancellation, the child gets 5 more seconds, waiting only on its handle. If it
            // is still running it is killed and Failed|Cancelled is returned; otherwise its exit
            // code is used.
            case WaitReason.Canceled:
                {
                    var additionalTimeoutInterval = (uint)5 * 1000;

                    WaitResult additionalAwaitResult = AwaitProcess(process, timeout: additionalTimeoutInterval, waitCancellation: true);
                    if (additionalAwaitResult.GetReason() == WaitReason.Timeout)
                    {
                        process.Kill();
                        return CollectResult.Failed | CollectResult.Cancelled;
                    }

                    return ProcessResult(additionalAwaitResult.GetExitCode());
                }
        }

        // Reached only for a reason value outside the three cases handled above.
        throw new InvalidEnumArgumentException(nameof(awaitResult), (int)awaitResult.GetReason(), typeof(WaitReason));
    }

    /// <summary>
    /// A missing exit code, or one that fails EnumHelper.HasMask, becomes Failed; otherwise the
    /// exit code is cast directly to CollectResult.
    /// </summary>
    private CollectResult ProcessResult(int? exitCode)
    {
        if (exitCode == null)
            return CollectResult.Failed;
        var collectResult = (CollectResult)exitCode;
        if (!EnumHelper.HasMask(collectResult))
            return CollectResult.Failed;
        return collectResult;
    }

    private enum WaitReason
    {
        Completed = 0,
        Canceled = 1,
        Timeout = 2
    }

    /// <summary>
    /// Exit code is set only for Completed; Canceled and Timeout results leave it null.
    /// </summary>
    private sealed class WaitResult
    {
        private readonly WaitReason _reason;
        private readonly int? _exitCode;

        public WaitResult(WaitReason reason, int? exitCode = null)
        {
            _reason = reason;
            _exitCode = exitCode;
        }

        public WaitReason GetReason()
        {
            return _reason;
        }

        public int? GetExitCode()
        {
            return _exitCode;
        }
    }
}
#endregion

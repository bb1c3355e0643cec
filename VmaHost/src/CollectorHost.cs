/*
 * Runs one change-collection session as a console process and returns a CollectResult code as its
 * exit code. Main turns the arguments into static flags, sets up data paths, assembly resolution
 * and tracing, then takes a lock keyed on the arguments so that only one run with those same
 * arguments goes ahead. It checks the license and splits the snapshot folder argument into current
 * and outdated ids. A ConfigurationManager then yields a health data provider and TaskInfo and
 * receives scope and omit reports. PerformCollect runs the SnapshotProcessor with the static
 * flags, and each failure path is traced and mapped to a result code.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Modes;

internal static class CollectorHost
{
    /// <summary>
    /// Hidden from debugger variable windows; it is set once by ProcessCmdLine and read through
    /// GetDataPathResolver by everything that resolves a data path.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static IDataPathResolver _dataPathResolver;
    private static string AssemblyExtension = "";
    private static string AgentFileName = "";
    private static string NativeAgentDllName = "";
    /// <summary>
    /// Stays false unless the configuration manager reports statistics as enabled; a failed query
    /// leaves it false for the whole session.
    /// </summary>
    private static bool UsageStatisticsEnabled = false;
    private static bool DebugManualLoadAssemblyExc = false;
    private static bool ShowNagForChangeEventsFormat = true;
    private static bool ShowNagForAuditSystemState = true;
    /// <summary>
    /// True when any argument contains the mono-mode prefix. It selects collect behaviour in the
    /// health data provider, the configuration read, and the snapshot processor.
    /// </summary>
    private static bool CollectMode = false;
    /// <summary>
    /// When this and CollectMode are both set, Main fetches the AD root nodes before collecting.
    /// </summary>
    private static bool ShowSnapshotRecalculationNeededNag = false;
    private static bool SupportArgumentFound = false;
    /// <summary>
    /// Null unless fetched by GetAllADCollectorRootNodes; passed as is to the snapshot processor.
    /// </summary>
    private static string[] NodeRoots = null;

    internal static IDataPathResolver GetDataPathResolver() => _dataPathResolver;
    internal static void SetDataPathResolver(IDataPathResolver dataPathResolver) => _dataPathResolver = dataPathResolver;

    [STAThread]
    private static int Main(string[] args)
    {
        // Leaves a trace line on every normal process exit, including returns from the error
        // handlers below.
        AppDomain.CurrentDomain.ProcessExit += delegate
        {
            Trace.TraceInformation("Application exiting...");
        };

        bool debugLoadAssemblyManually;
        IHealthDataProvider healthDataProvider = null;
        ExclusiveAccess exclusiveGuard = null;
        try
        {
            // The two nags are shown by default and suppressed when their own argument is present,
            // for example passing the audit state argument turns off only the audit system state
            // nag.
            ShowNagForChangeEventsFormat = args == null || !args.Contains(ModeCommandLineArguments.ChangeEventsFormatArgument);
            ShowNagForAuditSystemState = args == null || !args.Contains(ModeCommandLineArguments.AuditStateArgument);
            debugLoadAssemblyManually = args?.Contains(ModeCommandLineArguments.LoadActiveViewsFromAssemblyFileDebugArg) == true;
            if (debugLoadAssemblyManually)
            {
                ShowNagForAuditSystemState = false;
                ShowNagForChangeEventsFormat = false;
            }
            // Unlike the exact Contains checks above, this and the next line match any argument
            // that merely contains the marker text.
            DebugManualLoadAssemblyExc = args != null && args.Any(a => a.Contains(ModeCommandLineArguments.LoadActiveViewsFromAssemblyFileUseCoreFactoriesDebugArg));
            CollectMode = args != null && args.Any(a => a.Contains(MonoModesFactory.MonoModeArgumentsPrefix));
            SupportArgumentFound = args != null && args.Contains(ModeCommandLineArguments.SupportArg);
            // Example: with a mono-mode argument and no CalculateChanges argument the nag is on;
            // the next line also turns it on whenever RecalcChange is present, even outside
            // collect mode.
            ShowSnapshotRecalculationNeededNag = CollectMode && (args == null || !args.Contains(ModeCommandLineArguments.CalculateChanges));
            ShowSnapshotRecalculationNeededNag |= (args != null && args.Contains(ModeCommandLineArguments.RecalcChange));
            // Must run before anything below, since it installs the data path resolver and
            // assembly resolution that later calls depend on. A missing agent file throws here and
            // ends up as a RuntimeError in the general handler.
            ProcessCmdLine(args, CollectMode);
            // The lock name is the concatenated argument list, so two runs with identical
            // arguments exclude each other while runs with different arguments do not.
            exclusiveGuard = new ExclusiveAccess(string.Join(string.Empty, args), CancellationToken.None, false);
            if (!exclusiveGuard.TryLock())
            {
                Trace.TraceInformation("ChangeProcessor: another instance running");
                return (int)CollectResult.Terminated;
            }

            var configServer = GetConfigServer();
            // A failed or unreadable license check ends the run with Ok rather than an error code.
            if (!CheckLicense(configServer))
            {
                return TraceAndReturnResult(CollectResult.Ok, @"The audited system will not be changed.");
            }

            var monoSnapshotFolderId = CmdLineParser.GetMapFolderId(args);
            // A GUID string is 36 characters long, so the current folder id is the first 36
            // characters and the outdated one starts at index 37, skipping one separator
            // character.
            var currentSnapshotFolder = monoSnapshotFolderId.Substring(0, Guid.Empty.ToString().Length);
            var outdatedSnapshotFolder = monoSnapshotFolderId.Substring(Guid.Empty.ToString().Length + 1);

            TaskInfo taskInfo = null;
            // The manager is disposed at the end of this block; only taskInfo and
            // healthDataProvider, set through out parameters, live on into PerformCollect.
            using (var configManager = new ConfigurationManager(configServer, GetDataPathResolver().ResolveDataPath(WellKnownDataPath.ShortTerm)))
            {
                if (!GetManagedObjectProviders(currentSnapshotFolder, configManager, CollectMode, out healthDataProvider))
                    return TraceAndReturnResult(CollectResult.RuntimeError, @"The audited system will not be changed.");

                // Not-found exceptions are rethrown from ReadConfiguration and reach the dedicated
                // handlers of Main; any other failure becomes false and a RuntimeError here.
                if (!ReadConfiguration(currentSnapshotFolder, outdatedSnapshotFolder, CollectMode, configManager, healthDataProvider, out taskInfo))
                    return TraceAndReturnResult(CollectResult.RuntimeError, @"The audited system will not be changed.");

                // Its boolean result is ignored; a failed send is only traced as a warning and the
                // run continues.
                ReadScopeItemMetaDataHighestSend(taskInfo, configManager);

                try
                {
                    // Each record is sent in its own try block, so one failed send is logged and
                    // the rest still go out; the outer handler catches failures outside a single
                    // send, such as enumerating the lists.
                    void withReporting(IEnumerable<AuditConfiguration.OmitRecord> omits, bool omitting)
                    {
                        foreach (var omit in omits)
                        {
                            try
                            {
                                configManager.TraceOmittedRecord(omit.MOGuid.ToString(), omit.ScopeItemId.ToString(), "all", null, omitting);
                            }
                            catch (Exception e)
                            {
                                Trace.TraceError("ChangeProcessor error when send audit omit to server. " + e.Message);
                            }
                        }
                    }

                    // Omitted records are reported with omitting set to true, then records that
                    // are no longer omitted with false.
                    withReporting(taskInfo.OmitRecords, true);
                    withReporting(taskInfo.DontOmitRecords, false);
                }
                catch (Exception exc)
                {
                    Trace.TraceError("ChangeProcessor: ERROR during reporting omits:" + exc.Message);
                }

                try
                {
                    UsageStatisticsEnabled = configManager.IsUsageStatisticsEnabled();
                }
                catch (Exception exc)
                {
                    Trace.TraceWarning(@"ChangeProcessor: an error occurred while retrieving info about usage statistics. The usage statistic data will not be collected for the current collection session. " + exc.Message);
                }
            }

            if (CollectMode && ShowSnapshotRecalculationNeededNag)
            {
                NodeRoots = GetAllADCollectorRootNodes(configServer);
            }

            // PerformCollect handles its own failures except ApiNotMatchingException, which
            // reaches the handler below and gives WrongAgent.
            var collectResult = PerformCollect(taskInfo, healthDataProvider);
            return TraceAndReturnResult(collectResult);
        }
        catch (ManagedObjectNotFoundException moNotFoundExc)
        {
            Trace.TraceWarning(string.Format(@"ChangeProcessor was stopped{0}: {1}", @" (No mo found)", moNotFoundExc));
            return TraceAndReturnResult(CollectResult.NoErrorButNotDone, "Audited system cannot be found. The audited system will not be changed.");
        }
        catch (AuditedSystemNotFoundException auditedSysNotFoundExc)
        {
            Trace.TraceWarning(string.Format(@"ChangeProcessor was stopped{0}: {1}", @" (No mo found)", auditedSysNotFoundExc));
            return TraceAndReturnResult(CollectResult.NoErrorButNotDone, "Audited system cannot be found. The audited system will not be changed.");
        }
        catch (ScopeItemNotFoundException scopeItemNotFoundExc)
        {
            Trace.TraceWarning(string.Format(@"ChangeProcessor was stopped{0}: {1}", @" (No mo found)", scopeItemNotFoundExc));
            // A missing scope item is also written to the health data as a critical error, while a
            // missing managed object or audited system is only traced.
            var msg = string.Format(AppStrings.CriticalError, scopeItemNotFoundExc.Message);
            if (healthDataProvider != null)
            {
                // The provider is null when the exception came before GetManagedObjectProviders
                // succeeded, so the other overload creates one itself.
                FatalError(msg, healthDataProvider, CollectMode);
            }
            else
            {
                FatalError(msg, CollectMode);
            }
            return TraceAndReturnResult(CollectResult.NoErrorButNotDone, "A scope item cannot be found. The audited system will not be changed.");
        }
        catch(ApiNotMatchingException apiNotMatchingEx)
        {
            Trace.TraceError(string.Format(@"ChangeProcessor was stopped{0}: {1}", @" (No mo found)", apiNotMatchingEx));
            return TraceAndReturnResult(CollectResult.WrongAgent);
        }
        catch (Exception exc)
        {
            var msg = string.Format(AppStrings.CriticalError, exc.Message);
            if (healthDataProvider != null)
            {
                FatalError(msg, healthDataProvider, CollectMode);
            }
            else
            {
                FatalError(msg, CollectMode);
            }
            return TraceAndReturnResult(CollectResult.RuntimeError, string.Format(@"ChangeProcessor was stopped with runtime problems: {0}", exc));
        }
        finally
        {
            // Releases the argument-keyed lock on every exit path, including early returns; it is
            // null only when failure happened before the lock was created.
            exclusiveGuard?.Dispose();
        }
    }

    private static IConfigServer GetConfigServer()
    {
        return ConfigServerFactory.GetInstance();
    }

    private static bool CheckLicense(IConfigServer configServer)
    {
        try
        {
            return new LicenseManager(configServer).CheckLicense();
        }
        catch (Exception exc)
        {
            // Any exception from the license check is traced and treated as no valid license.
            var msg = string.Format(@"ChangeProcessor error when send metadata highest to server{0}: {1}", AppCommon.LicenseString, exc);
            Trace.TraceError(msg);
            return false;
        }
    }

    private static bool GetManagedObjectProviders(string snapshotFolderName, ConfigurationManager configManager, bool hasCollectSwitch, out IHealthDataProvider healthDataProvider)
    {
        healthDataProvider = null;
        try
        {
            var folderName = configManager.GetManagedObjectName(snapshotFolderName);
            // Maps the snapshot folder id to a managed object name and builds the provider used
            // for all later health records of the session.
            healthDataProvider = AppCommon.GetHealthDataProvider(hasCollectSwitch, folderName);
            return true;
        }
        catch (Exception exc)
        {
            var msg = string.Format(AppStrings.CriticalErrorGetManagedObject, exc.Message);
            // Two fresh providers without a folder name receive the error and a warning naming the
            // snapshot folder; the out parameter stays null and false tells Main to return
            // RuntimeError.
            AppCommon.GetHealthDataProvider(hasCollectSwitch).AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(msg));
            var detail = string.Format(AppStrings.CriticalErrorMessagePartDetails, snapshotFolderName);
            AppCommon.GetHealthDataProvider(hasCollectSwitch).AppendRecord(EventsHelper.GetCommonWarningWithoutMo(detail));
        }
        return false;
    }

    private static bool ReadConfiguration(string currentSnapshotFolder, string outdatedSnapshotFolder, bool hasCollectSwitch, IConfigurationManager configManager, IHealthDataProvider healthDataProvider, out TaskInfo taskInfo)
    {
        taskInfo = null;
        try
        {
            taskInfo = configManager.GetConfiguration(currentSnapshotFolder, outdatedSnapshotFolder, hasCollectSwitch);
            return true;
        }
        catch (ManagedObjectNotFoundException)
        {
            throw;
        }
        catch (AuditedSystemNotFoundException)
        {
            throw;
        }
        catch (ScopeItemNotFoundException)
        {
            throw;
        }
        catch (Exception exc)
        {
            var msg = string.Format(AppStrings.CriticalError, exc.Message);
            Trace.TraceError(string.Format(@"Error ReadConfiguration{0}: {1}", @" (Main)", exc));
            // Uses a scope-targeted error event when a scope item name is available, otherwise an
            // event with no target.
            if (taskInfo != null && !string.IsNullOrEmpty(taskInfo.ScopeItemName))
            {
                healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(msg, taskInfo.ScopeItemName));
            }
            else
            {
                healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(msg));
            }
        }
        return false;
    }

    private static bool ReadScopeItemMetaDataHighestSend(TaskInfo taskInfo, ConfigurationManager configManager)
    {
        try
        {
            configManager.TraceScopeItem(taskInfo.ManagedObjectGuid, taskInfo.ScopeItemId, taskInfo.ScopeItemName);
            return true;
        }
        catch (Exception exc)
        {
            Trace.TraceWarning(string.Format(@"ChangeProcessor error when send metadata highest to server{0}: {1}", @" (Main)", exc));
        }
        return false;
    }

    private static string[] GetAllADCollectorRootNodes(IConfigServer configServer)
    {
        // A set, so the same audit item shared by several scope items is returned once.
        var rootPaths = new HashSet<string>();
        try
        {
            // Walks configuration root, then managed objects, then each one's audited systems, the
            // AD collector node and its scope items.
            using (var rootNode = configServer.RetrieveByPath(CommonConfigStorePaths.ConfigurationRootName))
            using (var moNode = rootNode?.GetChildByName(CommonConfigStorePaths.ManagedObjectsRootName))
            {
                foreach (var managedObjectNodeKvp in moNode?.ChildrenDict)
                {
                    var managedObjectNode = managedObjectNodeKvp.Value;
                    try
                    {
                        // CheckChildByName yields null when the child is absent, so managed
                        // objects without an AD collector add nothing.
                        using (var auditedSystems = managedObjectNode?.GetChildByName(CommonConfigStorePaths.AuditedSystemsRootName))
                        using (var adCollectorNode = auditedSystems?.CheckChildByName(CommonConfigStorePaths.ADACollectorGuid))
                        using (adCollectorNode?.CheckChildByName(CommonConfigStorePaths.AuditedSystemStateInTimeNodeName))
                        {
                            if (adCollectorNode != null)
                            {
                                var scopeItems = adCollectorNode.CheckChildByName(CommonConfigStorePaths.ScopeItemsRootName);
                                if (scopeItems != null)
                                {
                                    // Each scope item becomes a pair of its name and its audit
                                    // item attribute; the query is deferred, so it runs once for
                                    // the trace and again for the loop.
                                    var parents = scopeItems.ChildrenDict.Values.Select(n => (n.Name, n.GetAttributeString(CommonConfigStorePaths.ScopeItemAuditItemAttribute)));
                                    Trace.TraceInformation(@"AD scopes: " + parents.Aggregate(string.Empty, (s, t) => s + t.Item2 + @";"));
                                    foreach (var (_, parent) in parents)
                                    {
                                        rootPaths.Add(parent);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Each managed object node is disposed after its visit, whether or not
                        // reading it failed.
                        managedObjectNode?.Dispose();
                    }
                }
            }
        }
        catch (Exception exc)
        {
            // A failure is only traced as information; roots gathered before it are still
            // returned.
            Trace.TraceInformation(string.Format(@"Error ReadConfiguration{0}: {1}", @" GetAllADCollectorRootNodes", exc));
        }
        // Null rather than an empty array when nothing was found, matching the initial value of
        // NodeRoots.
        return rootPaths.Count == 0 ? null : rootPaths.ToArray();
    }

    private static CollectResult PerformCollect(TaskInfo taskInfo, IHealthDataProvider healthDataProvider)
    {
        var result = CollectResult.Ok;
        CancelChecker abortChecker = null;

        try
        {
            // Result flags are combined with bitwise OR, so a first run with no initial snapshot
            // is reported as newly registered alongside any later flags.
            if (!SnapshotHelper.InitialSnapshotExists(taskInfo.FolderName, taskInfo.SavePath))
                result |= CollectResult.MoNewlyRegistered;

            // WatchCancellation hands back the checker that is stopped in the finally block, so it
            // never outlives the collection.
            var collector = new SnapshotProcessor(taskInfo, healthDataProvider, AppCommon.WatchCancellation(true, out abortChecker));
            collector.PerformCollectSaveChanges(SupportArgumentFound, CollectMode,
                ShowNagForChangeEventsFormat, ShowNagForAuditSystemState, ShowSnapshotRecalculationNeededNag, UsageStatisticsEnabled, DebugManualLoadAssemblyExc, NodeRoots);


            LoggingHelper.TraceCollectionResult(healthDataProvider);
        }
        catch (ApiNotMatchingException)
        {
            throw;
        }
        catch (OperationCanceledException e)
        {
            // Cancellation is not an error: it adds Terminated and is traced with its stack.
            result |= CollectResult.Terminated;
            Trace.TraceInformation(@"ChangeProcessor was stopped by user (PerformCollect)" + e.StackTrace);
        }
        catch (Exception exc)
        {
            var msg = string.Format(AppStrings.CriticalErrorCollectChanges, exc.Message);
            // Other failures are recorded in the health data, so the GetCollectResult call below
            // can reflect them in the returned flags.
            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(msg));
            Trace.TraceError(string.Format(@"Error{0}: {1}", @" while collecting and saving changes (PerformCollect)", exc));
        }
        finally
        {
            abortChecker?.Stop();
        }

        // Runs after every handled path, so the result always includes what the health data
        // records, added to Ok, MoNewlyRegistered or Terminated.
        result |= LoggingHelper.GetCollectResult(healthDataProvider);
        return result;
    }

    private static bool FatalError(string message, bool recalcSnapshotAfterTermination)
    {
        try
        {
            // Used when no provider exists yet; it creates one with a fixed fatal-error prefix.
            AppCommon.GetHealthDataProvider(recalcSnapshotAfterTermination, @"A fatal error: ", null)
                .AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(message));
            return true;
        }
        catch (Exception exc)
        {
            // A failure to report the fatal error is only traced; false goes back to the caller,
            // where Main ignores it.
            Trace.TraceError(string.Format(@"Critical error: was interrupted{0}. {1}", @" during 'send fatal error'", exc));
        }
        return false;
    }

    private static bool FatalError(string message, IHealthDataProvider healthDataProvider, bool recalcSnapshotAfterTermination)
    {
        try
        {
            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(message));
            return true;
        }
        catch (Exception exc)
        {
            Trace.TraceError(string.Format(@"Critical error: was interrupted{0}. {1}", @" during 'send fatal error'", exc));
        }
        return false;
    }

    private static int TraceAndReturnResult(CollectResult collectResult, string additionalDetails = null)
    {
        // The enum value becomes the process exit code; the trace line shows both its detailed
        // text and the number.
        var code = (int) collectResult;
        if (string.IsNullOrEmpty(additionalDetails))
            Trace.TraceInformation(string.Format(@"Collect result: {0}({1})", collectResult.DetailedInfo(), code));
        else
            Trace.TraceInformation(string.Format(@"Collect result: {0}({1}). Result details: {2}", collectResult.DetailedInfo(), code, additionalDetails));

        return code;
    }

    private static void ProcessCmdLine(string[] args, bool hasCollectSwitch)
    {
        // Order matters: the resolver must exist before tracing resolves the log path, and
        // assembly resolution is hooked before any agent types are needed.
        SetDataPathResolver();
        ExecuteAssemblyResolveActions(args);
        InitTracing(args, hasCollectSwitch);
        TraceDiskEnvironmentInformation();
    }

    private static void SetDataPathResolver()
    {
        SetDataPathResolver(RegistryDataPathResolver.CreateInstance());
    }

    private static void InitTracing(string[] args, bool hasCollectSwitch)
    {
        try
        {
            var traceLogName = CmdLineParser.GetTraceLogName(args, hasCollectSwitch);
            // Logs go to a folder named after the product inside the logs data path.
            var logDataRoot = GetDataPathResolver().ResolveDataPath(WellKnownDataPath.Logs + @"\" + ProductInfo.Get().ProductName);
            TraceHelper.InitTracing(logDataRoot, traceLogName);
        }
        catch (Exception exc)
        {
            // Falls back to tracing with no log folder or name so the error can still be written,
            // then rethrows so Main ends the run with a RuntimeError.
            TraceHelper.InitTracing(null, null);
            Trace.TraceError(string.Format(@"Exception in InitTracing{0}: {1}", @" (Main)", exc));
            throw;
        }
        finally
        {
            // The arguments are traced whether or not the setup above succeeded.
            CmdLineParser.TraceArgs(args);
        }
    }

    private static void TraceDiskEnvironmentInformation()
    {
        try
        {
            // Each line is built and traced in turn; a failure stops the remaining lines but is
            // only logged and never ends the run.
            var mainVmaDataRoot = @"VMA data root path is - " + GetDataPathResolver().GetBaseDataPath() + @"\VMA\";
            Trace.TraceInformation(mainVmaDataRoot);
            var logsDataRoot = WellKnownDataPath.Logs + @" environment data path is - " + GetDataPathResolver().ResolveDataPath(WellKnownDataPath.Logs) + @"\VMA\";
            Trace.TraceInformation(logsDataRoot);
            var shortTermDataRoot = WellKnownDataPath.ShortTerm + @" environment data path is - " + GetDataPathResolver().ResolveDataPath(WellKnownDataPath.ShortTerm) + @"\VMA\";
            Trace.TraceInformation(shortTermDataRoot);
        }
        catch (Exception exc)
        {
            Trace.TraceError(string.Format(@"An error{0}:{1}{2}", @" during trace disk environment path information", Environment.NewLine, exc));
        }
    }

    private static void ExecuteAssemblyResolveActions(string[] args)
    {
        string agentFileName = null;
        string nativeDllFileName = null;
        // The API assemblies folder is taken from the arguments and resolved relative to the
        // directory of this executable.
        string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        var apiAssembliesDirName = CmdLineParser.GetApiAssembliesFolderName(args);
        var apiAssembliesPath = Path.Combine(dir, apiAssembliesDirName);
        agentFileName = Path.Combine(apiAssembliesPath, AgentFileName + AssemblyExtension);
        nativeDllFileName = Path.Combine(apiAssembliesPath, NativeAgentDllName + AssemblyExtension);

        // Both files are checked up front, so a missing one fails at start-up with the full path
        // rather than later inside the resolver.
        if (!File.Exists(agentFileName))
            throw new FileNotFoundException(@"ChangeProcessor cannot locate the required file" + agentFileName + @" for certain internal resources.");
        if (!File.Exists(nativeDllFileName))
            throw new FileNotFoundException(@"ChangeProcessor cannot locate the required file" + nativeDllFileName + @" for certain internal resources.");

        // Called when the runtime cannot find an assembly; the requested name is matched by
        // substring against both file names.
        AppDomain.CurrentDomain.AssemblyResolve += (_, eventArgs) =>
        {
            // The native name is checked first, so a request matching both names loads the native
            // file.
            if (eventArgs.Name.Contains(NativeAgentDllName))
                return Assembly.LoadFrom(nativeDllFileName);
            if (eventArgs.Name.Contains(AgentFileName))
                return Assembly.LoadFrom(agentFileName);
            // Returning null lets the runtime's normal load failure happen for every other
            // assembly.
            return null;
        };
    }
}

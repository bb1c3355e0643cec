/*
 * Runs one audit data collection pass against an Oracle instance as a standalone process and
 * reports the outcome through its exit code. It reads a binary node configuration, connects to the
 * instance, writes any audit settings errors, streams activity records into an output file, and
 * then stores checkpoints (last record time, session ids, cleanup events) for the next run.
 * Control runs from Main through the outer DoCollection into the inner DoCollection and
 * WriteOptionalOutput. A parent process can cancel the run through a shared event, which a pool
 * thread watches and turns into cancellation of the static token source. The collection loop
 * checks that token after each record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Ellavan.AuditCore;
using Ellavan.AuditCore.BinaryNode;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Knowledge;
using Ellavan.Cancellation.Settings;
using Ellavan.Common.DataPathResolver;
using Ellavan.Helpers;
using NLog;
using NLog.Targets;
using Enum = System.Enum;

namespace Ellavan.Cancellation
{
    /// <summary>
    /// Entry point class; the exit code is 0 on success, and fixed nonzero codes mark cancellation
    /// and failure.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Set in Main's finally block; it ends the watcher loop started by CheckParent so the pool
        /// thread stops polling.
        /// </summary>
        private static bool _isCompleted;
        /// <summary>
        /// Message written to the fail output for errors whose text contains "ORA-2"; Main replaces
        /// any "{login}" placeholder in it with the connecting user.
        /// </summary>
        private static string _failOutputPath = "";
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared between Main, which reads its token, and the watcher thread from CheckParent,
        /// which cancels it.
        /// </summary>
        private static readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Exit code returned for any exception other than cancellation.
        /// </summary>
        private static int GetExitCodeOnError()
        {
            return 31415;
        }

        /// <summary>
        /// Exit code returned when collection is cancelled, whether by exception or by a cancel
        /// noticed after collection.
        /// </summary>
        private static int GetExitCodeOnCancel()
        {
            return 27182;
        }

        static int Main(string[] args)
        {
            // Started before anything else so a parent cancel can be observed during configuration
            // and connection as well.
            CheckParent();
            CancellationToken cancellationToken = _tokenSource.Token;
            // Stays empty until the configuration is read, so failures inside CreateConfiguration
            // (for example, no args and no shared memory variable) are only logged and produce no
            // fail output file.
            var errorOutputPath = string.Empty;

            try
            {
                using (var configuration = CreateConfiguration(args))
                {
                    errorOutputPath = configuration.GetErrorOutputPath();

                    // Rejected up front; the ArgumentException lands in the general catch below,
                    // giving the error exit code and a fail output entry.
                    if (configuration.IsWalletConnection())
                    {
                        throw new ArgumentException("Oracle wallet connection cannot be used. Data collection configuration item should be changed.");
                    }
                    using (var credentials = configuration.GetCredentials())
                    {
                        _failOutputPath = _failOutputPath.Replace("{login}", credentials.User);
                        using (var actions = configuration.GetCollectedActions())
                        using (var usersOmitList = configuration.GetUsersOmitList())
                        using (var dbUsersOmitList = configuration.GetDbUsersOmitList())
                        {
                            // Redirects the file log into a per-instance folder before
                            // LoggingConfiguration, so that the debug dump lands in that folder.
                            ConfigureLoggerOutputPath(GetFolderName(configuration.GetOracleInstance()));
                            CheckEnvironment();
                            LoggingConfiguration(configuration, credentials, actions);

                            DoCollection(credentials, configuration, actions, usersOmitList, dbUsersOmitList, cancellationToken);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info("Data collection was cancelled.");
                // Raised by ThrowIfCancellationRequested in the record loop; WriteOptionalOutput
                // is skipped, so no checkpoints are updated for this run.
                return GetExitCodeOnCancel();
            }
            catch (Exception e)
            {
                _logger.Error($"Error during data collection: \n{e}");
                if (errorOutputPath.IsNullOrEmpty() == false)
                {
                    // Written only when the configuration supplied an error path; WriteFailOutput
                    // swallows its own failures, so the error exit code is still returned.
                    WriteFailOutput(errorOutputPath, e);
                }
                return GetExitCodeOnError();
            }
            finally
            {
                _logger.Info("Collector completed." + Environment.NewLine);
                _isCompleted = true;
            }

            // A cancel that arrives after the record loop finished still yields the cancel code,
            // even though the output and checkpoints were written.
            return cancellationToken.IsCancellationRequested ? GetExitCodeOnCancel() : 0;
        }

        /// <summary>
        /// Opens the connection, builds the audit objects and the query set for this instance, runs
        /// the record collection, and then records cleanup events while the connection is still
        /// open.
        /// </summary>
        private static void DoCollection(Credentials credentials, CollectionConfiguration configuration,
            ActionsToCollect actions, OmitList usersOmitList, OmitList dbUsersOmitList, CancellationToken cancellationToken)
        {
            List<OracleAuditObject> oracleAuditObjects; IOracleAuditSettingsManager auditSettingsManager;

            using (IConnectionHelper connectionHelper = new ConnectionHelper(credentials.User, credentials.Password, configuration.GetOracleInstance(), 60))
            {
                var oracleAuditObjectFactory = new OracleAuditObjectFactory(actions, configuration.GetOracleInstance(), connectionHelper.GetContainerName(), connectionHelper.GetInstanceName(), connectionHelper.IsCluster());
                // Materialized once because the same list feeds the settings manager, the query
                // builder and the data collector.
                oracleAuditObjects = oracleAuditObjectFactory.GetAuditObjects().ToList();

                var auditSettingsChecker = connectionHelper.GetAuditSettingsManager(oracleAuditObjects, configuration.GetAutoAuditCheckEnabled(), configuration.GetSuppressMissingAuditOptionErrors());
                auditSettingsManager = auditSettingsChecker;
                // Audit settings errors are written to their own file before any record is
                // collected.
                WriteAuditSettingsErrorsOutput(auditSettingsChecker, configuration.GetAuditSettingsErrorsOutputPath());

                IEnumerable<string> unifiedQueriesCollection = null;

                // Instances for which IsInstanceVersion12_2 is true get the 12.2 unified audit
                // query set; all others get the default unified set.
                if (connectionHelper.IsInstanceVersion12_2())
                {
                    unifiedQueriesCollection = configuration.GetUnifiedQueries(QueriesVersion.UnifiedAuditQuery_12_2);
                }
                else
                {
                    unifiedQueriesCollection = configuration.GetUnifiedQueries(QueriesVersion.UnifiedAuditQuery);
                }

                // The configured last record timestamp is converted to a UTC file time; the same
                // value bounds the queries and seeds the collector.
                long lastLRTimestamp = configuration.GetLastRecordTimeStamp().ToFileTimeUtc();

                var dataCollector = new DataCollector(configuration.GetOracleInstance(), connectionHelper,
                           new QueryBuilder(configuration.GetCommonQueries(), unifiedQueriesCollection, oracleAuditObjects, lastLRTimestamp),
                           lastLRTimestamp, configuration.GetSessionIds(), oracleAuditObjects)
                       {
                           IsResolveErrorCodesEnabled = configuration.GetCanResolveReturnCodes(),
                           IsTest = configuration.GetIsTest()
                       };
                // Runs the streaming loop; an exception here, including cancellation, skips the
                // cleanup event updates below.
                DoCollection(configuration, dataCollector, usersOmitList, dbUsersOmitList, cancellationToken);

                // Each cleanup event lookup is handed the value stored by the previous run, and
                // the result is written to the main output file.
                OutputFileNodeWriter.UpdateLastUnifiedCleanupEvent(
                    configuration.GetOutputPath(),
                    auditSettingsManager.GetLastUnifiedAuditCleanupEvent(configuration.GetLastUnifiedCleanupEvent()));
                OutputFileNodeWriter.UpdateLastOldCleanupEvent(
                    configuration.GetOutputPath(),
                    auditSettingsManager.GetLastOldAuditCleanupEvent(configuration.GetLastOldCleanupEvent()));
            }
        }

        /// <summary>
        /// Collects every error returned by CheckAudit into a separate node file, written in
        /// batches of 1000 nodes.
        /// </summary>
        private static void WriteAuditSettingsErrorsOutput(IOracleAuditSettingsManager auditSettingsManager, string outputPath)
        {
            using (var writer = new OutputFileNodeWriter(outputPath, 1000))
            {
                foreach (AuditSettingsError error in auditSettingsManager.CheckAudit())
                {
                    writer.AddNode(error.GetNode());
                    // Each error is disposed once its node has been added, so errors are not kept
                    // beyond the loop.
                    error.Dispose();
                }
            }
        }

        /// <summary>
        /// Streams records from the collector into the output file, converting each record to a
        /// node and disposing that node right after it is added.
        /// </summary>
        private static void DoCollection(CollectionConfiguration configuration, DataCollector dataCollector,
            OmitList usersOmitList, OmitList dbUsersOmitList, CancellationToken cancellationToken)
        {
            var outputPath = configuration.GetOutputPath();
            using (var writer = new OutputFileNodeWriter(outputPath, configuration.GetBatchCount()))
            {
                foreach (ActivityRecord record in dataCollector.CollectActivityRecords(usersOmitList, dbUsersOmitList))
                {
                    using (IACNode node = record.ConvertToNode())
                    {
                        writer.AddNode(node);
                    }
                    // Checked after the record is written, so a cancel keeps every record up to
                    // and including the current one in the writer before the exception leaves the
                    // using block.
                    cancellationToken.ThrowIfCancellationRequested();
                }
                _logger.Info($"Nodes processed {writer.GetProcessedNodeCount()}");
            }
            // Called only after the writer is disposed and the loop ran to the end, so checkpoints
            // are stored only for a completed pass.
            WriteOptionalOutput(configuration.GetOutputPath(), dataCollector);
        }

        /// <summary>
        /// Logs the collector's final position and stores it in the output file so that the next
        /// run continues from there.
        /// </summary>
        private static void WriteOptionalOutput(string outputPath, DataCollector dataCollector)
        {
            _logger.Info($"Last LR file time {dataCollector.LastRecordFileTime}");
            // The stored value is a UTC file time, so it is turned back into a DateTime with
            // FromFileTimeUtc for display.
            _logger.Info($"Last LR local time {DateTime.FromFileTimeUtc(dataCollector.LastRecordFileTime)}");
            _logger.Info($"Last session Id {dataCollector.CurrentSessionId}");
            _logger.Info($"Last Unified session Id {dataCollector.CurrentUnifiedSessionId}");
            OutputFileNodeWriter.UpdateLastRecordTime(outputPath, dataCollector.LastRecordFileTime);
            OutputFileNodeWriter.UpdateLastSessionId(outputPath, dataCollector.CurrentSessionId);
            OutputFileNodeWriter.UpdateLastUnifiedSessionId(outputPath, dataCollector.CurrentUnifiedSessionId);
        }

        /// <summary>
        /// Serializes one binary node with an error message to errorOutputPath, overwriting any
        /// existing file, and logs rather than rethrows any failure of its own.
        /// </summary>
        private static void WriteFailOutput(string errorOutputPath, Exception e)
        {
            try
            {
                using (var serializer = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Binary))
                using (IACNode node = ACNodeFactory.CreateNode())
                {
                    // Exceptions classed as warnings by ContainsWarningErrorCode get the fixed
                    // warning text instead of their own message.
                    if (ContainsWarningErrorCode(e))
                    {
                        node.SetAttribute(KnownBinaryNodeProperties.ErrorMsg, ErrorMessagesConstants.COLLECTION_WARNING_MESSAGE);
                    }
                    else
                    {
                        // Any other message containing "ORA-2" is replaced by the prepared
                        // _failOutputPath text.
                        if (e.Message.Contains("ORA-2"))
                        {
                            node.SetAttribute(KnownBinaryNodeProperties.ErrorMsg, _failOutputPath);
                        }
                        else
                        {
                            // All remaining errors keep their own text plus one level of inner
                            // message.
                            node.SetAttribute(KnownBinaryNodeProperties.ErrorMsg, GetErrorMessageWithInnerException(e));
                        }
                    }

                    using (var writer = new BinaryWriter(File.Open(errorOutputPath, FileMode.Create)))
                    {
                        writer.Write(serializer.Serialize(node, NodeSerializationOpts.Default, true).GetData());
                    }
                }

            }
            catch (Exception exception)
            {
                _logger.Error($"Error during writing fail output: {exception}");
            }

        }

        /// <summary>
        /// True only when the message contains "SQLstate=HY000" and the HResult matches one of the
        /// listed load failure cases. For example, that message with FILE_NOT_FOUND gives true, but
        /// the same message with DLL_NOT_FOUND and no inner exception gives false.
        /// </summary>
        private static bool ContainsWarningErrorCode(Exception e)
        {
            bool warningErrorCode = e.Message.Contains("SQLstate=HY000");
            bool firstCheck = e.HResult.Equals(HResultCodes.FILE_NOT_FOUND) ||
                              e.HResult.Equals(HResultCodes.ASSEMBLE_VERSION_ERROR);
            // DLL_NOT_FOUND counts only when the inner exception carries UNABLE_TO_DLL.
            bool secondCheck = e.HResult.Equals(HResultCodes.DLL_NOT_FOUND) &&
                               e.InnerException != null && e.InnerException.HResult.Equals(HResultCodes.UNABLE_TO_DLL);

            return warningErrorCode && (firstCheck || secondCheck);
        }
        
        /// <summary>
        /// Goes only one level deep. For example, an outer "A" wrapping "B", which itself wraps
        /// "C", yields "A", a newline, then "B".
        /// </summary>
        private static string GetErrorMessageWithInnerException(Exception e)
        {
            Exception inner = e.InnerException;

            return inner != null ? e.Message + Environment.NewLine + inner.Message : e.Message;
        }

        /// <summary>
        /// If the parent passed an event handle through the environment, it starts a pool thread
        /// that cancels the run once the parent signals that event.
        /// </summary>
        private static void CheckParent()
        {
            var handleVal = Environment.GetEnvironmentVariable("ELLAVAN_FILECRAWLER_SHARED_EVENT");
            if (handleVal != null)
            {
                // The variable holds the handle as a decimal number; a non-numeric value makes
                // Convert.ToInt64 throw before Main's try block.
                var waitHandle = SharedEventHelper.GetEvent(Convert.ToInt64(handleVal));
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    while (!_isCompleted)
                    {
                        // Waits in one-second slices so that the loop re-reads _isCompleted and
                        // exits within about a second after Main finishes.
                        if(waitHandle.WaitOne(1000))
                        {
                            _tokenSource.Cancel();
                            return;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Drops every character that is not allowed in a file name, e.g. "host:1521/orcl" becomes
        /// "host1521orcl" on Windows, so that the instance name can serve as a log folder.
        /// </summary>
        private static string GetFolderName(string instanceName)
        {
            var sb = new StringBuilder();

            foreach (char c in instanceName)
            {
                if (!Path.GetInvalidFileNameChars().Contains(c))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the full effective configuration to the debug log: paths, login, checkpoints,
        /// flags, queries, collected action switches, sensitive objects and both omit lists.
        /// </summary>
        private static void LoggingConfiguration(CollectionConfiguration configuration, Credentials credentials, ActionsToCollect actions)
        {
            _logger.Debug("Oracle version: " + configuration.GetOracleInstance());
            _logger.Debug("OutputPath: " + configuration.GetOutputPath());
            _logger.Debug("ErrorOutputPath: " + configuration.GetErrorOutputPath());
            _logger.Debug("ErrorOutputPath: " + configuration.GetAuditSettingsErrorsOutputPath());
            _logger.Debug("Login: " + credentials.User);
            _logger.Debug($"LastRecord: {configuration.GetLastRecordTimeStamp()}");
            var sessionIds = configuration.GetSessionIds();
            _logger.Debug($"LastSessionId: {sessionIds.GetLast()}");
            _logger.Debug($"LastUnifiedSessionId: {sessionIds.GetLastUnified()}");
            _logger.Debug($"OciSessionId: {sessionIds.GetOci()}");
            _logger.Debug($"LastUnifiedCleanupEvent: {configuration.GetLastUnifiedCleanupEvent()}");
            _logger.Debug($"LastOldCleanupEvent: {configuration.GetLastOldCleanupEvent()}");
            _logger.Debug($"IsTest: {configuration.GetIsTest()}");
            _logger.Debug($"CanResolveReturnCodes: {configuration.GetCanResolveReturnCodes()}");
            _logger.Debug($"AutoAuditCheckEnabled: {configuration.GetAutoAuditCheckEnabled()}");
            _logger.Debug($"BatchCount: {configuration.GetBatchCount()}");
            _logger.Debug($"QueriesVersion: {configuration.GetQueriesVersion()}");
            _logger.Debug("CommonQueries:");

            foreach (var commonQuery in configuration.GetCommonQueries())
            {
                _logger.Debug(commonQuery);
            }

            _logger.Debug("UnifiedQueries default:");

            // Logs the 12.2 unified query set.
            foreach (var unifiedQuery in configuration.GetUnifiedQueries(QueriesVersion.UnifiedAuditQuery_12_2))
            {
                _logger.Debug(unifiedQuery);
            }

            _logger.Debug("UnifiedQuery12_2 default:");

            // Logs the default unified query set.
            foreach (var unifiedQuery in configuration.GetUnifiedQueries(QueriesVersion.UnifiedAuditQuery))
            {
                _logger.Debug(unifiedQuery);
            }

            _logger.Debug($"SuccessfulLogons: {actions.GetSuccessfulLogons()}");
            _logger.Debug($"FailedLogons: {actions.GetFailedLogons()}");
            _logger.Debug($"Logoffs: {actions.GetLogoffs()}");
            _logger.Debug($"Tables: {actions.GetTables()}");
            _logger.Debug($"Users: {actions.GetUsers()}");
            _logger.Debug($"Views: {actions.GetViews()}");
            _logger.Debug($"MaterializedViews: {actions.GetMaterializedViews()}");
            _logger.Debug($"Directories: {actions.GetDirectories()}");
            _logger.Debug($"Profiles: {actions.GetProfiles()}");
            _logger.Debug($"ExecutableObjects: {actions.GetExecutableObjects()}");
            _logger.Debug($"Roles: {actions.GetRoles()}");
            _logger.Debug($"Triggers: {actions.GetTriggers()}");
            _logger.Debug($"SystemAudit: {actions.GetSystemAudit()}");
            _logger.Debug($"Privileges: {actions.GetPrivileges()}");
            _logger.Debug($"PluggableDatabase: {actions.GetPluggableDatabase()}");
            _logger.Debug($"RMAN: {actions.GetRMAN()}");
            _logger.Debug($"Datapump: {actions.GetDatapump()}");
            _logger.Debug($"DirectPathApi: {actions.GetDirectPathApi()}");
            _logger.Debug($"FlashbackArchive: {actions.GetFlashbackArchive()}");
            _logger.Debug($"MandatoryAudit: {actions.GetMandatoryAudit()}");
            _logger.Debug($"SysdbaAudit: {actions.GetSysdbaAudit()}");
            // Disposed at the end of this block, since it is obtained only for logging.
            using (var sensitiveDataConfiguration = actions.GetSensitiveDataConfiguration())
            {
                _logger.Debug("Sensitive Data Objects:");
                foreach (SensitiveDataObject sensitiveObject in sensitiveDataConfiguration.GetSensitiveDataObjects())
                {
                    _logger.Debug("User - " + sensitiveObject.Schema + ", " + "Name - " + sensitiveObject.Name + " " + Environment.NewLine
                                + $"Reads - {sensitiveObject.Reads}, Modifies - {sensitiveObject.Modifies}{Environment.NewLine}"
                                + $"Failed Reads - {sensitiveObject.FailedReads}, Failed Modifies - {sensitiveObject.FailedModifies}");
                }
            }
            _logger.Debug("UserOmitList");
            _logger.Debug("Include List:");
            // Fetches its own omit list for logging and disposes it here; DoCollection uses the
            // separate instance that Main opened.
            using (OmitList users = configuration.GetUsersOmitList())
            {
                foreach (var login in users.IncludeList())
                {
                    _logger.Debug(login);
                }
                _logger.Debug("Exclude List:");
                foreach (var login in users.ExcludeList())
                {
                    _logger.Debug(login);
                }
            }
            _logger.Debug("DbUserOmitList");
            _logger.Debug("Include List:");
            using (OmitList dbUsers = configuration.GetDbUsersOmitList())
            {
                foreach (var login in dbUsers.IncludeList())
                {
                    _logger.Debug(login);
                }
                _logger.Debug("Exclude List:");
                foreach (var login in dbUsers.ExcludeList())
                {
                    _logger.Debug(login);
                }
            }
        }

        /// <summary>
        /// Shared memory takes precedence: when its handle variable is set, args are ignored;
        /// otherwise args[0] must be the path of a binary configuration file.
        /// </summary>
        private static CollectionConfiguration CreateConfiguration(IList<string> args)
        {
            var handleVal = Environment.GetEnvironmentVariable("ELLAVAN_CONFIG_SHM");
            if (handleVal != null)
            {
                return new CollectionConfiguration(MemoryMappedFileHelper.ReadNode(Convert.ToInt64(handleVal)));
            }
            
            return new CollectionConfiguration(ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Binary).DeserializeNode(File.ReadAllBytes(args[0]), NodeDeSerializationOpts.Default));
        }

        /// <summary>
        /// Configurates specific logging folder and assemble version number
        /// </summary>
        private static void ConfigureLoggerOutputPath(string instanceName)
        {
            // Only a file target named "logfile" is redirected; without one, logging keeps its
            // configured paths, but the version line is still written.
            if (LogManager.Configuration.FindTargetByName("logfile") is FileTarget logTargetConfig)
            {
                var dataFolder = GetDataPathResolver().ResolveDataPath(WellKnownDataPath.Logs + "\\Oracle\\" + instanceName);
                logTargetConfig.FileName = Path.Combine(dataFolder, "logs.log");
                // "{#}" is NLog's archive number placeholder, so archives sit next to logs.log in
                // the same instance folder.
                logTargetConfig.ArchiveFileName = Path.Combine(dataFolder, "logs.{#}.log");
            }
            //Chech the assembly version
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            _logger.Info("Assembly version: " + version);
        }

        /// <summary>
        /// Falls back to the default resolver when creating the registry based one throws, so that
        /// logging setup does not abort the run.
        /// </summary>
        private static IDataPathResolver GetDataPathResolver()
        {
            try
            {
                return RegistryDataPathResolver.CreateInstance();
            }
            catch (Exception)
            {
                return DefaultDataPathResolver.Instance;
            }
        }

        /// <summary>
        /// Copies the installation path from the local machine registry into this process's
        /// InstallationPath environment variable for later readers in the same process.
        /// </summary>
        private static void CheckEnvironment()
        {
            // A missing key or value gives null through the null-conditional operator rather than
            // an exception.
            var output = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Ellavan\\Ellavan Activity Monitor (Server Mode)")?.GetValue("InstallationPath");
            
            Environment.SetEnvironmentVariable("InstallationPath", $"{output}");
            
            _logger.Debug("InstallationPath: " + Environment.GetEnvironmentVariable("InstallationPath"));
        }
    }
}

/*
 * Provides shared plumbing for the audit runner's workflows. It reports collector errors to the
 * logger and, when a health log is given, to that log. It builds workflow objects whose
 * collectors, storage managers and database sessions work in per-item folders under the monitoring
 * plan's working folder. It also keeps the last completion code in a small text file. The
 * file-backed code accumulates: each SetCompletionResult ORs its value with the stored one, and
 * only DeleteCompletionResult starts it over.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Text;
using Ellavan.O365.Teams.Collector;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Collector.AzureAD;
using Ellavan.O365.Teams.Collector.SPO;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Licenses;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Properties;
using Ellavan.O365.Teams.Common.Status;
using Ellavan.O365.Teams.Common.Storages;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.SIT.Management;
using Ellavan.O365.Teams.SIT.Status;
using Ellavan.O365.Teams.Snapshots;
using Ellavan.O365.Teams.Snapshots.AzureAD;
using Ellavan.O365.Teams.Snapshots.AzureAD.Model;
using Ellavan.O365.Teams.Snapshots.Sessions;
using Ellavan.O365.Teams.Snapshots.SharePointOnline;
using Ellavan.O365.Teams.Snapshots.SharePointOnline.Model;

namespace Ellavan.O365.Teams.AuditRunner.Workflows
{
    public static class WorkflowHelper
    {
        /// <summary>
        /// Bit flags: All equals AzureAD | SPO (0x01 | 0x02 = 0x03), so the factory tests each flag
        /// with a bitwise AND and can tell a single-set run from a full run by comparing with All.
        /// </summary>
        [Flags]
        public enum COLLECTORS_SET
        {
            AzureAD  = 0x01,
            SPO = 0x02,
            All = 0x03
        };

        //==================================================================================================================
        // Helper methods

        public static string LoggerNameAppendix(AuditTaskType taskType)
        {
            return String.Empty;
        }

        /// <summary>
        /// Always logs the exception. Because of the null-conditional call, the event delegate is
        /// not invoked at all when healthLog is null. A null message is passed to it as an empty
        /// string.
        /// </summary>
        public static void NotifyCommonError(TeamsCollectorException ex, Func<string, EventInfo> eventInfoDelegate, IHealthLog healthLog)
        {
            Logger.Error("Collector returned abnormal completion code", ex);
            healthLog?.WriteEvent(eventInfoDelegate(ex.Message ?? string.Empty));
    }

    /// <summary>
    /// The health log text is the UnexpectedError resource filled with "type: message". For
    /// example, an InvalidOperationException with message "x" gives
    /// "System.InvalidOperationException: x". As above, the delegate runs only when healthLog is
    /// non-null.
    /// </summary>
    public static void NotifyUnexpectedError(Exception ex, Func<string, EventInfo> eventInfoDelegate, IHealthLog healthLog)
        {
            Logger.Error("Abortion", ex);
            healthLog?.WriteEvent(eventInfoDelegate(Ellavan.O365.Teams.Common.Properties.Resources.UnexpectedError.AsFormat(string.Format("{0}: {1}", ex.GetType(), ex.Message))));
        }

        /// <summary>
        /// Only HandledTeamsCollectorException triggers cleanup; any other exception from Validate
        /// propagates with collectors untouched. The bare throw keeps the original stack trace. If
        /// one CleanUp throws, the remaining collectors are skipped and that exception replaces the
        /// original.
        /// </summary>
        public static void RunCheck(IItemValidator validator, ICommonCollector[] collectors)
        {
            try
            {
                validator.Validate();
            }
            catch (HandledTeamsCollectorException)
            {
                foreach (var collector in collectors)
                {
                    collector.CleanUp();
                }
                throw;
            }
    }

        /// <summary>
        /// Health log that forwards each event to the logger at info level. It keeps no counters,
        /// so its summary reports zero for every EventLevel value.
        /// </summary>
        internal sealed class LoggingHealthLog : IHealthLog
        {
            public void WriteEvent(EventInfo eventInfo)
            {
                Logger.Info(string.Format("{0}", eventInfo));
            }

            public IReadOnlyDictionary<EventLevel, uint> GetLoggedEventsSummary()
            {
                return Enum.GetValues(typeof(EventLevel)).Cast<EventLevel>()
                    .ToDictionary(level => level, level => 0u);
            }
        }

        /// <summary>
        /// Impersonator that runs the action directly under the current identity. It is chosen when
        /// the database uses SQL authentication, because the credentials then travel in the
        /// connection string.
        /// </summary>
        private sealed class NoOpImpersonator : IImpersonator, IDisposable
        {
            public void Dispose()
            {
            }

            public void Impersonate(Action action)
            {
                action();
            }
        }

        //==================================================================================================================
        // Factory

        public static class Factory
        {
            /// <summary>
            /// For each item, the collector factory creates an SPO collector and an AzureAD
            /// collector. The SPO collector writes to working/BaseData/itemId/SPOData, and the
            /// AzureAD collector writes to the item folder itself. The AzureAD collector's lookup
            /// returns null when ReadStatus returns null. Both storage-manager factories resolve to
            /// the same snapshots/itemId folder.
            /// </summary>
            public static CollectAndSendToAuditCoreWorkflow CreateCollectAndSendToAuditCoreWorkflow(IStatusManager azureADStatusManager, Action<string, CompletionCode> azureADStatusWriter, IStatusManager spoStatusManager, AuditArchiveSettings auditArchiveSettings)
            {
                string executionDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                return new CollectAndSendToAuditCoreWorkflow(collectorContext =>
                    new ICollector[]
                    {
                        new SPOCollector(collectorContext, spoStatusManager, Path.Combine(collectorContext.MonitoringPlanWorkingFolder, CommonConfig.BaseDataDirName, collectorContext.ScopeItem.ItemId, CommonConfig.SPODataDirName)),
                        new AzureADCollector(collectorContext, itemId => azureADStatusManager
                            .ReadStatus()?.GetCompletionCode(itemId)
                        , azureADStatusWriter, Path.Combine(collectorContext.MonitoringPlanWorkingFolder, CommonConfig.BaseDataDirName, collectorContext.ScopeItem.ItemId)),
                    }
                    , singleItemCollectorContext => new NodeStorageManager(Path.Combine(singleItemCollectorContext.MonitoringPlanWorkingFolder, CommonConfig.BaseSnapshotsDirName, singleItemCollectorContext.ScopeItem.ItemId))
                    , singleItemCollectorContext => new NodeStorageManager(Path.Combine(singleItemCollectorContext.MonitoringPlanWorkingFolder, CommonConfig.BaseSnapshotsDirName, singleItemCollectorContext.ScopeItem.ItemId))
                    , auditArchiveSettings
                );
            }

            /// <summary>
            /// Creates one storage manager per scope item, each over that item's snapshots folder,
            /// so the email workflow can read every item's snapshots.
            /// </summary>
            public static SendSummaryEmailWorkflow CreateSendSummaryEmailWorkflow(SummaryNotification notificationSettings, License license, CompletionCode dataCollectCompletionCode)
            {
                return new SendSummaryEmailWorkflow(context => context.ScopeItems
                        .Select(item => new NodeStorageManager(Path.Combine(context.MonitoringPlanWorkingFolder, CommonConfig.BaseSnapshotsDirName, item.ItemId))).ToList<INodeStorageManager>(),
                    notificationSettings, license, dataCollectCompletionCode);
            }

            /// <summary>
            /// Builds only the collectors whose flag is set, so a value of zero yields an empty
            /// array. The last AzureAD constructor argument is true whenever only one collector set
            /// was requested.
            /// </summary>
            public static CollectSitWorkflow CreateCollectSitWorkflow(ItemChangedDetector itemChangedDetector, COLLECTORS_SET collectorsToRun)
            {
                return new CollectSitWorkflow(itemChangedDetector, singleItemCollectorContext =>
                {
                    List<ISitCollector> collectors = new List<ISitCollector>();
                    if ((collectorsToRun & COLLECTORS_SET.AzureAD) == COLLECTORS_SET.AzureAD)
                    {
                        collectors.Add(new AzureADSitCollectorWithLicenseCounters(singleItemCollectorContext,
                            Path.Combine(singleItemCollectorContext.MonitoringPlanWorkingFolder,
                                CommonConfig.BaseSnapshotsDirName, singleItemCollectorContext.ScopeItem.ItemId,
                                CommonConfig.AzureADDataDirName),
                            (session, snapshot, healthLog) =>
                            {
                                // Each collected AzureAD snapshot is written through a writer
                                // bound to the session that produced it.
                                var storage = new AzureADSnapshotWriter(session);
                                storage.Store(snapshot);
                            },
                            false, collectorsToRun != COLLECTORS_SET.All
                        ));
                    }

                    if ((collectorsToRun & COLLECTORS_SET.SPO) == COLLECTORS_SET.SPO)
                    {
                        // The SPO collector is given the AzureAD snapshot folder as well as its
                        // own SPO folder under snapshots/itemId.
                        collectors.Add(new SPOSitCollector(singleItemCollectorContext,
                            Path.Combine(singleItemCollectorContext.MonitoringPlanWorkingFolder,
                                CommonConfig.BaseSnapshotsDirName, singleItemCollectorContext.ScopeItem.ItemId,
                                CommonConfig.AzureADDataDirName),
                            Path.Combine(singleItemCollectorContext.MonitoringPlanWorkingFolder,
                                CommonConfig.BaseSnapshotsDirName, singleItemCollectorContext.ScopeItem.ItemId,
                                CommonConfig.SPODataDirName)));
                    }

                    return collectors.ToArray();
                });
            }

            /// <summary>
            /// Always builds only the AzureAD collector, whatever collectorsToRun holds; that value
            /// only decides the last argument. The collector works under the BaseData folder
            /// instead of snapshots, its store delegate discards snapshots, and it receives true
            /// where the SIT workflow passes false.
            /// </summary>
            public static CollectSitWorkflow CreateCollectSitForLicenseCountersWorkflow(ItemChangedDetector itemChangedDetector, COLLECTORS_SET collectorsToRun)
            {
                return new CollectSitWorkflow(itemChangedDetector, singleItemCollectorContext =>
                {
                    return new ISitCollector[]{
                        new AzureADSitCollectorWithLicenseCounters(singleItemCollectorContext,
                            Path.Combine(singleItemCollectorContext.MonitoringPlanWorkingFolder,
                                CommonConfig.BaseDataDirName, singleItemCollectorContext.ScopeItem.ItemId,
                                CommonConfig.AzureADDataDirName),
                            (session, snapshot, healthLog) =>
                            {
                                // do nothing
                            }, true, collectorsToRun != COLLECTORS_SET.All
                        ),
                    };
                });
            }

            /// <summary>
            /// A single impersonator and a single connection string are created here and shared by
            /// every session manager the workflow creates.
            /// </summary>
            public static SitUploaderWorkflow CreateSitUploaderWorkflow(IConfigServer configServer, MonitoringPlan plan)
            {
                // read settings
                ReportingSettings settings = plan.ReportSettings;
                string planId = plan.PlanId;

                // Runs first, so that a missing value fails with a named configuration error
                // before ReadDbSettings or ConvertToPlainText receive null.
                CheckDbSettings(planId, settings);

                var cnStr = ReadDbSettings(settings.SqlServerInstance, settings.Database, settings.WindowsAuthentication,
                    settings.UserName, settings.Password);

                // Under Windows authentication, the configured user name and password are used to
                // impersonate that account. Otherwise the no-op impersonator is used and the
                // credentials go into the connection string.
                var impersonator = settings.WindowsAuthentication
                    ? new Impersonator(settings.UserName, SecureHelper.ConvertToPlainText(settings.Password))
                    : (IImpersonator)new NoOpImpersonator();

                return new SitUploaderWorkflow(allItemsCollectorContext => new DbSessionManager(cnStr, allItemsCollectorContext.MonitoringPlanName,
                        Guid.Parse(allItemsCollectorContext.MonitoringPlanId), impersonator),
                    (session, healthLog) => new AzureADSnapshotStorage(session, healthLog),
                    session => new SPOSnapshotStorage(session),
                    allItemsCollectorContext => new SitSessionsStorage(allItemsCollectorContext.MonitoringPlanWorkingFolder),
                    new SitStatusManager(configServer, plan.PlanId));
            }

            /// <summary>
            /// Builds the SQL connection string. Integrated security follows the
            /// windowsAuthentication flag, and user ID and password are set only for SQL
            /// authentication, with the SecureString converted to plain text.
            /// </summary>
            private static string ReadDbSettings(string serverInstance, string database, bool windowsAuthentication, string userName, SecureString password)
            {
                var cb = new SqlConnectionStringBuilder
                {
                    DataSource = serverInstance,
                    InitialCatalog = database,
                    IntegratedSecurity = windowsAuthentication,
                    ApplicationName = "Ellavan Office365 Teams Auditing - SIT module"
                };
                if (!windowsAuthentication)
                {
                    cb.UserID = userName;
                    cb.Password = SecureHelper.ConvertToPlainText(password);
                }
                return cb.ConnectionString;
            }

            /// <summary>
            /// All four values are required even under Windows authentication, because the user
            /// name and password then feed the impersonator. Only null is rejected; empty strings
            /// pass.
            /// </summary>
            private static void CheckDbSettings(string planId, ReportingSettings settings)
            {
                var sb = new StringBuilder();
                if (settings.SqlServerInstance == null)
                {
                    // Every missing name is appended with a leading ", ", and the first two
                    // characters are trimmed later.
                    sb.Append(", SqlServerInstance");
                }
                if (settings.Database == null)
                {
                    sb.Append(", Database");
                }
                if (settings.UserName == null)
                {
                    sb.Append(", UserName");
                }
                if (settings.Password == null)
                {
                    sb.Append(", Password");
                }
                if (sb.Length > 0)
                {
                    // Example: if Database and Password are null, the builder holds ", Database,
                    // Password". After the trim and the insert, the message reads "Db Settings
                    // missing: Database, Password".
                    sb.Remove(0, 2);
                    sb.Insert(0, "Db Settings missing: ");
                    throw new ConfigurationReadException(sb.ToString(), planId);
                }
            }
        }

        /// <summary>
        /// Stores integer value that indicates if process is completed successfully
        /// </summary>
        public static class ResultsKeeper
        {
            /// <summary>
            /// Reads LastResult.txt from the working folder and parses its trimmed text with
            /// Enum.Parse. Enum.Parse accepts both names and the numeric form that
            /// SetCompletionResult writes. The initial zero is always overwritten by whatever
            /// SafeReadTextFile returns.
            /// </summary>
            public static CompletionCode GetCompletionResult(string workingFolder, bool complainIfNotFound)
            {
                CompletionCode result = (CompletionCode) 0;
                var stateFileName = Path.Combine(workingFolder, "LastResult.txt");

                var readResult = FileUtil.SafeReadTextFile(stateFileName, text => (CompletionCode) Enum.Parse(typeof (CompletionCode), text == null ? null : text.Trim()), "CompletionCode", complainIfNotFound);
                result = readResult;
                Logger.Info($"Last completion code {result} is assumed");

                return result;
            }

            public static void SetCompletionResult(string workingFolder, CompletionCode completionResult)
            {
                // ORs in the stored code so that bits set by earlier steps persist. For example, a
                // stored 1 combined with a new 2 is written as "3". The read passes false for
                // complainIfNotFound because the first call finds no file.
                completionResult |= GetCompletionResult(workingFolder, false);

                Logger.Info($"Current completion code is {completionResult}");

                string stateFileName = Path.Combine(workingFolder, "LastResult.txt");
                // Stores the integer value rather than the name; GetCompletionResult parses either
                // form back.
                FileUtil.SafeWriteFile(stateFileName, ((int) completionResult).ToString(), "Current CompletionCode");
            }

            public static void DeleteCompletionResult(string workingFolder)
            {
                Logger.Info("Delete Collector result");

                string stateFileName = Path.Combine(workingFolder, "LastResult.txt");
                // Removing the file means the next SetCompletionResult starts from the new code
                // alone instead of merging with old bits.
                FileUtil.SafeDeleteFile(stateFileName, null);
            }
        }
    }
}

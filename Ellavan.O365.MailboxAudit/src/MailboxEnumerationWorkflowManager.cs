/*
 * Builds the workflow that enumerates mailboxes and stores the result as a permissions snapshot.
 * It can also collect mailbox usage statistics and send them. CreateWorkflow prepares the snapshot
 * paths, loads the collection settings and decides whether statistics are due, then adds up to two
 * work items. The first opens a PowerShell connection and runs PerformOperations: unified groups
 * are enumerated and saved first, then regular mailboxes are passed to the license counter, the
 * optional statistics operation and the mailbox saver. The locals sendStatistics and
 * statisticsConsumer are captured by both work-item lambdas, so a statistics failure during
 * enumeration silences the later sender.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Services.UsageStatistics;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Powershell;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.Settings;
using Ellavan.O365.ExchangeOnline.StateInTime;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;
using Ellavan.O365.MailboxAudit.Parsers;
using Ellavan.O365.MailboxAudit.Resources;
using Ellavan.O365.MailboxAudit.SecurityDescriptor;
using Ellavan.O365.MailboxAudit.Sid;
using Ellavan.O365.MailboxAuditLog;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Parsers;
using Ellavan.O365.MailboxPermissions.PowerShell.Commands;
using Ellavan.O365.MailboxPermissions.Repository;

namespace Ellavan.O365.MailboxAudit
{
    internal partial class MailboxEnumerationWorkflowManager
    {
        /// <summary>
        /// Filled by TryLoad in CreateWorkflow and read by PerformOperations and FillUnifiedGroups,
        /// so CreateWorkflow must run before either of them.
        /// </summary>
        private PermissionCollectionSettings mPermissionCollectionSettings;

        /// <summary>
        /// Returns the workflow without running anything; no connection is opened until the
        /// enumeration work item executes.
        /// </summary>
        public IWorkflow CreateWorkflow(NombaOnlineSettings settings,
            DateTime collectDataTime, ILogger logger)
        {
            var workflow = new Workflow(true);
            var repositoryPathManager = new RepositoryPathManager(settings.ScopeSettings.Id,
                settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            var pathManager = new PermissionsSnapshotPathManager(
                repositoryPathManager.GetMailboxPermissionsItemPath(), collectDataTime);
            // The result of TryLoad is ignored; whatever it leaves in
            // mPermissionCollectionSettings is what the saver operations later read.
            new PermissionCollectionSettingsManager(repositoryPathManager.GetMailboxPermissionsPath())
                .TryLoad(out mPermissionCollectionSettings);

            // These three locals are captured by the lambdas below; changes made to them while the
            // workflow runs are seen by both work items.
            var sendStatistics = false;
            IStatisticConsumer statisticsConsumer = null;
            StatisticsSenderScheduleHelper lastSendTimeManager = null;
            try
            {
                // Statistics are due only when three checks pass: usage statistics are enabled
                // globally, snapshot mailbox statistics are enabled, and NeedToSendStatistic
                // agrees for the configured interval in days. Only then is a consumer created.
                if (settings.CommonSettings.UsageStatisticsSettings.Enabled)
                {
                    var exchangeOnlineStatisticSettings = ExchangeOnlineStatisticSettingsManager.GetSettings(
                            settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                    if (exchangeOnlineStatisticSettings.SnapshotMailboxStatisticEnable)
                    {
                        lastSendTimeManager = new StatisticsSenderScheduleHelper(pathManager.GetMailboxPermissionsPath());
                        sendStatistics = lastSendTimeManager.NeedToSendStatistic(
                            exchangeOnlineStatisticSettings.SnapshotStatisticIntervalDays);
                    }
                }

                if (sendStatistics)
                    statisticsConsumer = new StatisticConsumer();
            }
            catch (Exception exception)
            {
                // Any failure while reading the statistics settings turns statistics off instead
                // of stopping the workflow, so the sender work item is never added.
                System.Diagnostics.Trace.TraceError("Statistics initialization exception " + exception);
                sendStatistics = false;
            }

            // The connection is disposed when the using block ends, after PerformOperations has
            // finished with it.
            var mailboxEnumerationWorkItem = new ActionWorkItem(() =>
            {
                List<EnumeratorOperation<PSMailbox>> operations;
                using (var connection = PsConnectionsCreator.CreateConnectionForPermissions(settings, logger))
                {
                    operations = new List<EnumeratorOperation<PSMailbox>>();

                    // Added first so it sees every mailbox the enumerator reports, alongside the
                    // other operations.
                    var licenseOperations = new MailboxLicenseOperations(
                        NombaOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid,
                        settings.ScopeSettings.Id);
                    operations.Add(licenseOperations);

                    try
                    {
                        if (sendStatistics)
                        {
                            // The callback runs during enumeration; if processing throws, it
                            // clears the captured flag and consumer, so the sender factory below
                            // yields null instead of a frame.
                            var statisticsOperation = new MailboxStatisticsOperation(statistics =>
                            {
                                if (!ProcessUsageStatistics(statisticsConsumer, statistics))
                                {
                                    sendStatistics = false;
                                    statisticsConsumer = null;
                                }
                            });
                            operations.Add(statisticsOperation);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failure here only drops the statistics operation; the sender work item
                        // was already added when the workflow was built, and its factory sees the
                        // cleared flag.
                        System.Diagnostics.Trace.TraceError("Statistics initialization exception " + exception);
                        sendStatistics = false;
                    }

                    // The same result-size limit is used for both the unified group and the
                    // mailbox enumeration.
                    var mailboxResultSize = ExchangeOnlineModuleSettingsManager.GetMailboxResultSize(
                        settings.AuditSystemSettings.ContainerId);
                    PerformOperations(operations, pathManager, connection, mailboxResultSize);
                }
            }, Resources.Resources.EMPMailboxActionName);

            workflow.AddWorkItem(mailboxEnumerationWorkItem);

            // Evaluated while the workflow is built, before the enumeration item runs; when true,
            // lastSendTimeManager was assigned in the branch above, so the UpdateLastSendTime
            // method group below binds to a real instance.
            if (sendStatistics)
            {
                var dataCollectionCountersFrameWorkItem =
                    new StatisticsSenderWorkItem<DataCollectorCountersFrame>(
                        () =>
                        {
                            // Both checks are needed because the enumeration lambda can clear
                            // either captured variable after this work item has been added.
                            if (!sendStatistics)
                                return null;
                            if (statisticsConsumer == null)
                                return null;

                            return new DataCollectorCountersFrame
                            {
                                ScopeItemId = settings.ScopeSettings.Id.ToString(),
                                MonitoringPlanId = settings.ScopeSettings.ContainerId.ToString(),
                                ProductId = settings.CommonSettings.Meta.ProductId.ToString(),
                                Counters = UsageActivityFrameServices.ShallowCopy(
                                    statisticsConsumer.GetCurrentCounters())
                            };
                        },
                        new DataCollectorCountersFrameSenderCreator(), lastSendTimeManager.UpdateLastSendTime);
                // Added after the enumeration item, so the counters it reads are those gathered by
                // that item.
                workflow.AddWorkItem(dataCollectionCountersFrameWorkItem);
            }

            return workflow;
        }

        /// <summary>
        /// Unified group failures are only traced and the mailbox pass still runs. Mailbox pass
        /// failures are rethrown.
        /// </summary>
        private void PerformOperations(IEnumerable<EnumeratorOperation<PSMailbox>> operations,
            PermissionsSnapshotPathManager pathManager, IPowershellConnection connection, uint mailboxResultSize)
        {
            System.Diagnostics.Trace.TraceInformation("Start Collecting unified groups SDs");
            try
            {
                // Unified groups are written to their own path, apart from the mailbox result.
                var outputPath = pathManager.GetUnifiedGroupsPath();
                FillUnifiedGroups(connection, mailboxResultSize, outputPath);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceError("Complete Collecting unified groups SDs with error: {0}",
                    exception);
            }

            // Copies the caller's operations so the saver can be appended last without changing
            // the passed-in sequence.
            var collectorOperations = new List<EnumeratorOperation<PSMailbox>>(operations);

            var mailboxResultPath = pathManager.GetMailboxResultPath();
            // The MailboxFilter decides which mailboxes the saver skips. The other operations
            // receive the same enumeration action calls.
            var mailboxOperation = new MailboxSaverEnumeratorOperation(
                CreateMailboxStorageWriter(mailboxResultPath), new MailboxFilter(), true);
            mailboxOperation.Options.IncludeSerializationData = mPermissionCollectionSettings.CollectSerializationData;
            collectorOperations.Add(mailboxOperation);

            try
            {
                // Both principal providers are wrapped in caches sharing
                // SharedSecurityPrincipalLruCache.Instance, so principals resolved for one
                // enumeration can be reused by another in the same process. The second provider
                // consults the native and the group providers.
                MailboxEnumeratorOperationsManager.PerformOperations(
                    MailboxEnumeratorFactory.CreateMailboxEnumerator(new CommonPsMailboxParser(
                        new MailboxRepositorySecurityDescriptorCreator(
                            new PowerShellMailboxPermissionRepository(
                                new ExchangeOnlineModuleMailboxPermissionCommandCreator(
                                    connection),
                                new ExchangeOnlineModuleMailboxPermissionParser()),
                            new MailboxPermissionRawSecurityDescriptorCreator()),
                        new CacheSecurityPrincipalDecorator(
                            new PowerShellNativeSecurityPrincipalProvider(connection),
                            SharedSecurityPrincipalLruCache.Instance),
                        new CacheSecurityPrincipalDecorator(
                            new CompositeSecurityPrincipalProvider(
                                new PowerShellNativeSecurityPrincipalProvider(connection),
                                new PowerShellGroupSecurityPrincipalProvider(connection)),
                            SharedSecurityPrincipalLruCache.Instance)), mailboxResultSize),
                    connection, collectorOperations);

                // Written only after enumeration completes without an exception, so a snapshot
                // lacking this Complete metadata did not finish.
                var snapshotMetadataManager = new SnapshotMetadataManager(pathManager.GetSnapshotMetadataPath());
                snapshotMetadataManager.Save(new SnapshotMetadata
                {
                    State = SnapshotState.Complete
                });
            }
            catch (Exception unknownException)
            {
                // The original exception is traced and then wrapped as the inner exception of an
                // InvalidOperationException whose message uses the same resource format with the
                // original message.
                System.Diagnostics.Trace.TraceError(Resources.Resources.MailboxAuditDataCollectionError,
                    unknownException);
                throw new InvalidOperationException(string.Format(Resources.Resources.MailboxAuditDataCollectionError,
                    unknownException.Message), unknownException);
            }

            System.Diagnostics.Trace.TraceInformation("Mailbox enumeration complete");
        }

        /// <summary>
        /// Swallows every exception after tracing it, so a failed unified group pass never stops
        /// mailbox enumeration.
        /// </summary>
        private void FillUnifiedGroups(IPowershellConnection connection, uint mailboxResultSize, string outputPath)
        {
            System.Diagnostics.Trace.TraceInformation("Start Getting unified groups");
            try
            {
                var collectorOperations = new List<EnumeratorOperation<PSMailbox>>();

                // This saver receives no MailboxFilter, unlike the one in PerformOperations.
                var mailboxOperation = new MailboxSaverEnumeratorOperation(
                    new MailboxStorageFactory().CreateWriter(outputPath), true);
                mailboxOperation.Options.IncludeSerializationData = mPermissionCollectionSettings.CollectSerializationData;
                collectorOperations.Add(mailboxOperation);

                // Security descriptors come from the default unified group creator rather than a
                // permission repository. The first principal slot uses only the group provider,
                // still behind the shared cache.
                MailboxEnumeratorOperationsManager.PerformOperations(
                    MailboxEnumeratorFactory.CreateUnifiedGroupMailboxEnumerator(new CommonPsMailboxParser(
                        new DefaultUnifiedGroupSecurityDescriptorCreator(),
                        new CacheSecurityPrincipalDecorator(
                            new PowerShellGroupSecurityPrincipalProvider(connection),
                            SharedSecurityPrincipalLruCache.Instance),
                        new CacheSecurityPrincipalDecorator(
                            new CompositeSecurityPrincipalProvider(
                                new PowerShellNativeSecurityPrincipalProvider(connection),
                                new PowerShellGroupSecurityPrincipalProvider(connection)),
                            SharedSecurityPrincipalLruCache.Instance)), mailboxResultSize), connection,
                    collectorOperations);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceError("Unified Groups enumeration error {0}", exception);
            }

            System.Diagnostics.Trace.TraceInformation("Complete Getting unified groups");
        }

        /// <summary>
        /// Converts any exception into false so the calling callback can switch statistics off
        /// instead of failing enumeration.
        /// </summary>
        private static bool ProcessUsageStatistics(IStatisticProcessor processor, MailboxStatistics statistics)
        {
            try
            {
                ProcessMailboxStatistics(processor, statistics);
                return true;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceError("Statistics initialization exception " + exception);
                return false;
            }
        }

        /// <summary>
        /// Sends four name-value frames in fixed order: user, shared, room and equipment mailbox
        /// counts. An exception partway leaves the earlier frames already processed.
        /// </summary>
        private static void ProcessMailboxStatistics(IStatisticProcessor statisticsProcessor,
            MailboxStatistics statistics)
        {
            statisticsProcessor.Process(new NameValueFrame(TechnicalResources.StatisticUserMailbox,
                statistics.UserMailboxCount));
            statisticsProcessor.Process(new NameValueFrame(TechnicalResources.StatisticSharedMailbox,
                statistics.SharedMailboxCount));
            statisticsProcessor.Process(new NameValueFrame(TechnicalResources.StatisticRoomMailbox,
                statistics.RoomMailboxCount));
            statisticsProcessor.Process(new NameValueFrame(TechnicalResources.StatisticEquipmentMailbox,
                statistics.EquipmentMailboxCount));
        }
    }
}

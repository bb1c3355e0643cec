/*
 * Runs mailbox audit collection for an Exchange Online tenant, built as workflows that each hold
 * one work item named "MailboxAuditWorkItem". The real-time workflow and the scheduled workflow
 * both open a PowerShell connection, collect domain metadata into tenant metadata storage, and
 * read the organization name from it to key a mailbox event bookmark provider. The real-time path
 * then enumerates live mailboxes, while the scheduled path reads mailboxes and unified groups from
 * a permissions snapshot taken at the workflow's start time and then runs retention. Each path
 * builds a list of per-mailbox operations, feeds every mailbox through that list, and passes the
 * audit tuner's collected records to the logger in a finally block. The third workflow only tunes
 * audit settings over enumerated mailboxes.
 */
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Powershell;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeAuditServices.DomainMetadata;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit.EventWriter;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit.Filters;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.Settings;
using Ellavan.O365.MailboxAudit.AuditConfiguration;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;
using Ellavan.O365.MailboxAudit.Resources;
using Ellavan.O365.MailboxAuditLog;
using Ellavan.O365.MailboxPermissions;
using System;
using System.Collections.Generic;
using System.Linq;
using RepositoryPathManager = Ellavan.O365.ExchangeOnline.RepositoryPathManager;

namespace Ellavan.O365.MailboxAudit
{
    public class MailboxAuditLogWorkflowManager
    {
        #region public

        public IWorkflow CreateRealTimeWorkflow(NombaOnlineSettings settings, ILogger logger)
        {
            var wf = new Ellavan.Auditing.Workflow.Workflow(true);

            var realtime = new ActionWorkItem(() =>
            {
                // The connection is opened inside the work item, so each run gets its own
                // connection, and it is disposed once the run ends.
                using (var openPsConnection = PsConnectionsCreator.CreateConnectionForPermissions(settings, logger))
                {
                    var repathManager = new AdminAuditLogRepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                    string exchangeOnlineOrganizationName;
                    // The metadata storage is disposed before collection starts; only the
                    // organization name string is carried forward.
                    using (var tenantMetadataStorage = TenantMetadataStorage.Create(settings.ScopeSettings.Id, repathManager.GetRepositoryPath()))
                    {
                        // Collect must run before Read so that the organization name reflects the
                        // tenant just queried through this connection.
                        new DomainMetadataCollector(tenantMetadataStorage).Collect(openPsConnection);
                        exchangeOnlineOrganizationName = tenantMetadataStorage.Read().OrganizationalUnit;
                    }

                    var bookmarkProvider = new MailboxAuditEventBookmarkProvider(exchangeOnlineOrganizationName, settings.ScopeSettings.Id);
                    // The same result size limits both the unified-group enumeration and the
                    // mailbox enumeration inside DoRealTime.
                    uint mailboxResultSize = ExchangeOnlineModuleSettingsManager.GetMailboxResultSize(settings.AuditSystemSettings.ContainerId);
                    DoRealTime(settings, logger, openPsConnection, mailboxResultSize, bookmarkProvider);
                }
            }, "MailboxAuditWorkItem");
            wf.AddWorkItem(realtime);

            return wf;
        }

        /// <summary>
        /// Unlike the other two workflows, this one uses the mailbox-audit connection type and
        /// needs no tenant metadata or bookmark provider.
        /// </summary>
        public IWorkflow CreateMailboxAuditWorklow(NombaOnlineSettings settings, ILogger logger)
        {
            var wf = new Ellavan.Auditing.Workflow.Workflow(true);
            var mailbox = new ActionWorkItem(() => DoMailboxRealTime(settings, logger), "MailboxAuditWorkItem");
            wf.AddWorkItem(mailbox);
            return wf;
        }

        public IWorkflow CreateWorkflow(NombaOnlineSettings settings, ILogger logger, DateTime startTime)
        {
            Ellavan.Auditing.Workflow.Workflow wf = new Ellavan.Auditing.Workflow.Workflow(true);
            
            var repositoryPathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            // The snapshot path is fixed from startTime when the workflow is created, not when the
            // work item runs, so every run reads the snapshot for that time.
            var mailboxSnapshotPathManager = new PermissionsSnapshotPathManager(repositoryPathManager.GetMailboxPermissionsItemPath(), startTime);
            
            var mailbox = new ActionWorkItem(() =>
            {
                // Any failure, including connection setup, is traced here and then passed on to
                // the workflow.
                try
                {
                    using (var openPsConnection = PsConnectionsCreator.CreateConnectionForPermissions(settings, logger))
                    using (var repathManager = new AdminAuditLogRepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath))
                    using (var tenantMetadataStorage = TenantMetadataStorage.Create(settings.ScopeSettings.Id, repathManager.GetRepositoryPath()))
                    {
                        // As in the real-time path, metadata is collected before the organization
                        // name is read from storage.
                        new DomainMetadataCollector(tenantMetadataStorage).Collect(openPsConnection);
                        string exchangeOnlineOrganizationName = tenantMetadataStorage.Read().OrganizationalUnit;

                        var bookmarkProvider = new MailboxAuditEventBookmarkProvider(exchangeOnlineOrganizationName, settings.ScopeSettings.Id);
                        DoWorkflow(settings, logger, mailboxSnapshotPathManager, openPsConnection,
                            bookmarkProvider);
                        // Retention runs only after DoWorkflow returns normally; if collection
                        // throws, no retention is done for that run.
                        var caMaapiEvtRetentionManager = new MaapiEvtRetentionManager(
                            new MaapiRepositoryManager(
                                new ExchangeMaapiRepositoryPathManager(exchangeOnlineOrganizationName, settings.ScopeSettings.Id)
                                    .GetMaapiExchangePath()));
                        caMaapiEvtRetentionManager.PerformRetention();
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError(e.ToString());
                    // A bare rethrow keeps the original stack trace for the workflow.
                    throw;
                }
            }, "MailboxAuditWorkItem");
            wf.AddWorkItem(mailbox);
            return wf;
        }
        #endregion

        #region private

        private static void DoMailboxRealTime(NombaOnlineSettings settings, ILogger logger)
        {
            using (var openPsConnection = PsConnectionsCreator.CreateConnectionForMailboxAudit(settings, logger))
            {
                uint mailboxResultSize = ExchangeOnlineModuleSettingsManager.GetMailboxResultSize(settings.AuditSystemSettings.ContainerId);
                DoMailboxAudit(settings, logger, openPsConnection, mailboxResultSize);
            }
        }

        /// <summary>
        /// Enumerates live mailboxes with the audit tuner as the only operation, and only when
        /// auditing is both enabled and set to auto-audit; otherwise it only writes the start and
        /// end traces.
        /// </summary>
        private static void DoMailboxAudit(NombaOnlineSettings settings, ILogger logger, IPowershellConnection openPsConnection, uint mailboxResultSize)
        {
            System.Diagnostics.Trace.TraceInformation($"[Started] Enumerating mailboxes in the target Exchange Online organization for real time mode");

            if (settings.AuditSystemSettings.Enabled && settings.AuditSystemSettings.AutoAudit)
            {
                var mailboxResults = new List<EnumeratorOperation<PSMailbox>>();
                var auditTunerLogRecords = new List<ServiceRecord>();
                    try
                    {
                        System.Diagnostics.Trace.TraceInformation("[Started] Tuning Audit for enumerated mailboxes");

                        var auditTunerOperations = new Ellavan.O365.MailboxAudit.AuditConfiguration.AuditTunerOperations(
                            openPsConnection,
                            auditTunerLogRecords, 
                            settings.ScopeSettings.Name, 
                            settings.ScopeSettings.Id,
                            settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                        mailboxResults.Add(auditTunerOperations);
                        
                        // The tuner is added to the list before enumeration starts, because
                        // PerformOperations receives the whole list at once.
                        var enumerator = Ellavan.ADA.ExchangeServer.MailboxEnumeratorFactory.CreateMailboxEnumerator(mailboxResultSize);
                        MailboxEnumeratorOperationsManager.PerformOperations(enumerator, openPsConnection, mailboxResults);
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.TraceError(Resources.Resources.MailboxAuditDataCollectionError, e);
                        // The original exception is kept as the inner exception, and its message
                        // is inserted into the resource format string.
                        throw new InvalidOperationException(string.Format(Resources.Resources.MailboxAuditDataCollectionError, e.Message), e);
                    }
                    finally
                    {
                        // Whatever records the tuner appended are logged even when enumeration
                        // fails.
                        auditTunerLogRecords.ForEach(logger.LogRecord);
                    }
            }
            System.Diagnostics.Trace.TraceInformation("[Completed] Enumerating mailboxes in the target Exchange Online organization");
        }
        
        /// <summary>
        /// Builds the operation list in this order: the license operation, which is added whatever
        /// the settings, then the audit tuner when AutoAudit is set, then the exchange worker when
        /// auditing is enabled. It then runs one live enumeration over all of them.
        /// </summary>
        private static void DoRealTime(NombaOnlineSettings settings, ILogger logger, IPowershellConnection connection, uint mailboxResultSize, IMailboxEventBookmarkProvider bookmarkProvider)
        {
            System.Diagnostics.Trace.TraceInformation("[Started]DoRealTime");
            var mailboxResults = new List<EnumeratorOperation<PSMailbox>>();
            var mailboxLicenseOperation = new MailboxLicenseOperations(NombaOnlineConfigurationProvider
                .ExchangeOnlineAuditedSystemGuid, settings.ScopeSettings.Id);
            mailboxResults.Add(mailboxLicenseOperation);

            var auditTunerLogRecords = new List<ServiceRecord>();

            // The unified-group lookup runs before the Enabled check, so it queries the tenant
            // even when only the license operation will run.
            IEnumerable<string> groupsToExcludeAddresses = GetGroupsToExcludeAddresses(connection, mailboxResultSize);
            if (settings.AuditSystemSettings.Enabled)
            {
                if (settings.AuditSystemSettings.AutoAudit)
                {
                    System.Diagnostics.Trace.TraceInformation("[Started] Tuning Audit for enumerated mailboxes");
                    var auditTunerOperations = new Ellavan.O365.MailboxAudit.AuditConfiguration.AuditTunerOperations(connection, auditTunerLogRecords, settings.ScopeSettings.Name, settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                    mailboxResults.Add(auditTunerOperations);
                }

                // The event filter is built from the unified-group addresses gathered above.
                // Because that lookup can fail quietly, the list may be empty.
                IMailboxAuditEventFilter mailboxAuditEventFilter = new Office365GroupsFilter(groupsToExcludeAddresses);
                // Supported mailbox types are reloaded from the settings stored under the
                // short-term archive path on every run.
                IFilter<PSMailbox> mailboxFilter = new MailboxTypeFilter(new NombaOnlineSettingsManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath).Load().SupportedMailboxTypes);

                var exchangeWorker = new ExchangeWorker(logger, CreateMailboxAuditLogCollectorParams(settings),
                    connection, mailboxAuditEventFilter, bookmarkProvider, mailboxFilter);
                mailboxResults.Add(exchangeWorker);
            }

            try
            {
                var enumerator = Ellavan.ADA.ExchangeServer.MailboxEnumeratorFactory.CreateMailboxEnumerator(mailboxResultSize);
                // The enumerator and the operation list share the connection that the caller
                // passed in.
                MailboxEnumeratorOperationsManager.PerformOperations(enumerator, connection, mailboxResults);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError(Resources.Resources.MailboxAuditDataCollectionError, e);
                throw new InvalidOperationException(string.Format(Resources.Resources.MailboxAuditDataCollectionError, e.Message), e);
            }
            finally
            {
                auditTunerLogRecords.ForEach(logger.LogRecord);
            }
            System.Diagnostics.Trace.TraceInformation("[Completed]DoRealTime");
        }

        /// <summary>
        /// Enumerates unified-group mailboxes into an in-memory writer and returns their addresses.
        /// A failure is traced and swallowed, so the caller gets whatever addresses were gathered
        /// before the error, possibly none, and the real-time run continues.
        /// </summary>
        private static IEnumerable<string> GetGroupsToExcludeAddresses(IPowershellConnection connection, uint mailboxResultSize)
        {
            System.Diagnostics.Trace.TraceInformation("[Started]GetGroupsToExcludeAddresses");
            var unifiedGroups = new Office365GroupsMemoryWriter();
            try
            {
                MailboxSaverEnumeratorOperation operation = new MailboxSaverEnumeratorOperation(unifiedGroups, false);
                operation.Options.Commit = false;
                List<EnumeratorOperation<PSMailbox>> operations = new List<EnumeratorOperation<PSMailbox>> { operation };
                var enumerator = Ellavan.ADA.ExchangeServer.MailboxEnumeratorFactory.CreateUnifiedGroupMailboxEnumerator(mailboxResultSize);
                MailboxEnumeratorOperationsManager.PerformOperations(enumerator, connection, operations);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Failed to get Unified Groups: {0}", e);
            }

            System.Diagnostics.Trace.TraceInformation("[Completed]GetGroupsToExcludeAddresses");
            return unifiedGroups.Addresses;
        }



        /// <summary>
        /// Drives the operations by hand rather than through PerformOperations, reading mailboxes
        /// from the snapshot file instead of the tenant. The exchange worker is added before the
        /// audit tuner here, the reverse of DoRealTime.
        /// </summary>
        private void DoWorkflow(NombaOnlineSettings settings, ILogger logger, PermissionsSnapshotPathManager mailboxRepoItemManager, 
            IPowershellConnection openPsConnection, IMailboxEventBookmarkProvider bookmarkProvider)
        {
            System.Diagnostics.Trace.TraceInformation("[Started]DoWorkflow");
            var mailboxResults = new List<EnumeratorOperation<PSMailbox>>();

            // This stays null when auditing is disabled, but it is only used inside the enabled
            // branch.
            IMailboxAuditEventFilter attributesFilter = null;
            
            if (settings.AuditSystemSettings.Enabled)
            {
                using (var groupsReader = MailboxStorageFactory.CreateCollectionReader(mailboxRepoItemManager.GetUnifiedGroupsPath()))
                {
                    // ToList gathers the addresses before the reader is disposed at the end of
                    // this using block, so the filter does not depend on an open reader.
                    attributesFilter = new Office365GroupsFilter(groupsReader.ReadToEnd().Select(g => g.PrimarySmtpAddress).ToList());
                }

                IFilter<PSMailbox> mailboxFilter = new MailboxTypeFilter(new NombaOnlineSettingsManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath).Load().SupportedMailboxTypes);
                var exchangeWorker = new ExchangeWorker(logger, CreateMailboxAuditLogCollectorParams(settings),
                    openPsConnection, attributesFilter, bookmarkProvider, mailboxFilter);
                mailboxResults.Add(exchangeWorker);
            }
            
            var auditTunerLogRecords = new List<ServiceRecord>();
            // The audit tuner needs both flags; the exchange worker above needs only Enabled.
            if (settings.AuditSystemSettings.Enabled && settings.AuditSystemSettings.AutoAudit)
            {
                System.Diagnostics.Trace.TraceInformation("[Started] Tuning Audit for enumerated mailboxes");
                var auditTunerOperations = new AuditTunerOperations(openPsConnection, auditTunerLogRecords, settings.ScopeSettings.Name, settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                mailboxResults.Add(auditTunerOperations);
            }
            
            // If neither operation was added, the snapshot is still read through with nothing
            // applied to its items.
            using (var mailboxCollectionReader = MailboxStorageFactory.CreateCollectionReader(mailboxRepoItemManager.GetMailboxResultPath()))
            {
                foreach (var operation in mailboxResults)
                {
                    // Every operation gets BeforeEnumerationAction before the first read. These
                    // calls sit outside the try, so an exception from one of them reaches the
                    // caller unwrapped, with no ErrorEnumerationAction calls and no flush of tuner
                    // records.
                    operation.BeforeEnumerationAction();
                }
                try
                {
                    while (!mailboxCollectionReader.EndOfStorage)
                    {
                        PSMailbox mailbox = mailboxCollectionReader.ReadItem();
                        // Null items from the snapshot are skipped rather than passed to the
                        // operations.
                        if (mailbox != null)
                        {
                            foreach (var operation in mailboxResults)
                            {
                                operation.EnumerationAction(mailbox);
                            }
                        }
                    }
                    // AfterEnumerationAction runs only once the whole snapshot has been read
                    // without an exception; on failure, ErrorEnumerationAction runs for every
                    // operation instead.
                    foreach (var operation in mailboxResults)
                    {
                        operation.AfterEnumerationAction();
                    }
                }
                catch (Exception e)
                {
                    foreach (var operation in mailboxResults)
                    {
                        operation.ErrorEnumerationAction();
                    }

                    System.Diagnostics.Trace.TraceError(Resources.Resources.MailboxAuditDataCollectionError, e);
                    throw new InvalidOperationException(
                        string.Format(Resources.Resources.MailboxAuditDataCollectionError, e.Message), e);
                }
                finally
                {
                    auditTunerLogRecords.ForEach(logger.LogRecord);
                }
            }
            System.Diagnostics.Trace.TraceInformation("[Completed]DoWorkflow");
        }
        
        /// <summary>
        /// Shared by DoRealTime and DoWorkflow to build the exchange worker's collector settings
        /// from the scope id and name, MaxCollectEvents, ExtendedLogging and the short-term archive
        /// path.
        /// </summary>
        internal static MailboxAuditLogCollectorSettings CreateMailboxAuditLogCollectorParams(NombaOnlineSettings settings)
        {
            MailboxAuditLogCollectorSettings result = MailboxAuditLogCollectorSettingsManager.GetSettings(
                settings.ScopeSettings.Id, settings.ScopeSettings.Name, settings.AuditSystemSettings.MaxCollectEvents,
                settings.AuditSystemSettings.ExtendedLogging,settings.CommonSettings.AuditArchive.ShortTermArchivePath
               );

            return result;
        }
        #endregion
    }
}

/*
 * Runs mailbox audit log collection as an enumeration over Exchange mailboxes.
 * BeforeEnumerationAction must run first: it optionally pauses, makes sure the repository folder
 * exists, starts a log worker that writes events, and loads statistics storage from recent stat
 * files. EnumerationAction then builds an audit record for each mailbox that the filter lets
 * through. The record carries the mailbox's bookmark, plus a chained record for any archive
 * mailbox, and goes to the collector together with the connection. AfterEnumerationAction waits
 * for queued event batches to drain, stops the worker, then removes .tmp files and applies 30-day
 * retention. ErrorEnumerationAction only stops the worker.
 */
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Powershell;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit.EventWriter;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit.Filters;
using System;
using System.Diagnostics;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    public class ExchangeWorker : Ellavan.O365.MailboxAuditLog.EnumeratorOperation<ADA.ExchangeServer.PSMailbox>
    {
        public static readonly string[] LogCollectorCmdlets =
        {
            "Get-AdminAuditLogConfig",
            "Search-AdminAuditLog"
};
        private readonly ILogger logger;
        private readonly MailboxAuditLogCollectorSettings settings;
        private readonly IPowershellConnection connection;
        private readonly MailboxAuditCollector collector;
        private readonly IMailboxAuditEventFilter eventFilter;
        private readonly IFilter<ADA.ExchangeServer.PSMailbox> mailboxFilter;
        private readonly IMailboxEventBookmarkProvider bookmarkProvider;
        /// <summary>
        /// Statistics shared by every audit record this worker creates; it stays null until
        /// BeforeEnumerationAction assigns it.
        /// </summary>
        private SimpleStorage storage;
        /// <summary>
        /// Stays null until BeforeEnumerationAction runs, which is why both stop calls use the
        /// null-conditional operator.
        /// </summary>
        private MailboxAuditLogWorker logWorker;

        public ExchangeWorker(ILogger logger, MailboxAuditLogCollectorSettings colParams, IPowershellConnection psess, IMailboxAuditEventFilter filter, IMailboxEventBookmarkProvider bookmarkProvider, IFilter<ADA.ExchangeServer.PSMailbox> mailboxFilter = null)
        {
            this.logger = logger;
            settings = colParams;
            connection = psess;
            collector = new MailboxAuditCollector(settings, this.logger);
            eventFilter = filter;
            // Without a filter, DefaultMailboxFilter is used; it returns false for every mailbox,
            // so no mailbox is skipped.
            this.mailboxFilter = mailboxFilter ?? new DefaultMailboxFilter();
            this.bookmarkProvider = bookmarkProvider;
        }

        public override void BeforeEnumerationAction()
        {
            int pauseSeconds = 0;

            Trace.TraceInformation("ExchangeWorker.BeforeEnumerationAction() ExchangeWorker object parameters=" + settings.ToString());
            Trace.TraceInformation("ExchangeWorker.BeforeEnumerationAction() calling TruncateExchangeModuleLog...");

            // A value of zero or less skips the pause; a value of 5 sleeps for 5000 milliseconds
            // before collection starts.
            if (settings.BeforeCollectDbgPause > 0)
            {
                pauseSeconds = settings.BeforeCollectDbgPause;
                Trace.TraceInformation("ExchangeWorker.BeforeEnumerationAction() before collect pause=" + pauseSeconds.ToString() + " seconds");
                System.Threading.Thread.Sleep(settings.BeforeCollectDbgPause * 1000);
                pauseSeconds = settings.BeforeCollectDbgPause;
                Trace.TraceInformation("ExchangeWorker.BeforeEnumerationAction() after collect pause=" + pauseSeconds.ToString() + " seconds");
            }

            MailboxAuditLogRepositoryPathManager pathManager = new MailboxAuditLogRepositoryPathManager(settings.ManagedObjectGuid, settings.ShortTermArchivePath);
            string repositoryPath = pathManager.GetBaseManagedObjectPath();
            // The folder is created before the repository manager and log worker are built on it.
            if (!System.IO.Directory.Exists(repositoryPath))
            {
                System.IO.Directory.CreateDirectory(repositoryPath);
            }
            MailboxAuditLogRepositoryManager repositoryManager = new MailboxAuditLogRepositoryManager(repositoryPath);
            logWorker = new MailboxAuditLogWorker(repositoryManager, settings.EventCountPerAdevtFile, eventFilter);
            logWorker.Start(settings);
            var recentStatFiles = repositoryManager.GetLastStatFilesNames();
            // A null list means there are no stat files, so collection starts with empty
            // statistics. An empty but non-null list runs no iterations and leaves storage
            // unchanged.
            if (recentStatFiles == null)
            {
                storage = new SimpleStorage();
                return;
            }
            foreach (string statFilename in recentStatFiles)
            {
                // The first stat file read becomes the base storage, and each later file is merged
                // into it.
                SimpleStorage simpleStorage = SimpleStorage.ReadFromXml(statFilename);
                if (storage == null)
                {
                    storage = simpleStorage;
                }
                else
                {
                    storage.MergeStorage(simpleStorage);
                }
            }
        }

        public override void EnumerationAction(ADA.ExchangeServer.PSMailbox mailbox)
        {
            // A true result from the filter skips the mailbox.
            if (mailboxFilter.Filter(mailbox))
            {
                return;
            }
            // Bookmarks are kept per mailbox GUID, so each mailbox resumes from its own last
            // point.
            EventBookmark lastBookmark = bookmarkProvider.ProvideBookmark(mailbox.Guid);
            AuditRecord record = AuditEntryFactory.CreateEntry(mailbox.Guid, mailbox.DisplayName, storage, lastBookmark);
            // The record's Operation and Details fields carry the mailbox's primary SMTP address
            // and owner UPN.
            record.Operation = mailbox.PrimarySmtpAddress;
            record.Details = mailbox.OwnerUPN;
            // An archive mailbox gets its own record and bookmark, chained through Next, so one
            // CollectMailbox call covers both mailboxes.
            if (mailbox.ArchiveGuid != Guid.Empty)
            {
                Trace.TraceInformation("Found archive guid = " + mailbox.ArchiveGuid.ToString());
                EventBookmark archLastBookmark = bookmarkProvider.ProvideBookmark(mailbox.ArchiveGuid);
                record.Next = AuditEntryFactory.CreateEntry(mailbox.ArchiveGuid, mailbox.DisplayName, storage, archLastBookmark);
            }
            collector.CollectMailbox(record, connection);
        }

        public override void ErrorEnumerationAction()
        {
            Trace.TraceInformation("ExchangeWorker.ErrorEnumerationAction() - writing newly statistics with saving bookmarks...");
            // On error the worker is only stopped; there is no wait for queued batches, no .tmp
            // cleanup and no retention.
            logWorker?.Stop();
            Trace.TraceInformation("ExchangeWorker.ErrorEnumerationAction() - statistics are successfully written...");
        }

        public override void AfterEnumerationAction()
        {
            Trace.TraceInformation("ExchangeWorker.AfterEnumerationAction() - finishing audit session.");
            // Polls once per second with no timeout; the loop ends only when EventBatchQueue
            // reports no batches.
            while (!EventBatchQueue.HasNoBatches())
            {
                System.Threading.Thread.Sleep(1000);
            }
            Trace.TraceInformation("ExchangeWorker.ErrorEnumerationAction() - writing newly statistics with saving bookmarks...");
            // The worker is stopped only after the queue is empty, so queued batches are handled
            // before statistics are written.
            logWorker?.Stop();
            Trace.TraceInformation("ExchangeWorker.ErrorEnumerationAction() - statistics are successfully written...");

            if (settings.DbgPause > 0)
            {
                Trace.TraceInformation("ExchangeWorker.AfterEnumerationAction() after settings write pause=" + settings.DbgPause.ToString());
                System.Threading.Thread.Sleep(settings.DbgPause * 1000);
                Trace.TraceInformation("ExchangeWorker.AfterEnumerationAction() after sleeping...");
            }

            MailboxAuditLogRepositoryPathManager pathManager = new MailboxAuditLogRepositoryPathManager(settings.ManagedObjectGuid, settings.ShortTermArchivePath);
            string filesPath = pathManager.GetBaseManagedObjectPath();
            // Temporary files are removed before retention walks the folder.
            DeleteTemporaryFiles(filesPath);
            MailboxAuditLogRepositoryRetention.PerformRepositoryRetention(filesPath, TimeSpan.FromDays(30));
        }

        private void DeleteTemporaryFiles(string path)
        {
            Ellavan.Common.Services.IO.FileHelper.DeleteFilesSafe(path, "*.tmp");
        }
    }
}

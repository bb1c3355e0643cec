/*
 * Turns mailbox audit log events into change records and remembers where collection stopped. Each
 * run reads events from the supplied reader until the reader runs out or it reaches the event
 * saved as the marker last time. Each event is converted into one or more changes. The first event
 * read is then saved as the new marker, together with the time of the last stat file in the
 * managed repository. The settings are loaded in the constructor and written back only after the
 * sequence has been fully enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.MailboxAudit.NodeConverters;

namespace Ellavan.O365.MailboxAudit
{
    /// <summary>
    /// Implements <see cref="IAuditDataProvider{TEventData}"/> to provide NombA Online audit data.
    /// </summary>
    internal class MailboxAuditDataProvider : IAuditDataProvider<Change>
    {
        private readonly MailboxAuditEventToMailboxEventChange _converter = new MailboxAuditEventToMailboxEventChange();
        private readonly MailboxAuditLogRepositoryReader _mailboxAuditLogReader;
        private readonly MailboxAuditCollectionSettingsManager _auditCollectionSettingsManager;
        private readonly MailboxAuditLogRepositoryManager _auditLogEventFileManager;
        private ILogger _logger;

        /// <summary>
        /// The saved collection settings are loaded at once, so the stop marker used while reading
        /// events is fixed for this instance.
        /// </summary>
        public MailboxAuditDataProvider(Guid containerId, string exchangeOnlinePath, MailboxAuditLogRepositoryReader mailboxAuditLogReader, ILogger logger = null)
        {
            _auditCollectionSettingsManager = new MailboxAuditCollectionSettingsManager(containerId, exchangeOnlinePath);
            _auditCollectionSettingsManager.Load();

            MailboxAuditLogRepositoryPathManager mailboxAuditRepositoryPathManager = new MailboxAuditLogRepositoryPathManager(containerId, exchangeOnlinePath);
            var managedMboxAuditRepositoryPath = mailboxAuditRepositoryPathManager.GetBaseManagedObjectPath();
            _auditLogEventFileManager = new MailboxAuditLogRepositoryManager(managedMboxAuditRepositoryPath);

            _mailboxAuditLogReader = mailboxAuditLogReader;
            _logger = logger;
        }

        /// <summary>
        /// Returns time when the last stat file was written in the repository.
        /// </summary>
        private DateTime GetLastRepositoryUpdateTime()
        {
            // Only the first entry returned for the last stat files is used. If there is none,
            // DateTime.MinValue is stored as the written time.
            var eventFile = _auditLogEventFileManager.GetLastStatFiles().FirstOrDefault();

            if (eventFile == null)
            {
                return DateTime.MinValue;
            }

            return eventFile.TimeWritten.ToUniversalTime();
        }

        /// <summary>
        /// This is an iterator, so nothing is read until enumeration starts. The settings are saved
        /// only if the caller enumerates to the end; stopping early leaves the previous marker in
        /// place.
        /// </summary>
        public IEnumerable<Change> CollectAuditData()
        {
            Trace.TraceInformation(NombAOnlineResources.GetMailboxAuditLogEvents);
            MailboxAuditLogEvent lastMboxEvent = null;
            foreach (var mboxAuditEvent in GetMailboxAuditLogEvent())
            {
                var mailboxEventChanges = _converter.Convert(mboxAuditEvent);
                // Only the first event read is kept, not the last, so the next run stops when it
                // reaches this same event again.
                lastMboxEvent = lastMboxEvent ?? mboxAuditEvent;
                foreach (var mailboxEventChange in mailboxEventChanges)
                {
                    yield return mailboxEventChange;
                }
            }

            // When no new events were read, the saved settings stay unchanged.
            if (lastMboxEvent != null)
            {
                WriteSettingsToFile(lastMboxEvent);
            }
        }

        private IEnumerable<MailboxAuditLogEvent> GetMailboxAuditLogEvent()
        {
            var lastCollectedEntry = _auditCollectionSettingsManager.Settings;
            while (true)
            {
                var mboxAuditEvent = _mailboxAuditLogReader.ReadEvent();

                if (mboxAuditEvent == null)
                {
                    break;
                }

                // Both the date and the identity must match the saved marker. The marker event
                // itself and everything the reader returns after it are not yielded.
                if (mboxAuditEvent.LastAccessed.ToUniversalTime() == lastCollectedEntry.EventDate &&
                    mboxAuditEvent.Identity == lastCollectedEntry.EventIdentity)
                {
                    yield break;
                }

                yield return mboxAuditEvent;
            }
        }

        private void WriteSettingsToFile(MailboxAuditLogEvent entry)
        {
            _auditCollectionSettingsManager.Settings.EventIdentity = entry.Identity;
            _auditCollectionSettingsManager.Settings.EventDate = entry.LastAccessed;
            _auditCollectionSettingsManager.Settings.TimeWritten = GetLastRepositoryUpdateTime();
            _auditCollectionSettingsManager.Save();
            Trace.TraceInformation(string.Format(NombAOnlineResources.UpdateMailboxAuditCollectionSettings, _auditCollectionSettingsManager.Settings.TimeWritten, _auditCollectionSettingsManager.Settings.EventDate, _auditCollectionSettingsManager.Settings.EventIdentity));
        }
    }
}

/*
 * Chooses the point from which each mailbox's events should be collected by comparing two saved
 * positions. One is the mailbox audit log collection settings; the other is the per-mailbox dates
 * kept in the last stat files of the managed repository. The settings are loaded in the
 * constructor, while the stat files are read and merged on the first bookmark request and reused
 * after that. The per-mailbox position is used only when the mailbox audit log data was written no
 * earlier than the Maapi data and is not older than the Maapi event date.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Auditing.Services;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeOnline;
using Ellavan.Common.Services;

namespace Ellavan.O365.MailboxAudit
{
    /// <summary>
    /// Implements <see cref="IMailboxEventBookmarkProvider"/> for bookmarking target mailbox changes.
    /// </summary>
    public class MailboxAuditEventBookmarkProvider : IMailboxEventBookmarkProvider
    {
        private readonly ExchangeMaapiRepositoryPathManager _maapiRepositoryPathManager;
        private readonly Guid _containerId;
        /// <summary>
        /// Holds the per-mailbox state merged from the last stat files. It stays unset until the
        /// first call to ProvideBookmark.
        /// </summary>
        private SimpleStorage _mailboxAuditLogStorage;
        private bool _bookmarkProviderInitialized;
        private readonly MailboxAuditCollectionSettings _settings;

        public MailboxAuditEventBookmarkProvider(string tenant, Guid moId)
        {
            _containerId = moId;
            _maapiRepositoryPathManager = new ExchangeMaapiRepositoryPathManager(tenant, moId);
            var exchangeOnlineAuditConfigurationManager = new MailboxAuditCollectionSettingsManager(_containerId, _maapiRepositoryPathManager.GetExchangeOnlinePath());
            exchangeOnlineAuditConfigurationManager.Load();
            _settings = exchangeOnlineAuditConfigurationManager.Settings;
        }

        public EventBookmark ProvideBookmark(Guid mailboxId)
        {
            if (!_bookmarkProviderInitialized)
            {
                InitaliazeProvider();
            }

            var eventBookmark = new EventBookmark();
            // Example: with TimeWritten 10:05 and MaapiTimeWritten 10:00, the mailbox's saved date
            // is considered. With MaapiTimeWritten 10:10, the Maapi event date is used with no
            // identity.
            if (_settings.TimeWritten >= _settings.MaapiTimeWritten)
            {
                DateTime mboxEventDate;
                string mboxEventIdentity;
                ProvideMailboxEventBookmark(mailboxId.ToString(), out mboxEventDate, out mboxEventIdentity);
                // Example: a Maapi date of 09:00 and a mailbox date of 09:30 give 09:30 with its
                // identity, while a mailbox date of 08:45 gives 09:00. A mailbox with no saved
                // date keeps DateTime.MinValue and falls back to the Maapi date. If that date is
                // also MinValue, MinValue is used with an empty identity.
                if (mboxEventDate >= _settings.MaapiEventDate)
                {
                    eventBookmark.EventDateTime = mboxEventDate;
                    eventBookmark.Identity = mboxEventIdentity;
                }
                else
                {
                    eventBookmark.EventDateTime = _settings.MaapiEventDate;
                }
                Trace.TraceInformation(string.Format(NombAOnlineResources.MailboxeventBookmarkDate, eventBookmark.EventDateTime, mboxEventDate));
            }
            else
            {
                eventBookmark.EventDateTime = _settings.MaapiEventDate;
            }
            TraceHelper.TraceVerbose(string.Format(NombAOnlineResources.BookmarkProvideSummary, eventBookmark.EventDateTime, eventBookmark.Identity));
            return eventBookmark;
        }

        private void InitaliazeProvider()
        {
            MailboxAuditLogRepositoryPathManager mailboxAuditLogRepositoryPathManager = new MailboxAuditLogRepositoryPathManager(_containerId, _maapiRepositoryPathManager.GetExchangeOnlinePath());
            LoadStateEventes(mailboxAuditLogRepositoryPathManager.GetBaseManagedObjectPath());
            _bookmarkProviderInitialized = true;
        }

        private void LoadStateEventes(string repositoryPath)
        {
            // When no list of stat files is returned, an empty storage is used, so lookups find no
            // mailbox data.
            IList<string> statEventFiles = new MailboxAuditLogRepositoryManager(repositoryPath).GetLastStatFilesNames();
            if (statEventFiles == null)
            {
                _mailboxAuditLogStorage = new SimpleStorage();
                return;
            }

            foreach (var statFilePath in statEventFiles)
            {
                var bookmarkMailboxAuditLogStorage = SimpleStorage.ReadFromXml(statFilePath);
                // The first file read becomes the base storage, and each later file is merged into
                // it.
                if (_mailboxAuditLogStorage == null)
                {
                    _mailboxAuditLogStorage = bookmarkMailboxAuditLogStorage;
                }
                else
                {
                    _mailboxAuditLogStorage.MergeStorage(bookmarkMailboxAuditLogStorage);
                }
            }
        }

        private bool ProvideMailboxEventBookmark(string mailboxGuid, out DateTime mboxEventDate, out string mboxEventIdentity)
        {
            mboxEventDate = DateTime.MinValue;
            mboxEventIdentity = string.Empty;
            var lastCollectedEventDate = _mailboxAuditLogStorage.GetData("ExchangeOnlineMailboxEventCollection", mailboxGuid, "EventDate");
            var lastCollectedEventIdentity = _mailboxAuditLogStorage.GetData("ExchangeOnlineMailboxEventCollection", mailboxGuid, "EventIdentity");
            // Without a saved date, the outputs keep their defaults of MinValue and an empty
            // string, and false is returned.
            if (string.IsNullOrEmpty(lastCollectedEventDate))
            {
                return false;
            }
            // The stored text is parsed with the current culture as a local time and converted to
            // UTC before it is compared with the Maapi dates.
            var mboxEventDateLocalTime = Convert.ToDateTime(lastCollectedEventDate);
            mboxEventDate = mboxEventDateLocalTime.ToUniversalTime();
            mboxEventIdentity = lastCollectedEventIdentity;
            TraceHelper.TraceVerbose(string.Format(NombAOnlineResources.BookmarkProvideSummaryForMailbox, mailboxGuid, mboxEventDate, lastCollectedEventIdentity));
            return true;
        }
    }
}

/*
 * Works out where MAAPI collection should resume. It starts from the collection settings, using
 * the main EventDate when its TimeWritten is at or past the MAAPI one and otherwise
 * MaapiEventDate. If the MAAPI repository holds files whose newest record was created later than
 * that date, it moves to that record's last event time written and identity. If the date is still
 * MinValue, it falls back to two days before now. The settings are read from the Exchange Online
 * path, while the files come from the MAAPI path.
 */
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.ExchangeOnline;
using Ellavan.Auditing.Services;
using System;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.O365.MailboxAudit
{ 
    public class MaapiMailboxAuditEventBookmarkProvider : IEventBookmarkProvider
    {
        private readonly ExchangeMaapiRepositoryPathManager repositoryPathManager;
        private readonly Guid managedObjectId;

        public MaapiMailboxAuditEventBookmarkProvider(string tenant, Guid moId)
        {
            managedObjectId = moId;
            repositoryPathManager = new ExchangeMaapiRepositoryPathManager(tenant, moId);
        }

        public EventBookmark ProvideBookmark()
        {
            DateTime lastEventRecordDateTime;
            string lastEventIdentity;
            DateTime lastEventTimeWritten;

            var hasFiles = GetLastRecordDateTimeFromFiles(repositoryPathManager.GetMaapiExchangePath(), out lastEventRecordDateTime, out lastEventIdentity, out lastEventTimeWritten);

            MailboxAuditCollectionSettingsManager auditAgentSettingsManager = new MailboxAuditCollectionSettingsManager(managedObjectId, repositoryPathManager.GetExchangeOnlinePath());
            auditAgentSettingsManager.Load();

            EventBookmark result = new EventBookmark();
            if (auditAgentSettingsManager.Settings.TimeWritten >= auditAgentSettingsManager.Settings.MaapiTimeWritten)
                result.EventDateTime = auditAgentSettingsManager.Settings.EventDate.ToUniversalTime();
            else
                result.EventDateTime = auditAgentSettingsManager.Settings.MaapiEventDate;

            // The check uses the record's creation time, but the bookmark takes its last event
            // time written.
            if (hasFiles && result.EventDateTime < lastEventRecordDateTime)
            {
                result.EventDateTime = lastEventTimeWritten;
                // Identity is set only on this path; the settings-based dates leave it at
                // EventBookmark's default.
                result.Identity = lastEventIdentity;
            }

            // Reached only when neither the settings nor the files gave a usable date.
            if (result.EventDateTime == DateTime.MinValue)
                result.EventDateTime = DateTime.UtcNow.AddDays(-2);

            Trace.TraceInformation($"MaapiMailboxAuditEventBookmarkProvider.ProvideBookmark: EventDateTime = '{result.EventDateTime}', Identity = '{result.Identity}'");

            return result;
        }

        private static bool GetLastRecordDateTimeFromFiles(string path, out DateTime last, out string lastEventGuid, out DateTime lastEventTimeWritten)
        {
            // These defaults are what the out values hold when the repository has no files and
            // false is returned.
            last = DateTime.MinValue;
            lastEventGuid = string.Empty;
            lastEventTimeWritten = DateTime.MinValue;

            MaapiRepositoryManager repositoryManager = new MaapiRepositoryManager(path);
            var files = repositoryManager.GetFiles();
            if (files.Any())
            {
                // Picks the file with the latest LastEventTimeWritten; on a tie First takes the
                // earliest one in GetFiles order.
                var lastEventTimeWrittenInLastFile = files.Max(x => x.LastEventTimeWritten);
                var record = files.First(x => x.LastEventTimeWritten == lastEventTimeWrittenInLastFile);
                last = record.CreationTime;
                lastEventGuid = record.LastEventGuid.ToString();
                lastEventTimeWritten = record.LastEventTimeWritten;

                Trace.TraceInformation($"MaapiExchangeEventBookmarkProvider.GetLastRecordDateTimeFromFiles: last = '{last}'");
                return true;
            }

            return false;
        }
    }
}

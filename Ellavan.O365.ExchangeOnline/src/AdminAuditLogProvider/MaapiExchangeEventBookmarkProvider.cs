/*
 * Decides where Maapi Exchange collection resumes for one scope. It lists the files of the Maapi
 * Exchange repository and takes the settings-stored date by comparing the Ps and Maapi times
 * written. The repository wins when its newest file was created after that date. When no date is
 * found at all, it falls back to two days before the current UTC time.
 */
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.Auditing.Services;
using Ellavan.O365.AzureAd.ManagementApi;
using System;
using System.Linq;
using System.Diagnostics;

namespace Ellavan.O365.ExchangeOnline.AdminAuditLogProvider
{
    public class MaapiExchangeEventBookmarkProvider : IEventBookmarkProvider
    {
        private readonly ExchangeMaapiRepositoryPathManager pathManager;
        private readonly Guid scopeId;

        public MaapiExchangeEventBookmarkProvider(string tenant, Guid manageObjectGuid)
        {
            pathManager = new ExchangeMaapiRepositoryPathManager(tenant, manageObjectGuid);
            scopeId = manageObjectGuid;
        }

        public EventBookmark ProvideBookmark()
        {
            // When the repository holds no files, pathExists is false and all three outs stay at
            // DateTime.MinValue or empty.
            bool pathExists = TryRetrieveBookmarkFromMaapiPath(pathManager.GetMaapiExchangePath(),
                                                                          out DateTime MaapiEventDate,
                                                                          out string MaapiEventIdentity,
                                                                          out DateTime MaapiTimeWritten);

            EventBookmark bookmark = new EventBookmark();

            var dcSM = new DataCollectionSettingsManager(scopeId, pathManager.GetExchangeOnlinePath());
            dcSM.Load();

            // Ties favour EventDate, and neither branch takes an Identity from settings.
            if (dcSM.Settings.PsTimeWritten >= dcSM.Settings.MaapiTimeWritten)
            {
                bookmark.EventDateTime = dcSM.Settings.EventDate;
            }
            else
            {
                bookmark.EventDateTime = dcSM.Settings.MaapiEventDate;
            }

            // The comparison is strict, so a creation date equal to the settings date changes
            // nothing. When the repository wins, the bookmark takes the file's
            // LastEventTimeWritten, not its CreationTime, together with its LastEventGuid.
            if (pathExists && bookmark.EventDateTime < MaapiEventDate )
            {
                 bookmark.EventDateTime = MaapiTimeWritten;
                 bookmark.Identity = MaapiEventIdentity;

            }

            // MinValue here means neither the settings nor the repository gave a date. A fresh
            // scope therefore starts from two days before now, in UTC.
            if (bookmark.EventDateTime == DateTime.MinValue)
            {
                bookmark.EventDateTime = DateTime.UtcNow.AddDays(-2);
            }

            Trace.TraceInformation("Event bookmark for 'ExchangeOnline' '{0}' '{1}'.", bookmark.EventDateTime, bookmark.Identity);
            return bookmark;
        }

        #region Utilities

        /// <summary>
        /// Picks the file with the largest LastEventTimeWritten. If several files share that
        /// maximum, First takes the earliest in GetFiles order. With files at 09:00 and 11:00, the
        /// 11:00 file supplies CreationTime, LastEventGuid and 11:00.
        /// </summary>
        private static bool TryRetrieveBookmarkFromMaapiPath(string path,
            out DateTime eventDate, out string identity, out DateTime timeWritten)
        {
            eventDate = DateTime.MinValue;
            identity = string.Empty;
            timeWritten = DateTime.MinValue;

            var repository = new AzureAd.ManagementApi.MaapiRepositoryManager(path);

            var files = repository.GetFiles();

            // Checking Any first keeps Max from throwing on an empty sequence.
            if (files.Any()) 
            {
                var maxLastEventTimeWritten = files.Max(e => (e.LastEventTimeWritten));
                var event_file = files.First(e => (e.LastEventTimeWritten == maxLastEventTimeWritten));
                eventDate = event_file.CreationTime;
                identity = event_file.LastEventGuid.ToString();
                timeWritten = event_file.LastEventTimeWritten;
                Trace.TraceInformation($"Event bookmark for 'ExchangeOnline' (retention) '{eventDate}'.");
                return true;
            }

            return false;
        }

        #endregion

    }
}

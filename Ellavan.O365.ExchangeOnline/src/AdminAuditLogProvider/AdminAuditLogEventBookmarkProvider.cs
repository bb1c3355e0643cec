/*
 * Decides where admin audit log collection resumes for one scope. ProvideBookmark takes the
 * position stored in the scope's data-collection settings, choosing between the Ps and Maapi
 * values by whichever was written later. It then lets an event from the admin audit log repository
 * override that position when the event is not older. The repository event is the first one the
 * reader returns whose EventId is not 1.
 */
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;
using System;
using System.Diagnostics;

namespace Ellavan.O365.ExchangeOnline.AdminAuditLogProvider
{
    class AdminAuditLogEventBookmarkProvider : IEventBookmarkProvider
    {
        /// <summary>
        /// Used only for GetExchangeOnlinePath, the folder under which both the settings and the
        /// repository are located.
        /// </summary>
        private readonly ExchangeMaapiRepositoryPathManager pathManager;
        private readonly Guid scopeId;

        public AdminAuditLogEventBookmarkProvider(string tenant, Guid manageObjectGuid)
        {
            pathManager = new ExchangeMaapiRepositoryPathManager(tenant, manageObjectGuid);
            scopeId = manageObjectGuid;
        }

        public EventBookmark ProvideBookmark()
        {
            var dcSM = new DataCollectionSettingsManager(scopeId, pathManager.GetExchangeOnlinePath());
            // Settings are read only after Load, so the comparisons below see the stored values.
            dcSM.Load();

            // The repository is read before any comparison. When it yields no qualifying event,
            // pathExists is false and the out values stay at DateTime.MinValue and empty.
            bool pathExists =
                TryRetrieveBookmarkFromMaapiPath(
                                new Ellavan.O365.ExchangeAuditServices.AdminAuditLog.AdminAuditLogRepositoryPathManager(
                                    scopeId, pathManager.GetExchangeOnlinePath()).GetRepositoryPath(),
                                out DateTime MaapiEventDate,
                                out string MaapiEventIdentity);

            var bookmark = new EventBookmark();
            // Ties go to the Ps side: equal times written select EventDate and EventIdentity.
            // Otherwise only MaapiEventDate is taken, and Identity keeps the EventBookmark
            // default.
            if (dcSM.Settings.PsTimeWritten >= dcSM.Settings.MaapiTimeWritten)
            {
                bookmark.EventDateTime = dcSM.Settings.EventDate;
                bookmark.Identity = dcSM.Settings.EventIdentity;
            }
            else
            {
                bookmark.EventDateTime = dcSM.Settings.MaapiEventDate;
            }

            // Uses <=, so an equal date still replaces the bookmark and brings its Identity. With
            // a settings date of 08:00, a repository event at 09:00 gives 09:00 and that event's
            // identity, while an event at 07:00 leaves 08:00 in place.
            if (pathExists && bookmark.EventDateTime <= MaapiEventDate)
            {
                bookmark.EventDateTime = MaapiEventDate;
                bookmark.Identity = MaapiEventIdentity;
                Trace.TraceInformation("Event bookmark for 'ExchangeOnline' '{0}' '{1}' will be used for last collect.", bookmark.EventDateTime, bookmark.Identity);
            }

            Trace.TraceInformation("Event bookmark for 'ExchangeOnline' '{0}' '{1}'.", bookmark.EventDateTime, bookmark.Identity);
            return bookmark;
        }

        #region Utilities

        /// <summary>
        /// Events with EventId 1 are skipped until another event appears, and that event's RunDate
        /// and Identity are reported. If the reader runs out first, lastEvent is null and false is
        /// returned with the defaults. The using block disposes the reader either way.
        /// </summary>
        private static bool TryRetrieveBookmarkFromMaapiPath(string path,
            out DateTime eventDate, out string identity)
        {
            Ellavan.ADA.ExchangeServer.AdminAuditLog.AdminAuditLogEvent lastEvent = null;
            eventDate = DateTime.MinValue;
            identity = string.Empty;

            using (IObjectReader<Ellavan.ADA.ExchangeServer.AdminAuditLog.AdminAuditLogEvent> reader =
                                                         new AdminAuditLogRepositoryReader(path))
            {
                while (true)
                {
                    lastEvent = reader.Read();
                    if (lastEvent == null)
                        break;

                    if (lastEvent.EventId == 1)
                        continue;

                    // Stops at the first qualifying event, so later events are never read.
                    break;
                }

                if (lastEvent != null)
                {
                    eventDate = lastEvent.RunDate;
                    identity = lastEvent.Identity;
                    return true;
                }
            }
            return false;
        }

        #endregion

    }
}

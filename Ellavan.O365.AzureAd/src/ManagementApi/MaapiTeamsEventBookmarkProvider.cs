/*
 * Derives the resume point for Teams audit collection from the event files already stored in the
 * managed object's short-term repository. Each call rescans the folder, so the bookmark reflects
 * files written since the previous call.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class MaapiTeamsEventBookmarkProvider : IEventBookmarkProvider
    {
        private readonly MsTeamsAuditLogRepositoryPathManager _pathManager;

        public MaapiTeamsEventBookmarkProvider(Guid managedObjectId, string shortTermPath)
        {
            _pathManager = new MsTeamsAuditLogRepositoryPathManager(managedObjectId, shortTermPath);
        }

        public EventBookmark ProvideBookmark()
        {
            var repositoryManager = new MaapiRepositoryManager(_pathManager.GetAuditLogPath());
            var files = repositoryManager.GetFiles();
            var bookmark = new EventBookmark();
            // With no files, the bookmark is returned with default values. When several files
            // share the newest time, First takes the earliest one in the repository's
            // creation-time order.
            if (files.Any())
            {
                bookmark.EventDateTime = files.Max(e => e.LastEventTimeWritten);
                var fileOfLastEvent = files.First(e => e.LastEventTimeWritten == bookmark.EventDateTime);
                bookmark.Identity = fileOfLastEvent.LastEventGuid.ToString();
                Trace.TraceInformation("Last event was delivered '{0:s}' guid '{1}'", bookmark.EventDateTime, bookmark.Identity);
            }
            return bookmark;
        }
    }
}

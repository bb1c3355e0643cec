/*
 * Finds where event collection should resume by reading the event files in one repository
 * directory and taking the latest LastEventTimeWritten together with the LastEventGuid of that
 * file. With no files it returns a new, unfilled EventBookmark.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class MaapiAzureAdEventBookmarkProvider : IEventBookmarkProvider
    {
        private readonly string repository;

        public MaapiAzureAdEventBookmarkProvider(string repository)
        {
            this.repository = repository;
        }

        public EventBookmark ProvideBookmark()
        {
            var fileManager = new MaapiRepositoryManager(this.repository);
            Collection<EventFile> files = fileManager.GetFiles();
            var bookmark = new EventBookmark();

            if (files.Any())
            {
                bookmark.EventDateTime = files.Max(e => e.LastEventTimeWritten);

                // When several files share the latest time, the first one in GetFiles order
                // supplies the Identity.
                EventFile lastFile = files.First(
                    e => e.LastEventTimeWritten == bookmark.EventDateTime);

                bookmark.Identity = lastFile.LastEventGuid.ToString();
            }

            return bookmark;
        }
    }
}

/*
 * Keeps a set of already-stored event ids and the latest stored timestamp, seeded from event files
 * created at or after a cutoff, so callers can test whether an event was seen before and record
 * new ones. The constructor filters the files by creation time and reads each one into an
 * EventFileContent holding its timestamp and ids. It then merges all ids into one set and takes
 * the largest timestamp as LastEventTime. Add and Contains both key an event by the id
 * BuildEventId builds from it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureAd.MsGraph
{
    public partial class MsGraphEventsCache<T> where T : MaapiAzureAdEvent
    {
        private DateTime latestTimeStamp;

        private readonly HashSet<string> storedEventIds;

        public MsGraphEventsCache(Collection<EventFile> eventFiles, DateTime cacheFrom)
        {
            // Filtering is inclusive, so a file created exactly at cacheFrom is read.
            ICollection<EventFileContent> eventsRead = Read(new HashSet<EventFile>(FilterEvents(eventFiles, cacheFrom)));
            storedEventIds = new HashSet<string>(eventsRead.SelectMany(ev => ev.GetIdsToStore()));

            // LastEventTime starts as the largest per-file timestamp: files stamped 10:00 and
            // 10:05 give 10:05.
            LastEventTime = eventsRead.Max(ev => ev.GetTimestampToStore());
        }

        public DateTime LastEventTime
        {
            get { return latestTimeStamp; }
            set { latestTimeStamp = value; }
        }

        /// <summary>
        /// Adding an id that is already present leaves the set unchanged, because HashSet ignores
        /// duplicates.
        /// </summary>
        public void Add(T evt) => storedEventIds.Add(BuildEventId(evt));

        public bool Contains(T evt) => storedEventIds.Contains(BuildEventId(evt));

        private IEnumerable<EventFile> FilterEvents(Collection<EventFile> eventFiles, DateTime date) => eventFiles.Where(e => e.CreationTime >= date);

        private static ICollection<EventFileContent> Read(IEnumerable<EventFile> fileNames)
        {
            List<EventFileContent> eventsRead = new List<EventFileContent>();

            foreach (EventFile fileName in fileNames)
            {
                eventsRead.Add(ReadEventFile(fileName));
            }

            return eventsRead;
        }

        private sealed class EventFileContent
        {
            private readonly DateTime timestamp;

            private readonly ICollection<string> ids;

            public EventFileContent(DateTime timestamp, ICollection<string> ids)
            {
                this.timestamp = timestamp;
                // The ids are copied into a new list, so later changes to the caller's collection
                // do not alter this content.
                this.ids = new List<string>(ids);
            }

            public DateTime GetTimestampToStore() => timestamp;

            public ICollection<string> GetIdsToStore() => ids;
        }
    }
}

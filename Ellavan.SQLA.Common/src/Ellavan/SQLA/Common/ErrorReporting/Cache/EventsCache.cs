// Written from its users (HealthProvider, EventThrottleCache, SyncTaskEventsCache); the original
// cache types were lost.
namespace Ellavan.SQLA.Common.ErrorReporting.Cache
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using Ellavan.SQLA.Common.ErrorReporting.Common;

    public interface IEventsCache
    {
        /// <summary>
        /// Returns true when the event should be written (it was not seen before).
        /// </summary>
        bool ProcessEvent(Event @event);

        IEnumerable<Event> GetEvents();

        void Reset();
    }

    /// <summary>
    /// Remembers the events already written so that repeats are dropped. With <see cref="FilePath"/>
    /// set, the seen events are kept in that file (and so survive the process); otherwise in memory.
    /// </summary>
    public abstract class EventsCache : IEventsCache
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<Event>));
        private readonly HashSet<Event> memoryEvents = new HashSet<Event>(new EventEqualityComparer());
        private readonly object syncRoot = new object();

        public string FilePath { get; set; }

        public bool ProcessEvent(Event @event)
        {
            lock (syncRoot)
                return ProcessEventInternal(@event);
        }

        public IEnumerable<Event> GetEvents()
        {
            lock (syncRoot)
                return GetEventsInternal();
        }

        public void Reset()
        {
            lock (syncRoot)
            {
                memoryEvents.Clear();
                if (!string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
                    File.Delete(FilePath);
            }
        }

        protected abstract bool ProcessEventInternal(Event @event);

        protected abstract IEnumerable<Event> GetEventsInternal();

        /// <summary>
        /// Returns false when there is no file store; otherwise <paramref name="result"/> tells
        /// whether the event is new.
        /// </summary>
        protected bool FileProcessEvent(Event @event, out bool result)
        {
            result = false;
            if (string.IsNullOrEmpty(FilePath))
                return false;

            var events = LoadFile();
            result = !events.Contains(@event, new EventEqualityComparer());
            if (result)
            {
                events.Add(@event);
                var folder = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                using (var stream = File.Create(FilePath))
                    serializer.Serialize(stream, events);
            }
            return true;
        }

        protected bool MemoryProcessEvent(Event @event)
        {
            return memoryEvents.Add(@event);
        }

        protected bool FileGetEvents(out IEnumerable<Event> events)
        {
            events = null;
            if (string.IsNullOrEmpty(FilePath))
                return false;

            events = LoadFile();
            return true;
        }

        protected IEnumerable<Event> MemoryGetEvents()
        {
            return memoryEvents.ToList();
        }

        private List<Event> LoadFile()
        {
            if (!File.Exists(FilePath))
                return new List<Event>();

            using (var stream = File.OpenRead(FilePath))
                return (List<Event>)serializer.Deserialize(stream);
        }
    }
}

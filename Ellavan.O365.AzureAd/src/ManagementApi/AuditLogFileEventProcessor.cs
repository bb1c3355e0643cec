/*
 * Turns subscription responses from the management API into audit log files in the repository
 * directory. Each response's content is converted to events, and duplicates are dropped: those
 * already in the shared cache, and the one whose id matches the bookmarked last event. The
 * optional filter then screens the rest, and the survivors are written to a temporary XML file.
 * That file is moved to a name built from the last processed event's id and time plus the capture
 * time. Initialize must run before the first response, because the bookmark sets both the cache
 * window and the skipped id. Written files are tracked as amend points, and older ones are deleted
 * once a newer time is reached.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi.ManagementApi;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

#endregion

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class AuditLogFileEventProcessor<T> : IEventProcessor
        where T : AuditLogEvent
    {
        /// <summary>
        /// Results come back through ref parameters, so the caller's running maximum and its id
        /// survive the call and can seed it.
        /// </summary>
        public delegate void LastEventSelector(IEnumerable<T> events, ref DateTime maxEventTime, ref Guid eventGuid);

        /// <summary>
        /// Replaceable selector used by the initial response handler; the constructor installs the
        /// default.
        /// </summary>
        internal LastEventSelector SelectLastEvent;
        private readonly string _fileRepositoryPath;
        private readonly SubscriptionType _subscriptionType;
        /// <summary>
        /// Files written so far with the time of their last event; read and changed only under a
        /// Monitor lock in AddAmendPoint.
        /// </summary>
        private readonly List<(DateTime  TimeWritten, string Path)> amendPoints = new List<(DateTime TimeWritten, string Path)>();
        /// <summary>
        /// Created on the first response rather than in the constructor, so it sees the time loaded
        /// by Initialize.
        /// </summary>
        private MaapiEventsCache<T> _cache;
        /// <summary>
        /// Id of the bookmarked event; an event with this id is never written again.
        /// </summary>
        private Guid _lastEventId;
        private IAuditLogEventConverter<T> _converter;
        private IAuditLogEventFilter<T> _eventFilter;
        private Ellavan.Auditing.Services.IEventBookmarkProvider _eventsBookmark;
        private EventRetentionManager _retentionManager;
        private Func<ICollection<SubscriptionContent>, SubscriptionContent> initialContentSelector;
        private DateTime lastEventTimeWritten;

        public AuditLogFileEventProcessor(
            string repository,
            SubscriptionType type,
            IAuditLogEventConverter<T> converter,
            IEventBookmarkProvider bookmarkProvider,
            EventRetentionManager retentionManager,
            IAuditLogEventFilter<T> filter = null)
        {
            // The default picks the first content item; a null collection yields null.
            initialContentSelector = collection => collection?.FirstOrDefault();
            // The strict comparison keeps the first event among ties. For example, A at 10:00, B
            // at 10:05 and C at 10:05 give 10:05 and B. If no event is later than the starting
            // value, both refs stay unchanged.
            SelectLastEvent = (IEnumerable<T> events, ref DateTime maxEventTime, ref Guid eventGuid) =>
            {
                foreach (var _event in events)
                    if (maxEventTime < _event.TimeWritten)
                    {
                        maxEventTime = _event.TimeWritten;
                        eventGuid = _event.Id;
                    }
            };
            _fileRepositoryPath = repository;
            _subscriptionType = type;
            _converter = converter;
            _eventFilter = filter;
            _eventsBookmark = bookmarkProvider;
            _retentionManager = retentionManager;
        }

        public Action<InitialSubcriptionResponse> InitialResponseHandler => InitialResponseHandlerImpl;

        public Func<ICollection<SubscriptionContent>, SubscriptionContent> InitialContentSelector
        {
            get => initialContentSelector;
            set => initialContentSelector = value;
        }


        public Action<SubscriptionResponse> ResponseHandler => ResponseHandlerImpl;

        public DateTime LastEventTimeWritten
        {
            get => lastEventTimeWritten;
            set => lastEventTimeWritten = value;
        }

        public bool SupportInitialResponse => true;

        /// <summary>
        /// If the bookmark identity is not a GUID, TryParse leaves _lastEventId as Guid.Empty.
        /// </summary>
        public void Initialize()
        {
            var bookmark = _eventsBookmark.ProvideBookmark();
            LastEventTimeWritten = bookmark.EventDateTime;
            Guid.TryParse(input: bookmark.Identity, out _lastEventId);
        }

        /// <summary>
        /// Writes a starting-point file that holds no events. Its name uses response.To, or the
        /// newest event time in the content when there is one. The id is Guid.Empty unless an event
        /// was found.
        /// </summary>
        private void InitialResponseHandlerImpl(InitialSubcriptionResponse response)
        {
            var lastEventId = Guid.Empty;
            var to = response.To;
            FileHelper.CreateDirectoryIfNotExists(directory: _fileRepositoryPath);
            var file = FileHelper.CreateTempFile(directory: _fileRepositoryPath);
            try
            {
                if (response.Content != null)
                {
                    var events = _converter.Convert(response.Content);
                    var maxTimeWritten = DateTime.MinValue;
                    SelectLastEvent(events, ref maxTimeWritten, ref lastEventId);
                    // Still MinValue means the content had no event later than MinValue, so the
                    // response's own To time is kept.
                    if (maxTimeWritten != DateTime.MinValue)
                        to = maxTimeWritten;
                }

                var destination = Path.Combine(_fileRepositoryPath, RepositoryManager.CreateFileName(lastEventId, to, DateTime.UtcNow));
                // The writer is opened and disposed without writing any item, so the file holds
                // only what the writer produces by itself.
                using (var output = new XmlWriter<MaapiAzureAdEvent>(path: file))
                {
                }

                FileHelper.MoveFileSafe(sourceFileName: file, destinationFileName: destination);
                Trace.TraceInformation(message: string.Format(format: Resources.LogCreateInitialFile, destination, to));
            }
            catch
            {
                // Removes the temporary file so a failed attempt leaves nothing behind, then
                // passes the error on.
                FileHelper.DeleteFileSafe(fileName: file);
                throw;
            }
        }

        private void ResponseHandlerImpl(SubscriptionResponse response)
        {
            // The cache is seeded with a window starting seven days before the bookmarked time.
            if (_cache == null)
                _cache = new MaapiEventsCache<T>(directory: _fileRepositoryPath, LastEventTimeWritten.AddDays(-7));
            // An empty response creates no file, though the cache has already been built by this
            // point.
            if (!response.Content.Any()) return;
            FileHelper.CreateDirectoryIfNotExists(directory: _fileRepositoryPath);
            var temporary = FileHelper.CreateTempFileName(directory: _fileRepositoryPath);
            T lastEvent = null;
            // Taken once so the file name records when this batch began, not when it finished.
            var capturedUtcNow = DateTime.UtcNow;
            var count = 0;
            try
            {
                using (var stream = File.OpenWrite(path: temporary))
                using (var output = new XmlWriter<T>(stream: stream))
                {
                    foreach (var serviceEvent in response.Content)
                        try
                        {
                            Trace.TraceInformation(format: Resources.LogContentTimeWritten, serviceEvent.TimeWritten);
                            TraceHelper.TraceVerbose(format: Resources.LogContentUrl, serviceEvent.Content.ToString());

                            foreach (var _event in _converter.Convert(serviceEvent))
                            {
                                // A duplicate is skipped before the filter runs, and it does not
                                // count as the last event.
                                if (!_cache.Contains(item: _event) && _event.Id != _lastEventId)
                                {
                                    if (_eventFilter == null || _eventFilter.Filter(auditLogEvent: _event))
                                    {
                                        _cache.Add(item: _event);
                                        output.Write(item: _event);
                                        count++;
                                        TraceHelper.TraceVerbose(
                                            message: string.Format(format: Resources.LogEventAdded,
                                                _event.Id,
                                                _event.Operation));
                                    }
                                    else
                                    {
                                        TraceHelper.TraceVerbose(
                                            message: string.Format(format: Resources.LogEventIgnoredByFilter, _event.Id,
                                                _event.Operation));
                                    }
                                }
                                else
                                {
                                    if (_event.Id == _lastEventId)
                                        TraceHelper.TraceVerbose(message: string.Format(format: Resources.LogEventFromCache, _event.Id, _event.TimeGenerated));
                                    // Skips both the write and the lastEvent update below.
                                    continue;
                                }

                                // Reached for every non-duplicate event, including ones the filter
                                // rejected. A batch whose events were all filtered out still
                                // produces a file, with a count of 0.
                                lastEvent = _event;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure in one content item is logged and the loop moves on to the
                            // next item. Events already written from the failed item stay in the
                            // file.
                            Trace.TraceWarning(message: string.Format(format: Resources.LogParsingError, serviceEvent, e));
                        }
                }
            }
            catch
            {
                FileHelper.DeleteFileSafe(fileName: temporary);
                throw;
            }

            // lastEvent is null only when every event was a duplicate or no content converted, so
            // the temporary file is discarded.
            if (lastEvent != null)
            {
                // The name uses the last event in processing order, which is not necessarily the
                // one with the latest TimeWritten.
                var destination = Path.Combine(_fileRepositoryPath, RepositoryManager.CreateFileName(id: lastEvent.Id, contentTime: lastEvent.TimeWritten, capturedUtcNow));
                FileHelper.MoveFileSafe(sourceFileName: temporary, destinationFileName: destination);
                Trace.TraceInformation(message: string.Format(format: Resources.LogCreateFile, destination, count));
                AddAmendPoint(path: destination, timewritten: lastEvent.TimeWritten, number: count);
            }
            else
            {
                Trace.TraceInformation(format: Resources.LogDeleteTemp, temporary);
                FileHelper.DeleteFileSafe(fileName: temporary);
            }
        }

        /// <summary>
        /// With number 0, the file is recorded and the cutoff is the newest time among all records.
        /// Otherwise the file is not recorded and the cutoff is its own time. Every recorded file
        /// older than the cutoff is then deleted and forgotten. For example, with records at 10:00
        /// and 10:05, a non-empty file at 10:05 deletes the 10:00 one and keeps 10:05. An empty
        /// file at 10:10 then deletes 10:05.
        /// </summary>
        private void AddAmendPoint(string path, DateTime timewritten, int number)
        {
            var _amendPoints = amendPoints;
            var lockTaken = false;
            try
            {
                // The ref flag lets the finally block release the lock only if it was actually
                // taken.
                Monitor.Enter(_amendPoints, ref lockTaken);
                DateTime currentMaxTime;
                if (number == 0) // For case of empty file we should save amend point only if it exist.
                {
                    amendPoints.Add((timewritten, path));
                    currentMaxTime = amendPoints.Max(item => item.TimeWritten);
                }
                else
                {
                    currentMaxTime = timewritten;
                }

                amendPoints.ForEach(action: (point) =>
                {
                    //-Delete files earlier than currentMaxTime. 
                    //point.TimeWritten== currentMaxTime -should be saved coz it doesn't consists all events if it wasn't empty. 
                    if (point.TimeWritten < currentMaxTime)
                    {
                        Trace.TraceInformation(message: Resources.LogAmendRemove + point.Path);
                        FileHelper.DeleteFileSafe(fileName: point.Path);
                    }
                });
                // Uses the same cutoff as the deletion loop, so the list and the disk stay in
                // step.
                amendPoints.RemoveAll(match: (item) => item.TimeWritten < currentMaxTime);
            }
            finally
            {
                if (lockTaken) Monitor.Exit(_amendPoints);
            }
        }

        public void DoRetention()
        {
            _retentionManager.PerformRetention();
        }

        public SubscriptionType SubscriptionType => _subscriptionType;
    }
}

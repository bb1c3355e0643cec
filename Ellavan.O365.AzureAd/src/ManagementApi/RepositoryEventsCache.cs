using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// Implements cache of existed UniqueId of events in repository for specified period. 
    /// The Collection is created by reading repository files.
    /// </summary>
    internal class RepositoryEventsCache<T> where T : AuditLogEvent
    {
        private readonly MaapiRepositoryManager _repository;
        private readonly DateTime _cacheFromTime;

        /// <summary>
        /// Null until the first Add or Contains call; the repository is read only then, and only
        /// once.
        /// </summary>
        private HashSet<Guid> _uniqueIdCache;

        /// <param name="cacheFromTime">Events collected after this time will be added to cache</param>
        public RepositoryEventsCache(string repositoryFolder, DateTime cacheFromTime)
        {
            _repository = new MaapiRepositoryManager(repositoryFolder);
            // Stored as UTC because the repository filter compares against DateTime.UtcNow.
            _cacheFromTime = cacheFromTime == DateTime.MinValue ? cacheFromTime : cacheFromTime.ToUniversalTime();
        }

        /// <summary>
        /// Add event to the Collection
        /// </summary>
        public void Add(T evt)
        {
            CreateCacheIfNeeded().Add(evt.Id);
        }

        /// <summary>
        /// Returns true if event UniqueId is in the Collection
        /// </summary>
        public bool Contains(T evt)
        {
            return CreateCacheIfNeeded().Contains(evt.Id);
        }

        /// <summary>
        /// Returns cache instance and create it from the repository if it does not exist
        /// </summary>
        private HashSet<Guid> CreateCacheIfNeeded()
        {
            if (_uniqueIdCache != null)
                return _uniqueIdCache;
            // Assigned before FillCache runs, because FillCache calls Contains, which would
            // otherwise re-enter this method and fill again.
            _uniqueIdCache = new HashSet<Guid>();
            FillCache(_cacheFromTime);
            return _uniqueIdCache;
        }

        /// <summary>
        /// Fill cache with events collected from repository folder
        /// </summary>
        private void FillCache(DateTime fromTime)
        {
            // A MinValue start time means no repository reading; the cache then holds only events
            // added later.
            if (fromTime == DateTime.MinValue)
                return;

            // Files are selected by the time of their last written event, from just after fromTime
            // up to now inclusive.
            var files = _repository.GetFiles(fromTime, DateTime.UtcNow);
            if (!files.Any())
                return;

            foreach (var eventFile in files)
            {
                using (var reader = new XmlReader<T>(eventFile.FileName))
                {
                    T eventData;
                    // ReadEvent returns null at the end of a file, which ends the loop; the null
                    // itself is never cached.
                    do
                    {
                        eventData = reader.ReadEvent();

                        if (eventData != null)
                        {
                            // The same Id may appear in several files; it is stored once and later
                            // copies are only traced.
                            if (!Contains(eventData))
                            {
                                _uniqueIdCache.Add(eventData.Id);
                                TraceHelper.TraceDebug($"Adding {eventData} to cache");
                            }
                            else
                            {
                                TraceHelper.TraceDebug($"Skipping {eventData} because uniqueId already in cache");
                            }
                        }
                    } while (eventData != null);
                }
            }
        }
    }
}

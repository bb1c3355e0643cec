/*
 * Keeps one lazily created event cache per key for each of two event types, each backed by a file
 * under a per-key folder below a root folder. GetEventCache and GetNotParsedEventCache both go
 * through TryCreateCache, which either returns the cache stored for the key or builds a persistent
 * collection for the file, loads it, wraps it with the injected cache factory and stores it.
 * DeleteCache disposes and forgets both caches for a key and then removes the key's folder,
 * logging rather than throwing on common file system errors. Dispose releases every cache still
 * held in the two dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using Common.Logging;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core
{
    public class FileEventCacheManager<TKey, TEvent, TCustomEvent> : IKeyedEventCacheManager<TKey, TEvent, TCustomEvent>, IDisposable
        where TEvent : class
        where TCustomEvent : class
    {
        /// <summary>
        /// Read only when a key's cache is first built; a comparer set later does not reach caches
        /// already stored, and null falls back to EqualityComparer&lt;T&gt;.Default.
        /// </summary>
        public IEqualityComparer<TEvent> EventComparer { get; set; }
        public IEqualityComparer<TCustomEvent> CustomEventComparer { get; set; }

        /// <summary>
        /// The cache factory, log factory and lock policy are checked for null here, while the
        /// folder, file names and data factory are stored as given and first used when a cache is
        /// built or deleted.
        /// </summary>
        public FileEventCacheManager(string rootFolder, string eventFileName, string customEventFileName, 
            DataSetAccessorFactory dataFactory, IEventCacheFactory eventCacheFactory, ILogEventFactory logEventFactory, ILockPolicy lockPolicy)
        {
            if(null == eventCacheFactory)
                throw new ArgumentNullException("eventCacheFactory");
            if(null == logEventFactory)
                throw new ArgumentNullException("logEventFactory");
            if(null == lockPolicy)
                throw new ArgumentNullException("lockPolicy");
            
            _rootFolder = rootFolder;
            _eventFileName = eventFileName;
            _customEventFileName = customEventFileName;

            _eventCaches = new Dictionary<TKey, IEventCache<TEvent>>();
            _customEventCaches = new Dictionary<TKey, IEventCache<TCustomEvent>>();

            _dataFactory = dataFactory;
            _eventCacheFactory = eventCacheFactory;
            _logEventFactory = logEventFactory;
            _lockPolicy = lockPolicy;

            EventComparer = null;
            CustomEventComparer = null;
        }

        public IEventCache<TEvent> GetEventCache(TKey key)
        {
            // For root "cache", key 42 and event file "events.xml", the default sub folder gives
            // the path cache/42/events.xml.
            return TryCreateCache(_eventCaches, key, EventComparer, k => Path.Combine(GetCacheFolder(k), _eventFileName), _eventCacheFactory);
        }

        public IEventCache<TCustomEvent> GetNotParsedEventCache(TKey key)
        {
            // Uses the same factory and per-key folder as GetEventCache, but its own dictionary,
            // comparer and file name.
            return TryCreateCache(_customEventCaches, key, CustomEventComparer, GetCustomEventCacheFilePath, _eventCacheFactory);
        }

        public void DeleteCache(TKey key)
        {
            DeleteCacheCore(key);
        }

        /// <summary>
        /// Both dictionary entries go before the folder, so their caches are disposed before their
        /// files are deleted; a later Get for the key builds a new cache from whatever file
        /// remains.
        /// </summary>
        protected virtual void DeleteCacheCore(TKey key)
        {
            RemoveCacheItem(key, _eventCaches);
            RemoveCacheItem(key, _customEventCaches);

            var folder = GetCacheFolder(key);
            DeleteCacheFolder(folder);
        }

        protected static void RemoveCacheItem<TKey2, T>(TKey2 key, IDictionary<TKey2, T> items)
            where T : class, IDisposable
        {
            if(items == null)
                throw new ArgumentNullException("items");

            // A missing key yields null here, so deleting a key that never had a cache only skips
            // this step.
            var item = items.TryGetValue(key);
            if(item != null)
            {
                // The entry is removed before Dispose, so a Dispose that throws still leaves the
                // dictionary without the entry.
                items.Remove(key);
                item.Dispose();
            }
        }

        public void Lock()
        {
            // The dictionaries have no guard of their own; Lock and Unlock only pass through to
            // the injected policy.
            _lockPolicy.Lock();
        }

        public void Unlock()
        {
            _lockPolicy.Unlock();
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            //NOTE : "See Exception-Safety in Generic Types": http://msdn.microsoft.com/en-us/library/vstudio/gg598926.aspx
            //The finalizer only releases unmanaged resources. The managed resources should implement
            //IDisposable so that exceptions escape into the client's code.
            //
            //Note that if an object's Dispose method is called by finalization, the exception thrown within it 
            //will be silently ignored.

            if(!disposing)
                return;
            
            // Both dictionaries are walked in full, each cache going through
            // Utils.SafeDisposeManagedResource with true as its second argument.
            _eventCaches.ForEach(p => Utils.SafeDisposeManagedResource(p.Value, true));
            _customEventCaches.ForEach(p => Utils.SafeDisposeManagedResource(p.Value, true));
        }

        protected virtual string GetCacheSubFolder(TKey key)
        {
            // Overridable so subclasses can map keys to other folder names; by default key 42
            // becomes the sub folder "42".
            return key.ToString();
        }

        protected string GetCacheFolder(TKey key)
        {
            return Path.Combine(_rootFolder, GetCacheSubFolder(key));
        }

        protected DataSetAccessorFactory GetDataFactory()
        {
            return _dataFactory;
        }

        private string GetCustomEventCacheFilePath(TKey key)
        {
            var folder = GetCacheFolder(key);
            return Path.Combine(folder, _customEventFileName);
        }

        private static IPersistentCollection<T> CreateCollection<T>(
            DataSetAccessorFactory factory, string path)
            where T : class
        {
            var data = factory.GetDataSet<T>(path, false);
            var collection = new HashSet<T>();
            // The holder gets a NoLockPolicy instead of the manager's own lock policy.
            var lockPolicy = new NoLockPolicy();
            var collectionHolder = new PersistentCollectionHolder<T>(collection, lockPolicy, data);
            
            return collectionHolder;
        }

        /// <summary>
        /// Builds at most one cache per key: a hit returns the stored cache, and a miss builds,
        /// loads, wraps and stores one, so later calls return that same instance.
        /// </summary>
        private IEventCache<T> TryCreateCache<T>(IDictionary<TKey, IEventCache<T>> cacheHashtable, TKey key, IEqualityComparer<T> comparer,
            Func<TKey, string> pathCombiner, IEventCacheFactory factory) 
            where T : class
        {
            var cache = cacheHashtable.TryGetValue(key);

            if(cache == null)
            {
                var path = pathCombiner(key);
                var eventCollection = CreateCollection<T>(_dataFactory, path);
                
                // IOException, UnauthorizedAccessException and SerializationException are passed
                // to the helper along with the path and log factory.
                PersistentCollectionHelper.TryLoadCollection2(eventCollection, path, null, _logEventFactory,
                    typeof (IOException), typeof (UnauthorizedAccessException), typeof (SerializationException));

                cache = factory.Create(eventCollection, comparer ?? EqualityComparer<T>.Default);
                // Add, not the indexer, so a key already present would throw; the earlier lookup
                // makes that the case only if the dictionary changes between the two steps.
                cacheHashtable.Add(key, cache);
            }
            return cache;
        }

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        private readonly string _rootFolder;
        private readonly string _eventFileName;
        private readonly string _customEventFileName;
        /// <summary>
        /// Keyed by TKey with its default equality, so keys whose ToString results match but which
        /// differ as keys get separate caches sharing one folder.
        /// </summary>
        private readonly IDictionary<TKey, IEventCache<TEvent>> _eventCaches;
        private readonly IDictionary<TKey, IEventCache<TCustomEvent>> _customEventCaches;
        private readonly DataSetAccessorFactory _dataFactory;
        private readonly IEventCacheFactory _eventCacheFactory;
        private readonly ILogEventFactory _logEventFactory;
        private readonly ILockPolicy _lockPolicy;

        private static void DeleteCacheFolder(string folder)
        {
            Exception exception = null;

            try
            {
                // The second argument asks FileUtils for a recursive delete of the folder and its
                // files.
                FileUtils.DeleteDirectory(folder, true);
            }
            catch(ArgumentException expection)
            {
                exception = expection;
            }
            catch(IOException expection)
            {
                exception = expection;
            }
            catch(NotSupportedException expection)
            {
                exception = expection;
            }
            catch(UnauthorizedAccessException expection)
            {
                exception = expection;
            }
            
            //NOTE : Just logging an event, there is no reason to process this exception, 
            //cause nothing can be done here with it.
            if(exception != null)
                Log.Error(String.Format(CultureInfo.InvariantCulture, 
                    "Failed to delete folder '{0}'. The folder is skipped and will be left on disk.", folder), exception);
        }
    }
}

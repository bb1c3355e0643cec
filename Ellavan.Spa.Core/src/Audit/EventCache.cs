// Written from its callers (171 ServiceHostProxy, ConfigurationSynchronizer, StoreEventsTask,
// BackgroundTaskManagerHelper, SharePointEventFileWriter, EventWriterHolder): the instance's caches of
// SharePoint data: the view events of each site collection not yet written (a file event cache per site
// collection, 141's FileEventCacheManager) and the groups and roles of each audited site collection
// (kept in files under the cache folder and saved every SaveCachePeriod by StoreEventsTask).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Logging;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using EllaVan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>The event caches of the site collections.</summary>
    public interface IEventCacheManager<TEvent, TCustomEvent> : IKeyedEventCacheManager<SiteKey, TEvent, TCustomEvent>
    {
    }

    /// <summary>Writes events of one kind and caches them per site collection.</summary>
    public interface ISharePointEventWriter<TEvent, TCustomEvent>
    {
        IDataSetWriter<TEvent> EventWriter { get; }

        IEventCacheManager<TEvent, TCustomEvent> Cache { get; }
    }

    /// <summary>Values (of ids TValueId) of each key, kept in a file.</summary>
    public interface IPersistentKeyedValueCollection<TKey, TValueId, TValue> : ILockPolicy
    {
        ICollection<TKey> Keys { get; }

        void Add(TKey key, ICollection<TValue> values);

        bool Remove(TKey key);

        void Clear();

        /// <summary>Saves the collection; a failure is written to the log writer and gives false.</summary>
        bool TrySave(IDataSetWriter<LogEventInfo> logWriter, string collectionName);

        /// <summary>Saves the collection when it changed since it was read or saved.</summary>
        void Flush();

        /// <summary>Reads the collection (its items stored as TItem); a failure is written to the log writer and gives false.</summary>
        bool TryLoadCollection<TItem>(string collectionName, IDataSetWriter<LogEventInfo> logWriter);
    }

    public interface ICacheDataManager
    {
        IEventCacheManager<ViewEvent, CustomSharePointEvent> GetViewEventCacheManager();

        IPersistentKeyedValueCollection<SiteKey, int, SharePointGroup> GetGroups();

        string GetGroupsCollectionName();

        IPersistentKeyedValueCollection<SiteKey, int, SharePointRole> GetRoles();

        string GetRolesCollectionName();
    }

    public sealed class CacheDataManager : ICacheDataManager, IDisposable
    {
        private static readonly Version DataSetVersion = new Version(1, 0);
        private static readonly Encoding DataSetEncoding = new UTF8Encoding(false);

        private readonly ViewEventCacheManager viewEventCacheManager;
        private readonly PersistentKeyedValueCollection<SiteKey, int, SharePointGroup> groups;
        private readonly PersistentKeyedValueCollection<SiteKey, int, SharePointRole> roles;

        /// <param name="directory">The cache folder.</param>
        /// <param name="savePeriod">How long changed groups and roles may stay unsaved (Flush saves them sooner).</param>
        /// <param name="loadCache">Read the stored groups and roles now.</param>
        public CacheDataManager(string directory, TimeSpan savePeriod, bool loadCache)
        {
            if (directory == null)
                throw new ArgumentNullException(nameof(directory));
            viewEventCacheManager = new ViewEventCacheManager(Path.Combine(directory, "ViewEvents"));
            groups = new PersistentKeyedValueCollection<SiteKey, int, SharePointGroup>(Path.Combine(directory, GetGroupsCollectionName() + ".dat"));
            roles = new PersistentKeyedValueCollection<SiteKey, int, SharePointRole>(Path.Combine(directory, GetRolesCollectionName() + ".dat"));
            if (loadCache)
            {
                groups.TryLoadCollection<SerializableKeyValuePair<SiteKey, ICollection<SharePointGroup>>>(GetGroupsCollectionName(), null);
                roles.TryLoadCollection<SerializableKeyValuePair<SiteKey, ICollection<SharePointRole>>>(GetRolesCollectionName(), null);
            }
        }

        public IEventCacheManager<ViewEvent, CustomSharePointEvent> GetViewEventCacheManager() => viewEventCacheManager;

        public IPersistentKeyedValueCollection<SiteKey, int, SharePointGroup> GetGroups() => groups;

        public string GetGroupsCollectionName() => "SharePointGroups";

        public IPersistentKeyedValueCollection<SiteKey, int, SharePointRole> GetRoles() => roles;

        public string GetRolesCollectionName() => "SharePointRoles";

        public void Dispose()
        {
            groups.Flush();
            roles.Flush();
            viewEventCacheManager.Dispose();
        }

        /// <summary>The view events of each site collection in their own folder (by the site collection's id).</summary>
        private sealed class ViewEventCacheManager : IEventCacheManager<ViewEvent, CustomSharePointEvent>, IDisposable
        {
            private readonly FileEventCacheManager<string, ViewEvent, CustomSharePointEvent> cache;

            public ViewEventCacheManager(string directory)
            {
                cache = new FileEventCacheManager<string, ViewEvent, CustomSharePointEvent>(
                    directory, "View{0:yyyyMMdd}", "NotParsedView{0:yyyyMMdd}",
                    new DataSetAccessorFactory(DataSetVersion, DataSetEncoding),
                    new EventCacheFactory(), new Ellavan.Spa.Core.Logging.LogEventFactory(), new MonitorResourceLock());
            }

            public IEventCache<ViewEvent> GetEventCache(SiteKey key) => cache.GetEventCache(key.Id.ToString());

            public IEventCache<CustomSharePointEvent> GetNotParsedEventCache(SiteKey key) => cache.GetNotParsedEventCache(key.Id.ToString());

            public void DeleteCache(SiteKey key) => cache.DeleteCache(key.Id.ToString());

            public void Lock() => cache.Lock();

            public void Unlock() => cache.Unlock();

            public void Dispose() => cache.Dispose();
        }
    }

    public sealed class PersistentKeyedValueCollection<TKey, TValueId, TValue> : IPersistentKeyedValueCollection<TKey, TValueId, TValue>
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        private readonly PersistentDictionary<TKey, ICollection<TValue>> items;
        private readonly ILockPolicy lockPolicy = new MonitorResourceLock();
        private bool changed;

        public PersistentKeyedValueCollection(string fileName)
        {
            items = new PersistentDictionary<TKey, ICollection<TValue>>(fileName, new Version(1, 0), true, null, false);
        }

        public ICollection<TKey> Keys => items.Keys;

        public void Add(TKey key, ICollection<TValue> values)
        {
            items.Remove(key);
            items.Add(key, values);
            changed = true;
        }

        public bool Remove(TKey key)
        {
            var removed = items.Remove(key);
            changed |= removed;
            return removed;
        }

        public void Clear()
        {
            items.Clear();
            changed = true;
        }

        public bool TrySave(IDataSetWriter<LogEventInfo> logWriter, string collectionName)
        {
            return Try(items.Save, logWriter, collectionName, "save");
        }

        public void Flush()
        {
            if (changed)
                TrySave(null, null);
        }

        public bool TryLoadCollection<TItem>(string collectionName, IDataSetWriter<LogEventInfo> logWriter)
        {
            if (!items.IsExists())
                return true;
            return Try(items.Load, logWriter, collectionName, "load");
        }

        public void Lock() => lockPolicy.Lock();

        public void Unlock() => lockPolicy.Unlock();

        private bool Try(Action action, IDataSetWriter<LogEventInfo> logWriter, string collectionName, string verb)
        {
            try
            {
                action();
                changed = false;
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Runtime.Serialization.SerializationException)
            {
                Log.Error(string.Format("Cannot {0} {1}.", verb, collectionName), e);
                var factory = new Ellavan.Spa.Core.Logging.LogEventFactory();
                logWriter?.AppendRecord(verb == "save" ? factory.CannotSaveCacheItemsEvent(collectionName, e.Message) : factory.CannotLoadCacheItemsEvent(collectionName, e.Message));
                return false;
            }
        }
    }
}

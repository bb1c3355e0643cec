/*
 * Serves Teams object properties by merging a read-only snapshot with the real-time store, and
 * caches each merged result by object Guid and by internal id. The first lookup calls InitIndexes,
 * which loads every real-time team context once into two in-memory indexes; later lookups read
 * those indexes instead of the store. Each GetObjectProperties overload queues the snapshot
 * context and then any cached real-time contexts. It builds a composite with the inherited
 * CreateCompositeContext and wraps it in UpdatedObjectPropertiesContext. It then records the
 * result under the other key too when that key is known, so either key finds it next time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class TeamsRealTimeStorage : RealTimeStorage, ITeamsObjectPropertiesStorage
    {
        public const string InstanceId = "BA25E23B-4258-4B68-A031-EA0378107DF6";

        /// <summary>
        /// Merged results keyed by object Guid; a null entry records a lookup that found nothing,
        /// so that Guid is not merged again.
        /// </summary>
        private readonly Dictionary<Guid, IObjectPropertiesContext> nonArchivedId = new Dictionary<Guid, IObjectPropertiesContext>();
        /// <summary>
        /// Merged results keyed by internal id, filled by both overloads; the string overload also
        /// stores null for misses.
        /// </summary>
        private readonly Dictionary<string, IObjectPropertiesContext> nonArchivedInternalId = new Dictionary<string, IObjectPropertiesContext>();

        /// <summary>
        /// Real-time contexts loaded by InitIndexes; this field stays null until the first lookup,
        /// and InitIndexes checks that null so it runs only once.
        /// </summary>
        private Dictionary<Guid, IObjectPropertiesContext> cachedGuidIndex;
        private Dictionary<string, IObjectPropertiesContext> cachedInternalIdIndex;

        /// <summary>
        /// May be null, in which case lookups use only the real-time cache.
        /// </summary>
        private TeamsSnapshotReadOnlyStorage teamsSnapshotReadOnlyStorage;

        public TeamsRealTimeStorage(string repositoryDumpPath, TeamsSnapshotReadOnlyStorage storage) : base(repositoryDumpPath, storage)
        {
            teamsSnapshotReadOnlyStorage = storage;
        }

        protected TeamsRealTimeStorage(TeamsSnapshotReadOnlyStorage storage, IRealTimeDBStorage dbStorage) : base(storage, dbStorage)
        {
            teamsSnapshotReadOnlyStorage = storage;
        }

        /// <summary>
        /// Returns the merged properties for a team Guid, or null when no composite can be built;
        /// the result, null included, is cached in nonArchivedId.
        /// </summary>
        public IObjectPropertiesContext GetObjectProperties(Guid objectGuid)
        {
            InitIndexes();

            IObjectPropertiesContext value;

            if (!nonArchivedId.TryGetValue(objectGuid, out value))
            {
                var properties = new Queue<IObjectPropertiesContext>();
                if (teamsSnapshotReadOnlyStorage != null)
                {
                    value = teamsSnapshotReadOnlyStorage.GetObjectProperties(objectGuid);
                    if (value != null)
                    {
                        TraceHelper.TraceDebug($"Adding {value.Count()} properties for {objectGuid} from teams snapshot");
                        properties.Enqueue(value);
                    }
                }

                // The real-time context is queued after the snapshot one, so
                // CreateCompositeContext receives snapshot first, cache second.
                if (cachedGuidIndex.TryGetValue(objectGuid, out value))
                {
                    TraceHelper.TraceDebug($"Adding {value.Count()} properties for {objectGuid} from teams cache");
                    properties.Enqueue(value);
                }

                // Called even when the queue is empty; a null result takes the warning branch and
                // is still cached below.
                value = CreateCompositeContext(objectGuid, properties);
                if (value != null)
                {
                    value = new UpdatedObjectPropertiesContext(value);

                    // Registering under the internal id lets a later GetObjectProperties(string)
                    // return this same object; an existing entry, even a cached null, is kept.
                    if (value.TryGetPropertyValue(WellKnownAuditedObjectProperties.InternalId, out var internalId))
                    {
                        TraceHelper.TraceDebug($"Found internal Id {internalId}");
                        if (!nonArchivedInternalId.ContainsKey(internalId))
                        {
                            nonArchivedInternalId.Add(internalId, value);
                        }
                    }
                }
                else
                {
                    Trace.TraceWarning($"Failed to obtain properties for team name {objectGuid}");
                }

                nonArchivedId[objectGuid] = value;
            }

            return value;
        }

        /// <summary>
        /// Resolves a team by internal id like the Guid overload, but takes the object Guid from
        /// the first queued context so it can also pull in the Guid-keyed real-time entry.
        /// </summary>
        public IObjectPropertiesContext GetObjectProperties(string internalId)
        {
            InitIndexes();

            IObjectPropertiesContext value;

            if (!nonArchivedInternalId.TryGetValue(internalId, out value))
            {
                var properties = new Queue<IObjectPropertiesContext>();
                if (teamsSnapshotReadOnlyStorage != null)
                {
                    value = teamsSnapshotReadOnlyStorage.GetObjectProperties(internalId);
                    if (value != null)
                    {
                        TraceHelper.TraceDebug($"Adding {value.Count()} properties for {value.ObjectId} with internalId {internalId} from teams snapshot");
                        properties.Enqueue(value);
                    }
                }

                if (cachedInternalIdIndex.TryGetValue(internalId, out value))
                {
                    TraceHelper.TraceDebug($"Adding {value.Count()} properties for {value.ObjectId} from teams cache");
                    properties.Enqueue(value);
                }

                if (properties.Any())
                {
                    // First() is the snapshot context when the snapshot found the team, otherwise
                    // the real-time one; for example, a snapshot miss plus a cache hit takes the
                    // Guid from the cache entry.
                    var guid = properties.First().ObjectId;
                    if (cachedGuidIndex.TryGetValue(guid, out value))
                    {
                        TraceHelper.TraceDebug($"Adding {value.Count()} properties for {value.ObjectId} from teams cache");
                        properties.Enqueue(value);
                    }
                    value = new UpdatedObjectPropertiesContext(CreateCompositeContext(properties.First().ObjectId, properties));
                }
                else
                {
                    // With nothing queued there is no Guid to build from, so the miss becomes
                    // null.
                    value = null;
                }
                // Stored before the null check so that misses are remembered too.
                nonArchivedInternalId[internalId] = value;

                if (value != null)
                {
                    TraceHelper.TraceDebug($"Adding teams in cached index for guid {value.ObjectId}");
                    // Cross-registers under the Guid unless an entry already exists, which may be
                    // a null left by an earlier Guid miss.
                    if (!nonArchivedId.ContainsKey(value.ObjectId))
                    {
                        nonArchivedId.Add(value.ObjectId, value);
                    }
                }
                else
                {
                    Trace.TraceWarning($"Failed to obtain properties for group with InteranlId{internalId}");
                }
            }

            return value;
        }

        /// <summary>
        /// True when the internal id resolves to a non-null merged context; the lookup also caches
        /// its result.
        /// </summary>
        public bool Contains(string internalId)
        {
            InitIndexes();
            return GetObjectProperties(internalId) != null;
        }

        /// <summary>
        /// Loads all real-time team contexts once. A context without an internal id goes into
        /// neither index, and for duplicate keys the first context read wins.
        /// </summary>
        private void InitIndexes()
        {
            if (cachedGuidIndex != null)
            {
                return;
            }

            cachedGuidIndex = new Dictionary<Guid, IObjectPropertiesContext>();
            cachedInternalIdIndex = new Dictionary<string, IObjectPropertiesContext>();
            var criteria = new SearchRequest();
            var searchCriteria = new SearchCriteria { SearchedAttribute = SearchedAttribute.ObjectId };
            searchCriteria.Value.SetValue("UPN");
            criteria.Criteria.Add(searchCriteria);

            // This method call will force caching all real-time teams properties in the RAM to avoid multiple read-write opertions for single team properties.
            var props = realTimeStorage.GetObjectProperties(criteria);
            foreach (var teamProperties in props)
            {
                teamProperties.TryGetPropertyValue(WellKnownAuditedObjectProperties.DisplayName, out var teamsName);

                TraceHelper.TraceDebug($"Adding {teamProperties.ObjectId} with {teamsName} with {teamProperties.Count()} properties in the cached index");
	            if (teamProperties.TryGetPropertyValue(WellKnownAuditedObjectProperties.InternalId, out var internalId))
                {
                    TraceHelper.TraceDebug($"Found internal Id {internalId}");
                    if (!cachedInternalIdIndex.ContainsKey(internalId))
                    {
                        cachedInternalIdIndex.Add(internalId, teamProperties);
                    }

                    // Guid indexing sits inside the internal-id check, so a context reaches the
                    // Guid index only if it has an internal id.
                    if (!cachedGuidIndex.ContainsKey(teamProperties.ObjectId))
                    {
                        cachedGuidIndex.Add(teamProperties.ObjectId, teamProperties);
                    }
                }
            }
        }
    }
}

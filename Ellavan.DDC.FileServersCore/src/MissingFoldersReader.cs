/*
 * Turns cached per-path classification results into DataClassificationObject entries for a data
 * discovery configuration. Read logs the cache size and times the pass. InternalRead walks the
 * cache in batches of the configured CacheBatch size and passes each batch to
 * MergeClassifications. Results gather in one dictionary keyed by the cache key, which also
 * becomes each object's PageUrl.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.CommonAPI.Common;
using Ellavan.DDC.FileServersCore;

internal sealed class MissingFoldersReader : IMissingFoldersReader
{
	public MissingFoldersReader(IDictionary<string, MissingObjectCache> cache, ILogWriter logger)
	{
		Cache = cache;
		Logger = logger;
	}

	/// <summary>
	/// Retrieves path with classifications for all processed files without results for the data discovery configuration
	/// </summary>
	public IEnumerable<DataClassificationObject> Read(DataDiscoveryConfiguration configuration)
	{
		Logger.TraceInformation(Resources.Messages.MissingFilesReader_0, Cache.Count);

		using (var timeDiag = new TimeDiagnostic(Logger))
		{
			// InternalRead builds its result eagerly, so the timing scope covers all batching and
			// merging, not a later enumeration by the caller.
			return InternalRead(configuration);
		}
	}

	private IEnumerable<DataClassificationObject> InternalRead(DataDiscoveryConfiguration configuration)
	{
		var objects = new Dictionary<string, DataClassificationObject>();
		var cachedData = Cache;
		// An empty cache yields an empty array without reading the configuration's batch size.
		if (!cachedData.Any())
		{
			return new DataClassificationObject[0];
		}

		foreach (var batch in cachedData.Batch(configuration.CoreConfiguration.MatchingSettings.CacheBatch))
		{
			KeyValuePair<string, MissingObjectCache>[] localCache;
			using (var timeDiag = new TimeDiagnostic(Logger))
			{
				// The batch is materialized once so that counting and ToDictionary do not
				// enumerate it twice.
				localCache = batch.ToArray();

				Logger.TraceInformation(Resources.Messages.MissingFilesReader_1, localCache.Count());

				MergeClassifications(localCache.ToDictionary(l => l.Key, l => l.Value), objects);
			}
		}

		return objects.Values;
	}

	private void MergeClassifications(IDictionary<string, MissingObjectCache> processedLocalObjects, IDictionary<string, DataClassificationObject> missingObjects)
	{
		foreach (var localobj in processedLocalObjects)
		{
			var data = ConstructDataClassificationObject(localobj.Key, localobj.Value);
			if (!missingObjects.ContainsKey(localobj.Key))
			{
				missingObjects.Add(localobj.Key, data);
			}

			// An entry already stored under the key is united with the new classifications instead
			// of being replaced.
			missingObjects[localobj.Key].Union(data);
		}
	}

	private DataClassificationObject ConstructDataClassificationObject(string id, MissingObjectCache localobj)
	{
		// Classifications are copied into a new list, so adding to or removing from it does not
		// change the cached sequence.
		var classificationObject = new DataClassificationObject
		{
			PageUrl = id,
			Classifications = localobj.Classifications.ToList()
		};

		return classificationObject;
	}

	private bool AreRecentSuccessfullyProcessed(DataClassificationObject m, DataClassificationObject value)
	{
		return m.HasNewClassifications(value.Classifications);
	}

	private IDictionary<string, MissingObjectCache> Cache { get; set; }

	private ILogWriter Logger { get; set; }
}

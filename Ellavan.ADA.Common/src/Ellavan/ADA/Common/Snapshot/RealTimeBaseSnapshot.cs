/*
 * Presents a base snapshot and an alert-dump change file as one store of object properties, looked
 * up by Guid or by path string. RealTimeReadOnlyStorage layers the two read-only storages and
 * folds every context found for an id into one composite, snapshot values first and alert-dump
 * values after them. The subclass for Guid ids enumerates objects from both sources.
 * RealTimeStorage opens the snapshot and a copy of the alert-dump file on first lookup and caches
 * the tracked contexts it hands out. It writes changed and deleted objects back to the alert-dump
 * file when the cache grows past a size limit or on Dispose, then drops its text storages so the
 * next lookup reloads them from the rewritten file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Common.Snapshot
{
	/// <summary>
	/// Enumerates objects of both storages, merging each snapshot object with any alert-dump
	/// entries for the same id.
	/// </summary>
	public class RealTimeReadOnlyStorageObjectId : RealTimeReadOnlyStorage<Guid>
	{
		public RealTimeReadOnlyStorageObjectId(IObjectPropertiesReadOnlyStorage<Guid> alertDumpStorage, IObjectPropertiesReadOnlyStorage<Guid> snapshotStorage)
			: base(alertDumpStorage, snapshotStorage)
		{
		}

		public override IEnumerable<IObjectPropertiesContext> StorageObjects
		{
			get
			{
				// Holds ids already merged in the first pass, so the second pass skips them; the
				// second pass also adds to it so a repeated alert-dump id is yielded once.
				HashSet<Guid> hashSet = new HashSet<Guid>();
				foreach (IObjectPropertiesContext currentObjectContext in this.SnapshotStorage.StorageObjects)
				{
					// The snapshot context is queued before the alert-dump contexts, so
					// CreateCompositeContext applies the change values after the snapshot values.
					Queue<IObjectPropertiesContext> contexts = new Queue<IObjectPropertiesContext>();
					contexts.Enqueue(currentObjectContext);
					List<IObjectPropertiesContext> list = this.AlertDumpStorage.GetObjectProperties(currentObjectContext.ObjectId).ToList<IObjectPropertiesContext>();
					if (list.Count > 0)
					{
						hashSet.Add(currentObjectContext.ObjectId);
						foreach (IObjectPropertiesContext item in list)
						{
							contexts.Enqueue(item);
						}
					}
					if (contexts.Count > 0)
					{
						// The first queued context is the snapshot object, so the composite takes
						// its id.
						yield return new TrackedPropertiesContext(RealTimeReadOnlyStorage<Guid>.CreateCompositeContext(contexts.First<IObjectPropertiesContext>().ObjectId, contexts));
					}
				}
				// Second pass: objects that exist only in the alert dump, or whose snapshot entry
				// was not merged above.
				foreach (IObjectPropertiesContext currentObjectContext2 in this.AlertDumpStorage.StorageObjects)
				{
					if (hashSet.Contains(currentObjectContext2.ObjectId))
					{
						continue;
					}
					hashSet.Add(currentObjectContext2.ObjectId);
					Queue<IObjectPropertiesContext> contexts2 = new Queue<IObjectPropertiesContext>();
					List<IObjectPropertiesContext> changeContexts = this.AlertDumpStorage.GetObjectProperties(currentObjectContext2.ObjectId).ToList<IObjectPropertiesContext>();
					if (changeContexts.Count > 0)
					{
						foreach (IObjectPropertiesContext changeContext in changeContexts)
						{
							contexts2.Enqueue(changeContext);
						}
					}
					if (contexts2.Count > 0)
					{
						yield return new TrackedPropertiesContext(RealTimeReadOnlyStorage<Guid>.CreateCompositeContext(contexts2.First<IObjectPropertiesContext>().ObjectId, contexts2));
					}
				}
			}
		}
	}
	public class RealTimeReadOnlyStorage<T> : IObjectPropertiesReadOnlyStorage<T>
	{
		/// <summary>
		/// allowDuplicates false makes GetObjectProperties reject an id for which the snapshot
		/// storage returns more than one context.
		/// </summary>
		public RealTimeReadOnlyStorage(IObjectPropertiesReadOnlyStorage<T> alertDumpStorage, IObjectPropertiesReadOnlyStorage<T> snapshotStorage, bool allowDuplicates = true)
		{
			this.AlertDumpStorage = alertDumpStorage;
			this.SnapshotStorage = snapshotStorage;
			this.allowDuplicates = allowDuplicates;
		}

		/// <summary>
		/// Collects snapshot contexts, then alert-dump contexts, and returns one composite per
		/// distinct ObjectId, or an empty array when nothing is found.
		/// </summary>
		public IEnumerable<IObjectPropertiesContext> GetObjectProperties(T id)
		{
			List<IObjectPropertiesContext> list = new List<IObjectPropertiesContext>();
			if (this.SnapshotStorage != null && this.SnapshotStorage.Contains(id))
			{
				foreach (IObjectPropertiesContext context in this.SnapshotStorage.GetObjectProperties(id))
				{
					list.Add(context);
				}
			}
			// When duplicates are rejected, the alert dump is not consulted at all and the caller
			// gets an empty result.
			if (!this.allowDuplicates && list.Count > 1)
			{
				Trace.TraceWarning(string.Format("There are snapshots for id {0}, some of which contain information from quick search", id));
				return new IObjectPropertiesContext[0];
			}
			if (this.AlertDumpStorage.Contains(id))
			{
				foreach (IObjectPropertiesContext item in this.AlertDumpStorage.GetObjectProperties(id))
				{
					list.Add(item);
				}
			}
			if (!list.Any<IObjectPropertiesContext>())
			{
				return new IObjectPropertiesContext[0];
			}
			// Grouping keeps list order, so in each group the snapshot contexts come before the
			// alert-dump ones. For example, snapshot name=A and alert name=B for one object give
			// one composite in which B is applied last. A path lookup matching two objects yields
			// two composites. The Select is deferred, so each enumeration builds new contexts.
			return list.GroupBy((IObjectPropertiesContext a) => a.ObjectId).Select((IGrouping<Guid, IObjectPropertiesContext> grp) => new TrackedPropertiesContext(RealTimeReadOnlyStorage<T>.CreateCompositeContext(grp.Key, grp)));
		}

		/// <summary>
		/// Returns null for an empty sequence; otherwise feeds every pair of every context, in
		/// sequence order, into one new context carrying the given id.
		/// </summary>
		protected static IObjectPropertiesContext CreateCompositeContext(Guid objectGuid, IEnumerable<IObjectPropertiesContext> contexts)
		{
			if (!contexts.Any<IObjectPropertiesContext>())
			{
				return null;
			}
			ObjectPropertiesContext objectPropertiesContext = new ObjectPropertiesContext(objectGuid);
			foreach (IObjectPropertiesContext objectPropertiesContext2 in contexts)
			{
				foreach (KeyValuePair<string, string> pair in objectPropertiesContext2)
				{
					objectPropertiesContext.UpdatePropertyValue(pair.Key, pair.Value);
				}
			}
			return objectPropertiesContext;
		}

		/// <summary>
		/// The base type cannot enumerate its objects; RealTimeReadOnlyStorageObjectId overrides
		/// this.
		/// </summary>
		public virtual IEnumerable<IObjectPropertiesContext> StorageObjects
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public bool Contains(T id)
		{
			return this.AlertDumpStorage.Contains(id) || this.SnapshotStorage.Contains(id);
		}

		protected IObjectPropertiesReadOnlyStorage<T> AlertDumpStorage;

		protected IObjectPropertiesReadOnlyStorage<T> SnapshotStorage;

		private readonly bool allowDuplicates;
	}
	/// <summary>
	/// Read-write view: lookups go through the merged snapshot views, and every context it returns
	/// for a Guid is a tracked one held in alertDumpCache until BackupCache writes it out.
	/// </summary>
	public class RealTimeStorage : IObjectPropertiesStorage, IObjectPropertiesReadOnlyStorage<Guid>, IObjectPropertiesReadOnlyStorage<string>, IDisposable
	{
		/// <summary>
		/// Base snapshot indexed by object id; built once by TransferMzlToFile and disposed only in
		/// Dispose.
		/// </summary>
		private ObjectPropertiesReadOnlyStorage<Guid> idReadOnlyStorageSnapshot;

		private ObjectPropertiesReadOnlyStorage<string> pathReadOnlyStorageSnapshot;

		/// <summary>
		/// Alert-dump storages built from a temporary copy of the change file; set to null by
		/// BackupCache so they are reloaded.
		/// </summary>
		private ObjectPropertiesReadOnlyStorage<Guid> txtIdStorageSnapshot;

		private ObjectPropertiesReadOnlyStorage<string> txtPathStorageSnapshot;

		/// <summary>
		/// Merged views over the storages above, rebuilt lazily after BackupCache clears them.
		/// </summary>
		private IObjectPropertiesReadOnlyStorage<Guid> idViewStorageSnapshot;

		private IObjectPropertiesReadOnlyStorage<string> pathViewStorageSnapshot;

		private string domain;

		private Ellavan.ADA.Common.Repository.Repository repository;

		private readonly DateTime timeOfSnapshot;

		private readonly string alertDumpFile;

		private bool isMzlTransferred;

		/// <summary>
		/// Tracked contexts already handed out, by object id; their changed properties are what
		/// BackupCache writes.
		/// </summary>
		private Dictionary<Guid, TrackedPropertiesContext> alertDumpCache = new Dictionary<Guid, TrackedPropertiesContext>();

		/// <summary>
		/// Ids passed to Delete; BackupCache leaves them out of the rewritten file.
		/// </summary>
		private HashSet<Guid> deletedObjects = new HashSet<Guid>();

		public RealTimeStorage(string domain, Ellavan.ADA.Common.Repository.Repository repository, DateTime timeOfSnapshot)
		{
			this.domain = domain;
			this.repository = repository;
			this.timeOfSnapshot = timeOfSnapshot;
			this.alertDumpFile = StringFunctions.MakeAlertDumpFileName(repository.RealTimeDirectory);
		}

		/// <summary>
		/// Order matters: the snapshot is indexed once, the alert dump is reloaded whenever
		/// BackupCache has cleared it, and the view is rebuilt over the current pair, with the
		/// alert dump as its change storage.
		/// </summary>
		private IObjectPropertiesReadOnlyStorage<Guid> GetIdReadOnlySnapshot()
		{
			if (!this.isMzlTransferred)
			{
				this.TransferMzlToFile(this.domain, this.repository, this.timeOfSnapshot);
				this.isMzlTransferred = true;
			}
			if (this.txtIdStorageSnapshot == null)
			{
				this.GetIdSnapshotsFromFile(this.domain, this.repository);
			}
			if (this.idViewStorageSnapshot == null)
			{
				// Duplicates are rejected for ids, so one id never yields more than one snapshot
				// context.
				this.idViewStorageSnapshot = new RealTimeReadOnlyStorage<Guid>(this.txtIdStorageSnapshot, this.idReadOnlyStorageSnapshot, false);
			}
			return this.idViewStorageSnapshot;
		}

		private IObjectPropertiesReadOnlyStorage<string> GetPathReadOnlySnapshot()
		{
			if (!this.isMzlTransferred)
			{
				this.TransferMzlToFile(this.domain, this.repository, this.timeOfSnapshot);
				this.isMzlTransferred = true;
			}
			// GetIdSnapshotsFromFile fills both the id and path text storages, so either getter
			// loads them.
			if (this.txtPathStorageSnapshot == null)
			{
				this.GetIdSnapshotsFromFile(this.domain, this.repository);
			}
			if (this.pathViewStorageSnapshot == null)
			{
				// Paths allow duplicates, so several contexts for one path are grouped per object
				// instead of rejected.
				this.pathViewStorageSnapshot = new RealTimeReadOnlyStorage<string>(this.txtPathStorageSnapshot, this.pathReadOnlyStorageSnapshot, true);
			}
			return this.pathViewStorageSnapshot;
		}

		/// <summary>
		/// Copies the alert-dump file to a temporary file under synchronization, then indexes each
		/// line of the copy by id and by path.
		/// </summary>
		private void GetIdSnapshotsFromFile(string domain, Ellavan.ADA.Common.Repository.Repository repository)
		{
			string tmpAlerts = null;
			if (File.Exists(this.alertDumpFile))
			{
				SynchronizationHelper.SynchronousRun(delegate
				{
					tmpAlerts = FileHelper.CreateTempFileName(repository.RealTimeDirectory);
					FileHelper.CopyFileSafe(StringFunctions.MakeAlertDumpFileName(repository.RealTimeDirectory), tmpAlerts);
				}, "Reading timestamp from " + PropertyValueStorageFactory.RealTimeMutexPrefix + " file associated with domain " + domain, false);
			}
			// When no change file exists, an empty temporary file is opened instead.
			if (tmpAlerts == null)
			{
				tmpAlerts = FileHelper.CreateTempFileName(repository.RealTimeDirectory);
			}
			PositionableStreamReader positionableStreamReader = PropertyValueStorageFactory.OpenTempFile(tmpAlerts, Encoding.UTF8);
			SnapshotMapBuilder3 idMapBuilder = new SnapshotMapBuilder3();
			PropertiesMapBuilder pathMapBuilder = new PropertiesMapBuilder();
			while (!positionableStreamReader.EndOfStream)
			{
				// The position is read before ReadLine, so each map entry points at the start of
				// its line.
				long position = positionableStreamReader.Position;
				string text = positionableStreamReader.ReadLine();
				SnapshotMapData snapshotMapData = SnapshotMapDataFactory.Create(text, position);
				idMapBuilder.Append(snapshotMapData, text);
				pathMapBuilder.Append(snapshotMapData, text);
			}
			// Both text storages read through the same reader.
			this.txtIdStorageSnapshot = new SnapshotPropertiesStorage<Guid>(idMapBuilder.BuildMap(), positionableStreamReader);
			this.txtPathStorageSnapshot = new SnapshotPropertiesStorage<string>(pathMapBuilder.BuildMap(), positionableStreamReader);
		}

		private void TransferMzlToFile(string domain, Ellavan.ADA.Common.Repository.Repository repository, DateTime timeOfSnapshot)
		{
			// Indexes the snapshot taken at timeOfSnapshot the same way, line by line, into id and
			// path maps.
			PositionableStreamReader positionableStreamReader = PropertyValueStorageFactory.OpenSnapshotFile(timeOfSnapshot, repository, domain);
			SnapshotMapBuilder3 idMapBuilder = new SnapshotMapBuilder3();
			PropertiesMapBuilder pathMapBuilder = new PropertiesMapBuilder();
			while (!positionableStreamReader.EndOfStream)
			{
				long position = positionableStreamReader.Position;
				string text = positionableStreamReader.ReadLine();
				SnapshotMapData snapshotMapData = SnapshotMapDataFactory.Create(text, position);
				idMapBuilder.Append(snapshotMapData, text);
				pathMapBuilder.Append(snapshotMapData, text);
			}
			this.idReadOnlyStorageSnapshot = new SnapshotReadOnlyStorage<Guid>(idMapBuilder.BuildMap(), positionableStreamReader, domain, false);
			this.pathReadOnlyStorageSnapshot = new SnapshotReadOnlyStorage<string>(pathMapBuilder.BuildMap(), positionableStreamReader, domain, false);
		}

		/// <summary>
		/// Creates an empty tracked context for an id found in neither the snapshot view nor the
		/// cache; a second call for the same id throws.
		/// </summary>
		private IObjectPropertiesContext UpdateSubtreeInMemory(Guid objectGuid)
		{
			if (this.GetIdReadOnlySnapshot().Contains(objectGuid) || this.alertDumpCache.ContainsKey(objectGuid))
			{
				throw new Exception(string.Format("Repeated attempt to put in updated object Id {0}", objectGuid));
			}
			TrackedPropertiesContext objectPropertiesStorage = new TrackedPropertiesContext(new ObjectPropertiesContext(objectGuid));
			// The size check runs before the add, so if it empties the cache the new entry is
			// still kept.
			this.CalculateMemoryConsumptionAndBackupIfNecessary();
			this.alertDumpCache.Add(objectGuid, objectPropertiesStorage);
			return objectPropertiesStorage;
		}

		/// <summary>
		/// Drops any cached context for the id and records it as deleted; returns false if it was
		/// already recorded.
		/// </summary>
		public bool Delete(Guid objectId)
		{
			this.alertDumpCache.Remove(objectId);
			return this.deletedObjects.Add(objectId);
		}

		/// <summary>
		/// Copies only the names the tracked context reports as changed.
		/// </summary>
		private static void CopyUncachedProperties(IObjectPropertiesContext context, TrackedPropertiesContext storagePropertyValue)
		{
			foreach (string text in storagePropertyValue.GetChangedNames())
			{
				context.UpdatePropertyValue(text, storagePropertyValue.GetPropertyValue(text));
			}
		}

		private static bool HasNotCachedProperties(Dictionary<Guid, TrackedPropertiesContext> alertDumpCache)
		{
			return alertDumpCache.Any((KeyValuePair<Guid, TrackedPropertiesContext> pair) => pair.Value.GetChangedNames().Any<string>());
		}

		/// <summary>
		/// Cached ids return the same tracked instance on every call, so changes build up on it.
		/// Unknown ids get a new empty context. Known ids get the first merged context wrapped for
		/// tracking and cached.
		/// </summary>
		public IEnumerable<IObjectPropertiesContext> GetObjectProperties(Guid objectGuid)
		{
			if (this.alertDumpCache.ContainsKey(objectGuid))
			{
				return new List<IObjectPropertiesContext>
				{
					this.alertDumpCache[objectGuid]
				};
			}
			if (!this.GetIdReadOnlySnapshot().Contains(objectGuid))
			{
				return new List<IObjectPropertiesContext>
				{
					this.UpdateSubtreeInMemory(objectGuid)
				};
			}
			List<IObjectPropertiesContext> list = this.GetIdReadOnlySnapshot().GetObjectProperties(objectGuid).ToList<IObjectPropertiesContext>();
			// Empty when the view rejected the id because its snapshot has duplicates.
			if (!list.Any<IObjectPropertiesContext>())
			{
				return new IObjectPropertiesContext[0];
			}
			TrackedPropertiesContext objectPropertiesStorage = new TrackedPropertiesContext(list.First<IObjectPropertiesContext>());
			this.CalculateMemoryConsumptionAndBackupIfNecessary();
			this.alertDumpCache.Add(objectGuid, objectPropertiesStorage);
			return new List<IObjectPropertiesContext>
			{
				objectPropertiesStorage
			};
		}

		public IEnumerable<IObjectPropertiesContext> GetObjectProperties(string dn)
		{
			// The cache is searched first, matching the path property case-insensitively. Contexts
			// from the path view below are returned as they are and are not cached.
			KeyValuePair<Guid, TrackedPropertiesContext> keyValuePair = this.alertDumpCache.FirstOrDefault((KeyValuePair<Guid, TrackedPropertiesContext> pair) => dn.EqualsCaseInsensitive(pair.Value.GetPropertyValue(ResourceStrings.GetString(-1403023491))));
			if (keyValuePair.Value != null)
			{
				return new List<IObjectPropertiesContext>
				{
					keyValuePair.Value
				};
			}
			return this.GetPathReadOnlySnapshot().GetObjectProperties(dn);
		}

		public IEnumerable<IObjectPropertiesContext> StorageObjects
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public bool Contains(Guid objectId)
		{
			return this.alertDumpCache.ContainsKey(objectId) || this.GetIdReadOnlySnapshot().Contains(objectId);
		}

		public bool Contains(string dn)
		{
			return this.GetPathReadOnlySnapshot().Contains(dn) || this.alertDumpCache.FirstOrDefault((KeyValuePair<Guid, TrackedPropertiesContext> pair) => dn.EqualsCaseInsensitive(pair.Value.GetPropertyValue(ResourceStrings.GetString(-1403023491)))).Value != null;
		}

		/// <summary>
		/// BackupCache runs first because it reads txtIdStorageSnapshot, which is disposed
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			this.BackupCache();
			ObjectPropertiesReadOnlyStorage<Guid> snapshotReadOnlyStorage = this.idReadOnlyStorageSnapshot;
			if (snapshotReadOnlyStorage != null)
			{
				snapshotReadOnlyStorage.Dispose();
			}
			ObjectPropertiesReadOnlyStorage<string> snapshotReadOnlyStorage2 = this.pathReadOnlyStorageSnapshot;
			if (snapshotReadOnlyStorage2 != null)
			{
				snapshotReadOnlyStorage2.Dispose();
			}
			ObjectPropertiesReadOnlyStorage<Guid> snapshotMapData = this.txtIdStorageSnapshot;
			if (snapshotMapData != null)
			{
				snapshotMapData.Dispose();
			}
			ObjectPropertiesReadOnlyStorage<string> snapshotMapData2 = this.txtPathStorageSnapshot;
			if (snapshotMapData2 == null)
			{
				return;
			}
			snapshotMapData2.Dispose();
		}

		/// <summary>
		/// Sums GetTotalLength over the cache. For example, two contexts of 30,000,000 each give
		/// 60,000,000, which is above 50,000,000 and triggers a write.
		/// </summary>
		private void CalculateMemoryConsumptionAndBackupIfNecessary()
		{
			long totalLength = 0L;
			foreach (KeyValuePair<Guid, TrackedPropertiesContext> keyValuePair in this.alertDumpCache)
			{
				totalLength += keyValuePair.Value.GetTotalLength();
			}
			if (totalLength > 50000000L)
			{
				this.BackupCache();
			}
		}

		private void BackupCache()
		{
			// If nothing in the cache is changed and nothing is deleted, the cache is just dropped
			// and no file is written.
			if (!RealTimeStorage.HasNotCachedProperties(this.alertDumpCache) && this.deletedObjects.Count == 0)
			{
				this.alertDumpCache.Clear();
				return;
			}
			// If the alert dump was never loaded, nothing is written and the cache and deletions
			// are kept.
			if (this.txtIdStorageSnapshot != null)
			{
				// Writes to a backup-named file first and moves it over the alert-dump file only
				// after writing completes.
				string tempFile = FileHelper.CreateBackupFileName(this.alertDumpFile);
				// A copy, so entries matched to existing lines can be removed, leaving only
				// objects new to the file.
				Dictionary<Guid, TrackedPropertiesContext> dictionary = new Dictionary<Guid, TrackedPropertiesContext>(this.alertDumpCache);
				using (FileStream fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					using (StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
					{
						// Rewrites each existing alert-dump object that is not deleted, with the
						// changed cached values copied onto it.
						foreach (IObjectPropertiesContext objectPropertiesContext in this.txtIdStorageSnapshot.StorageObjects)
						{
							if (!this.deletedObjects.Contains(objectPropertiesContext.ObjectId))
							{
								if (dictionary.ContainsKey(objectPropertiesContext.ObjectId))
								{
									RealTimeStorage.CopyUncachedProperties(objectPropertiesContext, dictionary[objectPropertiesContext.ObjectId]);
									dictionary.Remove(objectPropertiesContext.ObjectId);
								}
								string line = AlertDumpStringConvertor.ConvertToAlertDumpString(objectPropertiesContext, true, null);
								streamWriter.WriteLine(line);
							}
						}
						// Remaining entries are objects absent from the file; each is written with
						// its changed properties only.
						if (dictionary.Any<KeyValuePair<Guid, TrackedPropertiesContext>>())
						{
							foreach (KeyValuePair<Guid, TrackedPropertiesContext> keyValuePair in dictionary)
							{
								if (!this.deletedObjects.Contains(keyValuePair.Key))
								{
									ObjectPropertiesContext propertyValueContext = new ObjectPropertiesContext(keyValuePair.Key);
									RealTimeStorage.CopyUncachedProperties(propertyValueContext, keyValuePair.Value);
									string line = AlertDumpStringConvertor.ConvertToAlertDumpString(propertyValueContext, true, null);
									streamWriter.WriteLine(line);
								}
							}
						}
					}
				}
				// The cache is emptied, so tracked contexts handed out earlier are no longer
				// written by later backups. The text storages and both views are dropped so the
				// next lookup reloads from the new file.
				this.alertDumpCache.Clear();
				this.deletedObjects.Clear();
				this.txtPathStorageSnapshot.Dispose();
				this.txtPathStorageSnapshot = null;
				this.idViewStorageSnapshot = null;
				this.pathViewStorageSnapshot = null;
				this.txtIdStorageSnapshot.Dispose();
				this.txtIdStorageSnapshot = null;
				// The move runs under the same synchronization as the copy in
				// GetIdSnapshotsFromFile.
				SynchronizationHelper.SynchronousRun(delegate
				{
					FileHelper.MoveFileSafe(tempFile, this.alertDumpFile);
				}, "Reading timestamp from " + PropertyValueStorageFactory.RealTimeMutexPrefix + " file associated with domain " + this.domain, false);
			}
		}
	}
}

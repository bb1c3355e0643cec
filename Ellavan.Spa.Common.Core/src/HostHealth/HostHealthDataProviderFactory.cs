/*
 * Builds health data providers at three levels, host, container and item, each over its own view
 * of one shared HostHealthData store. It also supplies the default JSON file store for that
 * record. Every provider receives the factory's lock policy and the value LazyLoading has at the
 * moment of creation. Item providers also pass through HealthDataStorageLimitingDecorator, which
 * skips writes that change nothing coarse. Host providers use a nested accessor that writes only
 * the summary fields back into the full record.
 */
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.ItemHealth;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Core.HostHealth
{
	public class HostHealthDataProviderFactory
	{
		static readonly Encoding Utf8Encoding = new UTF8Encoding(false);

		private bool lazyLoading;
		private readonly ILockPolicy lockPolicy;

		public HostHealthDataProviderFactory(ILockPolicy lockPolicy)
		{
			this.lockPolicy = lockPolicy;

			// Each Create method reads LazyLoading when it runs, so changing it later affects only
			// providers created afterwards.
			LazyLoading = false;
		}

		public bool LazyLoading
		{
			get { return lazyLoading; }
			set { lazyLoading = value; }
		}

		public IHealthDataProvider CreateItem(IStorageAccessor<HostHealthData> storageAccessor, ResourceWrapper<IDataSetWriter<LogEventInfo>> context, string containerId, string itemId)
		{
			// Item chain: provider, then the limiting decorator, then the item accessor, then the
			// shared host store. Only item writes are filtered by the decorator.
			return new HealthDataProvider(new HealthDataStorageLimitingDecorator(new ItemHealthDataStorageAccessor(storageAccessor, containerId, itemId)), LazyLoading, context, lockPolicy);
		}

		public IHealthDataProvider CreateContainer(IStorageAccessor<HostHealthData> storageAccessor, ResourceWrapper<IDataSetWriter<LogEventInfo>> context, string containerId)
		{
			// Container providers get no limiting decorator, so each Set rewrites the host record.
			return new HealthDataProvider(new ContainerHealthDataStorageAccessor(containerId, storageAccessor), LazyLoading, context, lockPolicy);
		}

		public IHealthDataProvider Create(IStorageAccessor<HostHealthData> storageAccessor, ResourceWrapper<IDataSetWriter<LogEventInfo>> context)
		{
			var provider = new HealthDataProvider(new HostHealthDataStorageAccessor (storageAccessor), LazyLoading, context, lockPolicy);

			return provider;
		}

		public static string GetDefaultFileName (string path)
		{
			// The file name is fixed, so all callers given the same directory share one file.
			return Path.Combine(path, AssemblyProperties.HostStat);
		}

		public IStorageAccessor<HostHealthData> GetDefaultStorageAccessor (string fileName)
		{
			// Writes UTF-8 without a byte order mark, overwrites a leftover temporary file, and uses
			// the shared lock policy so all providers serialize access to the one file.
			return new FileStorageAccessor<HostHealthData> (fileName, Utf8Encoding, new JsonObjectSerializer<HostHealthData> (), overwriteIfExists:true, lockPolicy:lockPolicy);
		}

		/// <summary>
		/// Provides access to the host-level HealthData of host health storage.
		/// </summary>
		sealed class HostHealthDataStorageAccessor : IStorageAccessor<HealthData>
		{
			private readonly IStorageAccessor<HostHealthData> target;

			public HostHealthDataStorageAccessor(IStorageAccessor<HostHealthData> target)
			{
				this.target = target;
			}

			public HealthData Get()
			{
				// The stored HostHealthData is returned as its base type, with its container map
				// still attached.
				return target.Get();
			}

			public void Set(HealthData value)
			{
				// Set reloads the full record and copies in only the event summary and
				// not-reported levels. Stored version, task flags and container entries are kept,
				// and the caller's values for those flags are ignored.
				var binValues = target.Get();

				binValues.LogEventsSummary.Assign(value.LogEventsSummary);
				binValues.NotReportedLogLevels.Assign(value.NotReportedLogLevels);

				target.Set(binValues);
			}

			public void Delete()
			{
				// Delete removes the entire host record, including every container entry, unlike
				// the container accessor, which removes one entry.
				target.Delete();
			}
		}
	}
}

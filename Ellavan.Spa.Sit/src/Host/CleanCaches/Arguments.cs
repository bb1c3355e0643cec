/*
 * Bundles what the cache-cleaning task needs: the impersonation cache, a provider of container
 * configurations keyed by container Guid, and the persistent collection-data dictionary. Each
 * argument goes through Throw.IfNullElseReturn with its parameter name before it is stored, so a
 * missing dependency is rejected when the arguments are built rather than midway through a run.
 * The task reads the provider itself and passes the other two straight into CacheCleaner.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;

namespace Ellavan.Spa.Sit.Host.CleanCaches
{
	internal class Arguments : TaskArguments
	{
		private readonly ImpersonationCache impersonationCache;
		/// <summary>
		/// A provider is stored rather than a dictionary, so the configuration is read by the task
		/// on each run through TryGet, not fixed when the arguments are built.
		/// </summary>
		private readonly IProvider<Dictionary<Guid, ContainerConfiguration>> containersConfigurationProvider;
		private readonly PersistentDictionary<Guid, CollectionData> collectionDataPersistentDictionary;

		public Arguments(
			ImpersonationCache impersonationCache,
			IProvider<Dictionary<Guid, ContainerConfiguration>> containersConfigurationProvider,
			PersistentDictionary<Guid, CollectionData> collectionDataPersistentDictionary
		)
		{
			this.impersonationCache = Throw.IfNullElseReturn(impersonationCache, nameof(impersonationCache));
			this.containersConfigurationProvider = Throw.IfNullElseReturn(containersConfigurationProvider, nameof(containersConfigurationProvider));
			this.collectionDataPersistentDictionary = Throw.IfNullElseReturn(
				collectionDataPersistentDictionary,
				nameof(collectionDataPersistentDictionary)
			);
		}

		public ImpersonationCache ImpersonationCache
		{
			get { return impersonationCache; }
		}

		public IProvider<Dictionary<Guid, ContainerConfiguration>> ContainersConfigurationProvider
		{
			get { return containersConfigurationProvider; }
		}

		public PersistentDictionary<Guid, CollectionData> CollectionDataPersistentDictionary
		{
			get { return collectionDataPersistentDictionary; }
		}
	}
}

/*
 * Declares the two contracts the container's BackgroundTaskManager is built from. The parameter
 * set supplies the shared services, stores, lock policies and node factories that the manager puts
 * into its task arguments. The task set holds the task instances it schedules or runs directly.
 * Both extend their counterparts in ContainerTaskManager, so the base class works with the common
 * members while the container part also uses the additions.
 */
using System;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.O365.Spa.Sit.Collect.Manager;
using Ellavan.O365.Spa.Sit.Status;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Deprecated;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;

namespace Ellavan.O365.Spa.Sit.Container
{
	internal sealed partial class BackgroundTaskManager
	{
		/// <summary>
		/// Beyond the base parameters, the manager reads these members when it builds task
		/// arguments. Its Dispose disposes the bulk manager, the impersonation cache, the facade,
		/// the receiver manager and the cache nodes.
		/// </summary>
		public interface ISpoParameters : Ellavan.Spa.Common.Sit.Task.Container.ContainerTaskManager.IParameters
		{
			ISpoCommonStatus SpoCommonStatus
			{
				get;
			}

			/// <summary>
			/// Goes into the ClearCaches task arguments; the ClearSessions task gets the separate
			/// policy below.
			/// </summary>
			ILockPolicy ClearCachesLockPolicy
			{
				get;
			}

			ILockPolicy ClearSessionLockPolicy
			{
				get;
			}

			ILicenseManager LicenseManager
			{
				get;
			}

			ILicenseManager AicLicenseManager
			{
				get;
			}

			ImpersonationCache ImpersonationCache
			{
				get;
			}

			IConfigurationProvider ConfigurationProvider
			{
				get;
			}

			IContainerCollectManager ContainerCollectManager
			{
				get;
			}

			/// <summary>
			/// A provider rather than an instance: the manager calls Get() each time it starts,
			/// stops, disposes or updates the facade.
			/// </summary>
			IProvider<StateInTimeUIManagerFacade> StateInTimeUIManagerFacadeProvider
			{
				get;
			}

			IRefreshableProvider<ICollectorSessions> RemoteCollectorSessionsProvider
			{
				get;
			}

			IPersistentKeyedCollection<Guid, CollectionData> CollectionDataPersistentDictionary
			{
				get;
			}

			CollectionDataStorage CollectionAicDataStorage
			{
				get;
			}

			/// <summary>
			/// Sessions provider used when collected Aic snapshots are uploaded and when entries
			/// are removed from the Aic session.
			/// </summary>
			IProvider<IContainerSessionsExtended> AicLocalSessionsProvider
			{
				get;
			}

			IRefreshableProvider<ICollectorSessionsExtended> LocalCollectorSessionsProvider
			{
				get;
			}

			InterprocessBulkDataManager<Ellavan.Common.SitLib.Upload.Importer.BulkInitContext> BulkManager
			{
				get;
			}

			IContextCreationPolicy<IManagedObjectConfiguration, HostItemKey> ManagedObjectConfigurationCreationPolicy
			{
				get;
			}

			IHostConfigurationManager<HostItemKey, InstanceConfiguration> HostConfigurationManager
			{
				get;
			}

			SitDcReceiverManager DcReceiverManager
			{
				get;
			}

			IRootNode RootNode
			{
				get;
			}

			/// <summary>
			/// Called before CreateConfigurationRootNode when the receiver is configured, so the
			/// root node is created after the cache nodes are refreshed.
			/// </summary>
			void UpdateCacheNodes();

			/// <summary>
			/// The caller disposes the returned node after use.
			/// </summary>
			IManagedObjectNode CreateManagedObjectNode();

			IConfigurationRootNode CreateConfigurationRootNode();

			void DisposeCacheNodes();
		}

		/// <summary>
		/// Each task pairs an argument type with a report type, and the tasks that report nothing
		/// use EmptyReport.
		/// </summary>
		public interface ITasks : Ellavan.Spa.Common.Sit.Task.Container.ContainerTaskManager.ITasks
		{
			ITask<global::Ellavan.O365.Spa.Sit.Container.ClearCaches.Arguments, EmptyReport> ClearCachesTask
			{
				get;
			}

			ITask<global::Ellavan.O365.Spa.Sit.Container.ClearSessions.Arguments, EmptyReport> ClearSessionsTask
			{
				get;
			}

			ITask<global::Ellavan.O365.Spa.Sit.Container.CreateTeamsReport.Arguments, EmptyReport> CreateTeamsReportTask
			{
				get;
			}

			ITask<global::Ellavan.O365.Spa.Sit.Container.CollectAic.Arguments, global::Ellavan.O365.Spa.Sit.Container.CollectAic.Report> StartCollectAic
			{
				get;
			}

			ITask<global::Ellavan.O365.Spa.Sit.Container.UploadToAic.Arguments, global::Ellavan.O365.Spa.Sit.Container.UploadToAic.Report> UploadToAicDb
			{
				get;
			}

			ITask<global::Ellavan.O365.Spa.Sit.Container.RemoveFromAicSession.Arguments, EmptyReport> RemoveFromAicSession
			{
				get;
			}

			ITask<global::Ellavan.O365.Spa.Sit.Container.ClearAic.Arguments, EmptyReport> ClearAicTask
			{
				get;
			}

			ITask<Ellavan.O365.Spa.Sit.Container.CollectIxdevoData.Arguments, EmptyReport> CollectIxdevoDataTask
			{
				get;
			}
		}
	}
}

/*
 * Supplies the logging objects for the manager's operation services and its UI command pipeline.
 * Each property returns a creation policy, built by FunctionCreationPolicy from a lambda, that
 * turns an operation key into a status-backed log. For a common, container or item key, the lambda
 * asks one of the registrator factories for the matching status registrator and wraps it in the
 * status class that fits the requesting service's log interface. Most policies draw from facade
 * and a few from facade4CommonServices; the zero-session upload policy uses a separate
 * tuple-producing policy, and two policies hand out stub logs without touching any factory. The
 * constructor needs all four dependencies non-null, and the readonly fields are never reassigned
 * afterwards, so the properties can be read in any order.
 */
using System;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using static Ellavan.Common.Sit.OperationService.MasterOperationService;
using static Ellavan.Common.Sit.OperationService.OperationServiceCore;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Manager.Log.Stub;
using Ellavan.Common.Sit.Manager.Log.Status;
using static Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService;
using Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession;
using static Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService;
using static Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService;
using static Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService;
using Ellavan.Common.Sit.Status;
using static Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;

namespace Ellavan.Common.Sit.Manager.Log
{
	/// <summary>
	/// Implements ILog as a collection of creation policies only; it keeps no per-key cache of its
	/// own, so what gets reused between calls depends on FunctionCreationPolicy and the factories.
	/// </summary>
	internal class StatusLog : ILog
	{
		/// <summary>
		/// Main registrator factory, used for common, container and item keys by nearly every
		/// policy here, including the UI region.
		/// </summary>
		private readonly IStatusRegistratorFactory facade;
		/// <summary>
		/// Separate registrator factory, read by four policies: the configuration, local sessions
		/// provider and remote sessions provider refresh services, and the database availability
		/// check.
		/// </summary>
		private readonly IStatusRegistratorFactory facade4CommonServices;
		private readonly IStatusRegistratorFactory facadeForUI;
		/// <summary>
		/// Yields, per container operation key, a pair: a container-level registrator and a nested
		/// policy that maps each ItemKey to its own registrator. Only the zero-session upload log
		/// consumes it.
		/// </summary>
		private readonly ICreationPolicy<ContainerOperationKey, Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>>
			> zeroSessionRelatedStatusRegistratorCreationPolicy;
		
		/// <summary>
		/// Checks the arguments one by one, each just before its assignment. The first null
		/// argument throws ArgumentNullException, and no constructed instance ever holds a null
		/// dependency.
		/// </summary>
		public StatusLog(IStatusRegistratorFactory facade, IStatusRegistratorFactory facade4CommonServices, 
			IStatusRegistratorFactory facadeForUI, ICreationPolicy<ContainerOperationKey, Tuple<IStatusRegistrator, 
			ICreationPolicy<ItemKey, IStatusRegistrator>>> zeroSessionRelatedStatusRegistratorCreationPolicy)
		{
			if(facade == null)
				throw new ArgumentNullException(j.kd(-964564375));
			this.facade = facade;

			if (facade4CommonServices == null)
				throw new ArgumentNullException(j.kd(-964564382));
			this.facade4CommonServices = facade4CommonServices;

			if (facadeForUI == null)
				throw new ArgumentNullException(j.kd(-964564353));
			this.facadeForUI = facadeForUI;

			if (zeroSessionRelatedStatusRegistratorCreationPolicy == null)
				throw new ArgumentNullException(j.kd(-964564408));
			this.zeroSessionRelatedStatusRegistratorCreationPolicy = zeroSessionRelatedStatusRegistratorCreationPolicy;
		}

		/// <summary>
		/// Master-service log for common operations. The lambda runs when the policy creates a log,
		/// so the registrator lookup happens per key at that moment, not when this property is
		/// read.
		/// </summary>
		public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> RootCommonMasterOperationServiceLogCreationPolicy
		{
			// Each read of this getter calls FunctionCreationPolicy.Create again rather than
			// returning a stored policy.
			get { return FunctionCreationPolicy.Create<CommonOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(key => {
				return new MasterOperationServiceLogStatus(facade.GetCommonStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Same log type and status class as the refresh policies below; the only difference is
		/// that this one draws registrators from facade.
		/// </summary>
		public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			CommonOperationServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade.GetCommonStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			RefreshConfigurationServiceLogCreationPolicy
		{
			// Goes to facade4CommonServices, so status for this service is registered through a
			// different factory than the generic common operation log above.
			get { return FunctionCreationPolicy.Create<CommonOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade4CommonServices.GetCommonStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			RefreshLocalSessionsProviderServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade4CommonServices.GetCommonStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			RefreshRemoteSessionsProviderServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade4CommonServices.GetCommonStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Unlike the three refresh policies before it, this one draws its registrator from facade.
		/// </summary>
		public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			RefreshCpuThrottlerSettingsServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade.GetCommonStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Generic core-service log over facade's common registrator, with the same construction as
		/// UpdateUIStateServiceLogCreationPolicy below.
		/// </summary>
		public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CleanImpersonationCacheServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade.GetCommonStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> UpdateUIStateServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade.GetCommonStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Wraps the registrator in the service-specific CleanUnavailableContainersServiceLogStatus
		/// instead of the generic core status class.
		/// </summary>
		public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog>
			CleanUnavailableContainersServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog>(key => {
				return new CleanUnavailableContainersServiceLogStatus(facade.GetCommonStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Container counterpart of the root master log: same status class, but the registrator
		/// comes from GetContainerStatusRegistrator for the given ContainerOperationKey.
		/// </summary>
		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> ContainerMasterOperationServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(key => {
				return new MasterOperationServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			ContainerOperationServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Container operation whose log skips status registration entirely.
		/// </summary>
		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			OptimizeDatabaseLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(key => {
				// Ignores the key and requests no registrator from either factory, unlike every
				// other container policy in this class.
				return new OperationServiceCoreLogStub();
			}); }
		}

		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog>
			InitiateCollectionServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, InitiateCollectionServiceLogStatus>(key => {
				return new InitiateCollectionServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// The property exposes only the core ILog interface, but each log it creates is the
		/// failed-items status class built over facade's container registrator.
		/// </summary>
		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> InitiateCollectionForFailedItemsServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, InitiateCollectionForFailedItemsServiceLogStatus>(key => {
				return new InitiateCollectionForFailedItemsServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Container-keyed, yet served from facade4CommonServices rather than facade, in line with
		/// the common refresh policies.
		/// </summary>
		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			CheckDatabaseAvailabilityServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade4CommonServices.GetContainerStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog>
			SynchronizeUIStateOperationServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, SynchronizeUIStateOperationServiceLogStatus>(key => {
				return new SynchronizeUIStateOperationServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// The only policy built on zeroSessionRelatedStatusRegistratorCreationPolicy, because this
		/// log needs both a container registrator and per-item registrators.
		/// </summary>
		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog> UploadZeroSessionToDatabaseServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, UploadZeroSessionToDatabaseServiceLogStatus>(key => {
				// Item1 becomes the container-level registrator and Item2 the
				// ItemKey-to-registrator policy. A null tuple from the policy would make the
				// member access below throw NullReferenceException.
				Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>> result =
					zeroSessionRelatedStatusRegistratorCreationPolicy.Create(key);
				return new UploadZeroSessionToDatabaseServiceLogStatus(result.Item1, result.Item2);
			}); }
		}

		/// <summary>
		/// The local and remote expired-session policies build the same status class over the same
		/// facade registrator, so logs from the two services are distinguished only by the key
		/// passed in.
		/// </summary>
		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog> RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveExpiredHistoricalSessionsServiceLogStatus>(key => {
				return new RemoveExpiredHistoricalSessionsServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog> RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveExpiredHistoricalSessionsServiceLogStatus>(key => {
				return new RemoveExpiredHistoricalSessionsServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// The three ClearZeroSession policies (expired, deleted-item and duplicated snapshots)
		/// each wrap facade's container registrator in their own status class.
		/// </summary>
		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog> RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveExpiredSnapshotsFromZeroSessionServiceLogStatus>(key => {
				return new RemoveExpiredSnapshotsFromZeroSessionServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Local historical session creation, paired with the remote upload policy below; both are
		/// container-keyed and use facade.
		/// </summary>
		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog> CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, CreateHistoricalSessionOnLocalStorageServiceLogStatus>(key =>
			{
				return new CreateHistoricalSessionOnLocalStorageServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog> UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, UploadHistoricalSessionOnRemoteStorageServiceLogStatus>(key => {
				return new UploadHistoricalSessionOnRemoteStorageServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog> RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogStatus>(key => {
				return new RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// The property name lacks the "Log" infix used by its neighbours, but it is still a log
		/// creation policy.
		/// </summary>
		public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog> RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogStatus>(key => {
				return new RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogStatus(facade.GetContainerStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Item-level master log: same status class as the common and container master logs, fed by
		/// GetItemStatusRegistrator.
		/// </summary>
		public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> ItemMasterOperationServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(key => {
				return new MasterOperationServiceLogStatus(facade.GetItemStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Item-keyed core-service log, identical in construction to
		/// CleanSnapshotCollectorServiceLogCreationPolicy below.
		/// </summary>
		public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			ForceInitialCollectIfRequiredServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ItemOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade.GetItemStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>
			CleanSnapshotCollectorServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ItemOperationKey, OperationServiceCoreLogStatus>(key => {
				return new OperationServiceCoreLogStatus(facade.GetItemStatusRegistrator(key));
			}); }
		}

		/// <summary>
		/// Snapshot collection and upload to zero sessions get their own status classes over
		/// facade's item registrator.
		/// </summary>
		public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog>
			CollectSnapshotServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ItemOperationKey, CollectSnapshotServiceLogStatus>(key => {
				return new CollectSnapshotServiceLogStatus(facade.GetItemStatusRegistrator(key));
			}); }
		}

		public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog>
			UploadSnapshotToZeroSessionsServiceLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<ItemOperationKey, UploadSnapshotToZeroSessionsServiceLogStatus>(key => {
				return new UploadSnapshotToZeroSessionsServiceLogStatus(facade.GetItemStatusRegistrator(key));
			}); }
		}

		#region For UI

		/// <summary>
		/// UI-side logs are keyed by CommonOperationKey and built on facade's common registrator.
		/// </summary>
		public ICreationPolicy<CommonOperationKey, IUpdateStatusDateTimeLog> UpdateStatusDateTimeLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, UIFacadeUpdateStatusDateTimeLogStatus>(key => {
				return new UIFacadeUpdateStatusDateTimeLogStatus(facade.GetCommonStatusRegistrator(key));
			});}
		}

		/// <summary>
		/// The command executor and command handler logs follow the same pattern, each with its own
		/// UI status class.
		/// </summary>
		public ICreationPolicy<CommonOperationKey, ICommandExecutorLog> CommandExecutorLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, UIFacadeCommandExecutorLogStatus>(key => {
				return new UIFacadeCommandExecutorLogStatus(facade.GetCommonStatusRegistrator(key));
			});}
		}

		public ICreationPolicy<CommonOperationKey, ICommandHandlerLog> CommandHandlerLogCreationPolicy
		{
			get { return FunctionCreationPolicy.Create<CommonOperationKey, UIFacadeCommandHandlerLogStatus>(key => {
				return new UIFacadeCommandHandlerLogStatus(facade.GetCommonStatusRegistrator(key));
			});}
		}

		/// <summary>
		/// This policy takes no key: each logger it creates gets the facade's container and item
		/// registrator factories and picks the registrator per event.
		/// </summary>
		public ICreationPolicy<IHistoricalSessionUploadRemoveLog> HistoricalSessionUploadRemoveLogCreationPolicy
		{
			// The method groups become delegates bound to the current facade field, so the created
			// logger calls back into that same factory whenever it needs a container or item
			// registrator.
			get { return FunctionCreationPolicy.Create<UIFacadeHistoricalSessionUploadRemoveLogStatus>(() => 
				{return new UIFacadeHistoricalSessionUploadRemoveLogStatus(facade.GetContainerStatusRegistrator, facade.GetItemStatusRegistrator);}); }
		}

		#region File Operation Forcer

		/// <summary>
		/// Keyless like the historical-session policy, but it creates a stub log and consults no
		/// factory.
		/// </summary>
		public ICreationPolicy<Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog> FileOperationForcerLog
		{
			get { return FunctionCreationPolicy.Create<FileOperationForcerLogStub>(() => {
				return new FileOperationForcerLogStub();
			}); }
		}

		#endregion

		#endregion
	}
}

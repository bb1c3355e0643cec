/*
 * Reconciles a set of child operation services against a configuration map each time the operation
 * runs. Children whose keys left the configuration are unregistered, stopped, disposed and
 * dropped. New keys get a child that is created, registered, started and configured, and keys on
 * both sides get their configuration reapplied. The _services dictionary is the only record of
 * live children; all three passes and shutdown share it. Removals run in descending comparer order
 * and additions and updates in ascending order, and every per-child failure is logged and
 * swallowed so the remaining children are still processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Comparer;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Factory;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.OperationService
{
	public class MasterOperationService : OperationServiceCore
	{
		public interface ILog : OperationServiceCore.ILog
		{
			void RemoveServiceFailed(OperationKey key, Exception ex);

			void AddServiceFailed(OperationKey key, Exception ex);

			void UpdateServiceFailed(OperationKey key, Exception ex);
		}

		private readonly ILog _log;

		/// <summary>
		/// Orders keys descending for removal and teardown, and ascending for addition and update.
		/// </summary>
		private readonly IComparer<OperationKey> _operationsOrderComparer;

		private readonly IOperationServiceFactory _operationServiceFactory;

		private readonly IOperationServiceMessageHandler _operationServiceMessageHandler;

		/// <summary>
		/// Live children by key; entries are written only in AddService and deleted only in
		/// RemoveService.
		/// </summary>
		private readonly Dictionary<OperationKey, IOperationService> _services;

		private readonly IProvider<IReadOnlyDictionary<OperationKey, ServiceConfiguration>> _childServicesConfigurationProvider;

		public MasterOperationService(
			IOperationServiceFactory operationServiceFactory,
			IOperationServiceMessageHandler operationServiceMessageHandler,
			IProvider<IReadOnlyDictionary<OperationKey, ServiceConfiguration>> childServicesConfigurationProvider,
			ILog log,
			OperationKey key,
			IStorage<Attempts.Attempt> currentAttemptStorage,
			IComparer<OperationKey> operationsOrderComparer = null) : base(log, key, currentAttemptStorage)
		{
			this._operationServiceFactory = operationServiceFactory ?? throw new ArgumentNullException(nameof(operationServiceFactory));
			this._operationServiceMessageHandler = operationServiceMessageHandler ?? throw new ArgumentNullException(nameof(operationServiceMessageHandler));
			this._childServicesConfigurationProvider = childServicesConfigurationProvider ?? throw new ArgumentNullException(nameof(childServicesConfigurationProvider));
			this._log = log ?? throw new ArgumentNullException(nameof(log));
			this._operationsOrderComparer = operationsOrderComparer ?? new UnorderedComparer<OperationKey>();
			this._services = new Dictionary<OperationKey, IOperationService>();
		}

		protected override void OperationCore(ICancellationToken cancellationToken)
		{
			// A null map counts as empty, so every existing child is removed and nothing is added
			// or updated.
			var configurations = this._childServicesConfigurationProvider.Get();

			// OrderByDescending buffers every key before yielding the first, so RemoveService can
			// delete from _services inside this loop.
			foreach (var key in _services.Keys.Except(configurations?.Keys ?? Enumerable.Empty<OperationKey>())
				.OrderByDescending(x => x, this._operationsOrderComparer))
			{
				// Cancellation is checked between children, so a cancelled run can leave the map
				// partly reconciled; the next run starts from whatever _services then holds.
				cancellationToken.ThrowIfCancellationRequested();
				RemoveService(key);
			}

			// Additions use ascending order, the reverse of removal. A failed add is logged and
			// retried on the next run.
			foreach (var key in (configurations?.Keys.Except(_services.Keys) ?? Enumerable.Empty<OperationKey>())
				.OrderBy(x => x, this._operationsOrderComparer))
			{
				cancellationToken.ThrowIfCancellationRequested();
				this.AddService(key, configurations[key]);
			}

			// This pass also covers children added just above, so they get SetConfiguration twice
			// in one run. Example: config {A,B}, services {B,C} gives C removed, A added, then A
			// and B updated.
			foreach (var key in _services.Keys.Intersect(configurations?.Keys ?? Enumerable.Empty<OperationKey>()).OrderBy(x => x, this._operationsOrderComparer))
			{
				cancellationToken.ThrowIfCancellationRequested();
				this.UpdateService(key, configurations[key]);
			}
		}

		private void RemoveService(OperationKey serviceToRemove)
		{
			try
			{
				// A missing key makes the indexer throw, which is caught and logged like any other
				// failure.
				var operationService = _services[serviceToRemove];
				this._operationServiceMessageHandler.UnregisterOperationService(operationService);
				operationService.Stop();
				operationService.Dispose();
				// The entry is dropped only after Stop and Dispose succeed; if either throws, the
				// child stays in _services and removal is tried again on a later run or at stop.
				this._services.Remove(serviceToRemove);
			}
			catch (Exception ex)
			{
				this._log.RemoveServiceFailed(serviceToRemove, ex);
			}
		}

		protected void AddService(OperationKey serviceToAdd, ServiceConfiguration serviceConfiguration)
		{
			try
			{
				var operationService = this._operationServiceFactory.Create(serviceToAdd);
				this._operationServiceMessageHandler.RegisterOperationService(operationService);
				// The service is stored once registered, so RemoveService can undo a failed start.
				this._services[serviceToAdd] = operationService;
				operationService.Start();
				// The configuration is applied after Start, so the child runs briefly without it.
				// It throws if the child did not start.
				operationService.SetConfiguration(serviceConfiguration);
			}
			catch (Exception ex)
			{
				this._log.AddServiceFailed(serviceToAdd, ex);
				// A child that failed to start is removed again, so the next run adds it anew.
				if (this._services.ContainsKey(serviceToAdd))
					this.RemoveService(serviceToAdd);
			}
		}

		private void UpdateService(OperationKey serviceToUpgrade, ServiceConfiguration serviceConfiguration)
		{
			try
			{
				// A key not in _services throws from the indexer and is logged as an update
				// failure.
				this._services[serviceToUpgrade].SetConfiguration(serviceConfiguration);
			}
			catch (Exception ex)
			{
				this._log.UpdateServiceFailed(serviceToUpgrade, ex);
			}
		}

		protected override void OnStop()
		{
			// The base stop runs first, and then every child is torn down.
			base.OnStop();
			this.ClearServices();
		}

		private void ClearServices()
		{
			// ToList snapshots the keys because RemoveService deletes entries during the loop; a
			// child whose removal fails stays in _services.
			foreach (var k in this._services.Keys.OrderByDescending(x => x, this._operationsOrderComparer).ToList())
			{
				this.RemoveService(k);
			}
		}
	}
}

/*
 * Implements the top-level master service on top of MasterOperationService and adds its own
 * configuration source and a set of child services created at start. Starting runs the base start,
 * registers this service with the message handler, then adds each entry of the initial map as a
 * service. Stopping reverses this: it unregisters first, then runs the base stop. After each base
 * operation pass, the service reads a fresh configuration for itself from its provider and passes
 * it to SetConfiguration.
 */
using System;
using System.Collections.Generic;

using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Factory;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.OperationService
{
	public class RootMasterOperationService : MasterOperationService
	{
		private readonly ILog _log;
		private readonly IProvider<ServiceConfiguration> _ownConfigurationProvider;
		private readonly IOperationServiceMessageHandler _operationServiceMessageHandler;
		private readonly IReadOnlyDictionary<OperationKey, ServiceConfiguration> _initialServicesMap;

		public RootMasterOperationService(
			IOperationServiceFactory operationServiceFactory,
			IProvider<ServiceConfiguration> ownConfigurationProvider,
			IOperationServiceMessageHandler operationServiceMessageHandler,
			IReadOnlyDictionary<OperationKey, ServiceConfiguration> initialServicesMap,
			IProvider<IReadOnlyDictionary<OperationKey, ServiceConfiguration>>
				childServicesConfigurationProvider,
			ILog log,
			OperationKey key,
			IStorage<Attempt> currentAttemptStorage,
			IComparer<OperationKey> operationsOrderComparer = null
		)
			: base(
				operationServiceFactory,
				operationServiceMessageHandler,
				childServicesConfigurationProvider,
				log,
				key,
				currentAttemptStorage,
				operationsOrderComparer
			)
		{
			// A null for any of these four dependencies throws ArgumentNullException. The optional
			// comparer may stay null and goes to the base unchanged.
			_log = log ?? throw new ArgumentNullException(nameof(log));
			_initialServicesMap = initialServicesMap ?? throw new ArgumentNullException(nameof(initialServicesMap));
			_ownConfigurationProvider = ownConfigurationProvider
				?? throw new ArgumentNullException(nameof(ownConfigurationProvider));
			_operationServiceMessageHandler = operationServiceMessageHandler
				?? throw new ArgumentNullException(nameof(operationServiceMessageHandler));
		}

		protected override void OnStart()
		{
			base.OnStart();

			_operationServiceMessageHandler.RegisterOperationService(this);

			// Entries are added in the dictionary's enumeration order, and an empty map adds
			// nothing.
			foreach (var pair in _initialServicesMap)
			{
				AddService(pair.Key, pair.Value);
			}
		}

		protected override void OperationCore(ICancellationToken cancellationToken)
		{
			// The base pass finishes before the configuration is read, so a new configuration is
			// set only after the current pass.
			base.OperationCore(cancellationToken);

			UpdateConfiguration();
		}

		protected override void OnStop()
		{
			// Unregistering comes before the base stop, the reverse of the order used in OnStart.
			_operationServiceMessageHandler.UnregisterOperationService(this);

			base.OnStop();
		}

		private void UpdateConfiguration()
		{
			var newConfiguration = _ownConfigurationProvider.Get();

			SetConfiguration(newConfiguration);
		}
	}
}

/*
 * Carries what session cleanup needs: the UI manager facade, and providers for the container
 * configuration and the collector sessions. Unlike the CleanCaches arguments, the values are
 * stored exactly as given. The null check on the facade is made later, in the Cleaner constructor.
 * Both providers are resolved by the task through TryGet on every run, so each run reads the
 * current configuration and sessions.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Deprecated;
// The Deprecated adapter of the same name is visible here too; the configuration class is meant.
using ContainerConfiguration = Ellavan.Spa.Common.Sit.Config.ContainerConfiguration;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Utils;

namespace Ellavan.Spa.Sit.Host.CleanSessions
{
	internal class Arguments : TaskArguments
	{
		private readonly StateInTimeUIManagerFacade uIManagerFacade;
		private readonly IProvider<Dictionary<Guid, ContainerConfiguration>> containersConfigurationProvider;
		/// <summary>
		/// Handed over as a provider, so the task can fail the run with its own message when the
		/// sessions cannot be loaded.
		/// </summary>
		private readonly IProvider<ICollectorSessions> collectorSessionsProvider;

		public Arguments(
			StateInTimeUIManagerFacade uIManagerFacade,
			IProvider<Dictionary<Guid, ContainerConfiguration>> containersConfigurationProvider,
			IProvider<ICollectorSessions> collectorSessionsProvider
		)
		{
			this.uIManagerFacade = uIManagerFacade;
			this.containersConfigurationProvider = containersConfigurationProvider;
			this.collectorSessionsProvider = collectorSessionsProvider;
		}

		public StateInTimeUIManagerFacade UIManagerFacade
		{
			get { return uIManagerFacade; }
		}

		public IProvider<Dictionary<Guid, ContainerConfiguration>> ContainersConfigurationProvider
		{
			get { return containersConfigurationProvider; }
		}

		public IProvider<ICollectorSessions> CollectorSessionsProvider
		{
			get { return collectorSessionsProvider; }
		}
	}
}

/*
 * Carries a collect request: an optional container id as a string, an item, the lock policy
 * guarding the container task managers, and the map from container Guid to background task
 * manager. The task parses Container as a Guid when it is non-empty and otherwise collects in
 * every container. The item is forwarded only in the single-container case.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;

namespace Ellavan.Spa.Sit.Host.Collect
{
	internal class Arguments : TaskArguments
	{
		private readonly string container;
		private readonly string item;
		private readonly ILockPolicy containerLockPolicy;
		private readonly IDictionary<Guid, IContainerBackgroundTaskManager> containerTaskManagerMap;

		public Arguments(
			string container,
			string item,
			ILockPolicy containerLockPolicy,
			IDictionary<Guid, IContainerBackgroundTaskManager> containerTaskManagerMap
		)
		{
			this.container = container;
			this.item = item;
			this.containerLockPolicy = containerLockPolicy;
			this.containerTaskManagerMap = containerTaskManagerMap;
		}

		public string Container
		{
			get { return container; }
		}

		public string Item
		{
			get { return item; }
		}

		public ILockPolicy ContainerTaskManagerLockPolicy
		{
			get { return containerLockPolicy; }
		}

		public IDictionary<Guid, IContainerBackgroundTaskManager> ContainerTaskManagerMap
		{
			get { return containerTaskManagerMap; }
		}
	}
}

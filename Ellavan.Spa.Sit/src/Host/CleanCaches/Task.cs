/*
 * Runs cache cleanup as a task that produces no report. If the container configuration cannot be
 * obtained, it fails the run with an OperationCanceledException that wraps the provider's error.
 * Otherwise it hands the configuration, the caches, the status registrator and the token to
 * CacheCleaner.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Host.CleanCaches
{
	internal class Task : NoReportTask<Arguments>
	{
		protected override void TaskAction(
			Arguments arguments,
			IStatusRegistrator statusRegistrator,
			CancellationToken cancellationToken
		)
		{
			if (!arguments.ContainersConfigurationProvider.TryGet(out var containersConfiguration, out var ex))
				throw new OperationCanceledException("Unable to get containers configuration", ex);

			var cacheCleaner = new CacheCleaner(
				containersConfiguration,
				arguments.ImpersonationCache,
				arguments.CollectionDataPersistentDictionary,
				statusRegistrator,
				cancellationToken
			);

			cacheCleaner.CleanCaches();
		}
	}
}

/*
 * Resolves the container configuration first and then the collector sessions. If either fails, the
 * run is aborted with an OperationCanceledException wrapping that provider's error, before any
 * deletion happens. It then runs Cleaner and copies its deleted ids into the report.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Host.CleanSessions
{
	internal class Task : FullTask<Arguments, Report>
	{
		protected override void TaskAction(
			Arguments arguments,
			ref Report report,
			IStatusRegistrator statusRegistrator,
			CancellationToken cancellationToken
		)
		{
			if (!arguments.ContainersConfigurationProvider.TryGet(out var containersConfiguration, out var containersException))
				throw new OperationCanceledException("Unable to get containers configuration", containersException);

			if (!arguments.CollectorSessionsProvider.TryGet(out var collectorSessions, out var collectorSessionsException))
				throw new OperationCanceledException("Unable to get collector sessions file", collectorSessionsException);

			var cleaner = new Cleaner
			(
				 arguments.UIManagerFacade,
				 containersConfiguration,
				 collectorSessions,
				 statusRegistrator,
				 cancellationToken
			);

			cleaner.Clean();
			// The copy happens only after Clean returns; if Clean throws, the report receives none
			// of the ids, even those already deleted.
			report.DeletedContainers.AddRange(cleaner.DeletedContainers);
		}
	}
}

/*
 * Delegate for one default data collection run: it receives the health provider, a context, a
 * Reference<bool> for exception logging, a cancellation token, and force and summary-report flags,
 * and returns the run's result.
 */
using System.Threading;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Common.Core.Tasks
{
	public delegate DefaultDataCollectionTaskResult DefaultDataCollectionTaskAction<in TContext>(
		IHealthDataProvider healthProvider,
		TContext context,
		Reference<bool> logException,
		CancellationToken cancellationToken,
		bool isForce,
		bool isSummaryReport);
}

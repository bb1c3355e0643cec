/*
 * Builds a SnapshotCollector from a collect configuration, consumer, status sink, mo and item
 * names and a cancellation token.
 */
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Sit.Collect;
using Ellavan.SQLA.Sit.Configuration;
using Ellavan.SQLA.Sit.Snapshot;

namespace Ellavan.SQLA.Sit;

public static class CollectHelper
{
	/// <summary>
	/// Adds no checks or defaults, so each argument, null included, reaches the SnapshotCollector
	/// constructor unchanged.
	/// </summary>
	public static SnapshotCollector GetCollector(CollectConfiguration configuration, ICollectConsumer consumer, ICollectStatus collectStatus, string mo, string item, CancellationToken cancellationToken)
	{
		CollectConfiguration configuration2 = configuration;
		ICollectConsumer consumer2 = consumer;
		ICollectStatus collectStatus2 = collectStatus;
		return new SnapshotCollector(configuration2, consumer2, collectStatus2, mo, item, cancellationToken);
	}
}

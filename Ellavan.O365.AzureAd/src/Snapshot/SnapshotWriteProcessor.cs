/*
 * Lets a GraphObjectSnapshotSerializer act as an IProcessor: each object passed to Process is
 * written through the shared AzureAdSnapshotWriter.
 */
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi;
using Ellavan.O365.AzureAd.Snapshot.SnapshotCollector;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class SnapshotWriteProcessor<T> : IProcessor<T> where T : IGraphObject
	{
		private readonly AzureAdSnapshotWriter snapshotWriter;

		private readonly GraphObjectSnapshotSerializer<T> graphObjectSnapshotSerializer;

		public SnapshotWriteProcessor(AzureAdSnapshotWriter snapshotWriter, GraphObjectSnapshotSerializer<T> graphObjectSnapshotSerializer)
		{
			this.snapshotWriter = snapshotWriter;
			this.graphObjectSnapshotSerializer = graphObjectSnapshotSerializer;
		}

		public bool Process(T input)
		{
			graphObjectSnapshotSerializer.WriteObject(snapshotWriter, input);
			// The method always returns true once the write completes; an exception from the
			// serializer reaches the caller instead.
			return true;
		}
	}
}

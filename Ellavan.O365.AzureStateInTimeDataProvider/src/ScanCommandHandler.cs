/*
 * Serves license Sku objects from an Azure snapshot's Licenses storage, building each node with
 * one shared typed builder.
 */
using Ellavan.AuditCore;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureStateInTimeDataProvider;

internal sealed class ScanCommandHandler : SnapshotDataProvider<Sku>
{
	private static readonly TypedNodeBuilder<Sku> nodeBuilder = new TypedNodeBuilder<Sku>();

	protected override SnapshotStorage<Sku> GetSnapshotStorage(AzureSnapshot snapshot)
	{
		return snapshot.Licenses;
	}

	protected override IACNode CreateNode(Sku sku, AzureSnapshot snapshot)
	{
		return nodeBuilder.BuildObjectNode(sku);
	}
}

/*
 * Supplies the user collection of an Azure snapshot to the base provider and turns each user into
 * a node through one shared typed builder.
 */
using Ellavan.AuditCore.Services.State.Azure;
using Ellavan.O365.AzureAd.Snapshot;

internal sealed class ThirdCommandHandler : SnapshotDataProvider<User>
{
	private static readonly TypedNodeBuilder<User> nodeBuilder = new TypedNodeBuilder<User>();

	protected override SnapshotStorage<User> GetSnapshotStorage(AzureSnapshot snap)
	{
		return snap.Users;
	}

	protected override Ellavan.AuditCore.IACNode CreateNode(User item, AzureSnapshot snap)
	{
		return nodeBuilder.BuildObjectNode(item);
	}
}

/// <summary>
/// Serves directory roles through the paging in SnapshotDataProvider, turning each role into an
/// object node with a typed node builder.
/// </summary>
internal sealed class StopCommandHandler : SnapshotDataProvider<Ellavan.O365.AzureAd.Snapshot.DirectoryRole>
{
	private static readonly TypedNodeBuilder<Ellavan.O365.AzureAd.Snapshot.DirectoryRole> m_AcNodeHelper = new TypedNodeBuilder<Ellavan.O365.AzureAd.Snapshot.DirectoryRole>();

	/// <summary>
	/// Directory roles are read from the snapshot's DirectoryRoles storage.
	/// </summary>
	protected override Ellavan.O365.AzureAd.Snapshot.SnapshotStorage<Ellavan.O365.AzureAd.Snapshot.DirectoryRole> GetSnapshotStorage(Ellavan.O365.AzureAd.Snapshot.AzureSnapshot azureSnapshot)
	{
		return azureSnapshot.DirectoryRoles;
	}

	protected override Ellavan.AuditCore.IACNode CreateNode(Ellavan.O365.AzureAd.Snapshot.DirectoryRole directoryRole, Ellavan.O365.AzureAd.Snapshot.AzureSnapshot azureSnapshot)
	{
		return m_AcNodeHelper.BuildObjectNode(directoryRole);
	}
}

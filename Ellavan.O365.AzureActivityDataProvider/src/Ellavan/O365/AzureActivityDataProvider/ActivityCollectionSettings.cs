namespace Ellavan.O365.AzureActivityDataProvider
{
	/// <summary>
	/// Missing from the tree; written from its caller (106's SingleInstanceCommandHandler names its
	/// result store "{CachePrefix}_SnapshotCollectionReport").
	/// </summary>
	public static class ActivityCollectionSettings
	{
		public const string CachePrefix = "AzureActivity";
	}
}

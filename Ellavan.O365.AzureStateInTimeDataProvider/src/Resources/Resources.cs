namespace Ellavan.O365.AzureStateInTimeDataProvider.Resources
{
	/// <summary>
	/// Missing from the tree (its .resx was not kept); written from its callers (UserNodeBuilder,
	/// StateInTimeDataProvider): the attribute names of a search node.
	/// </summary>
	internal static class Resources
	{
		public const string IDSearchField = "ID";
		public const string PermissionField = "Permission";
	}
}

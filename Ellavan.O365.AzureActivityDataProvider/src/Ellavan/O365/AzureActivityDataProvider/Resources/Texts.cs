namespace Ellavan.O365.AzureActivityDataProvider.Resources
{
	/// <summary>
	/// Missing from the tree (its .resx was not kept); written from its caller (106's
	/// SingleInstanceCommandHandler builds its lock name from the report type).
	/// </summary>
	public static class Texts
	{
		public const string ReportType_ADChanges = "AzureADChanges";
	}
}

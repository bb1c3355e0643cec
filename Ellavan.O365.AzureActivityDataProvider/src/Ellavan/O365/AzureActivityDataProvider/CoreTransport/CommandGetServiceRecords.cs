namespace Ellavan.O365.AzureActivityDataProvider.CoreTransport
{
	/// <summary>
	/// The command CommandGetServiceRecordsProcessor answers: the name 105's
	/// AzureActivityDataServiceClient.GetServiceRecords sends.
	/// </summary>
	internal static class CommandGetServiceRecords
	{
		public const string CommandText = "GetServiceRecords";
	}
}

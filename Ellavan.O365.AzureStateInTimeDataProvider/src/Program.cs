using Ellavan.O365.AzureActivityDataProvider.CoreTransport;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;

/// <summary>
/// The host of the two Azure broker services is not in the tree: the shortest
/// start that creates them, registers them on the broker ("Service.AzureActivityRecord",
/// "Service.AzureStateInTime") and serves until the process ends.
/// </summary>
internal static class Program
{
	private static void Main()
	{
		using (var activityService = new AzureActivityDataService())
		using (var stateInTimeService = new AzureStateInTimeService())
		{
			activityService.Start();
			stateInTimeService.Start();
			stateInTimeService.Wait();
		}
	}
}

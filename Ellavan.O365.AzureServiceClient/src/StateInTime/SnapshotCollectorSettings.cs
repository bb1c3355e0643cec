/*
 * Empty settings type taken by the snapshot collection overloads; it declares no members.
 */
namespace Ellavan.O365.AzureServiceClient.StateInTime
{
	public class SnapshotCollectorSettings
	{
	}
}

/*
 * Four user counters that TryGetUsageInfo fills from attributes of the service response.
 */
namespace Ellavan.O365.AzureServiceClient.StateInTime
{
    public class UsageInfo
    {
        public int AllUsersCount { get; set; }
        public int EnabledUsersCount { get; set; }
        public int CloudOnlyUsersCount { get; set; }
        public int GuestUsersCount { get; set; }
    }
}

/*
 * Holds paging, thread and timeout settings for membership resolution, filled from the item's
 * ResolveAdSettings.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Configuration
{
    public class MembershipConfiguration
    {
        public int PageSize { get; set; }
        public int MaxThreads { get; set; }
        public int RequestTimeout { get; set; }
        public int MinGapBeforeExpiration { get; set; }
        public int SimpleRequestTimeout { get; set; }
    }
}

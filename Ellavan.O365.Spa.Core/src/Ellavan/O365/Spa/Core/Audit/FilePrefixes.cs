// Written from its caller (CacheDataManager): the name prefixes of the daily audit record cache
// files, one for the records and one for the records that failed.
namespace Ellavan.O365.Spa.Core.Audit
{
    public static class FilePrefixes
    {
        public const string Office365 = "Office365_";

        public const string FailedOffice365 = "FailedOffice365_";
    }
}

/*
 * Holds the two LocalMachine logical certificate stores, one for SharePoint Online and one for
 * Teams. Both are created once at type initialization from resource strings and exposed through
 * read-only properties.
 */
namespace Ellavan.O365.Spa.Core.SpoCertUtils
{
    using System.Security.Cryptography.X509Certificates;

    using Ellavan.Spa.Common.CertUtils;

    public static class WellKnowLogicalStoreInfo
    {
        private static readonly ILogicalStoreInfo TeamsStoreInfo = new LogicalStoreInfo(ResourceStrings.GetString(977377839), StoreLocation.LocalMachine);

        private static readonly ILogicalStoreInfo SpoStoreInfo = new LogicalStoreInfo(ResourceStrings.GetString(977381827), StoreLocation.LocalMachine);

        public static ILogicalStoreInfo SpoStore => SpoStoreInfo;

        public static ILogicalStoreInfo TeamsStore => TeamsStoreInfo;
    }
}

/*
 * Creates the CertKeeper for Teams, which keeps keys in the Microsoft software key storage
 * provider, in the Teams logical store and under the Teams container-name prefix.
 */
namespace Ellavan.O365.Spa.Core.SpoCertUtils
{
    using System.Security.Cryptography;

    using Ellavan.Spa.Common.CertUtils;

    public class MsTeamsCertKeeperFactory : CommonCertKeeperFactory
    {
        public static CertKeeper CreateCertKeeper()
        {
            return new CertKeeper(
                CngProvider.MicrosoftSoftwareKeyStorageProvider,
                WellKnowLogicalStoreInfo.TeamsStore,
                MsTeamsKeyContainerNameBuilder.Prefix);
        }
    }
}

/*
 * Creates the CertKeeper for SharePoint Online: Microsoft software key storage provider, the SPO
 * logical store and the SPO container-name prefix.
 */
namespace Ellavan.O365.Spa.Core.SpoCertUtils
{
    using System.Security.Cryptography;

    using Ellavan.Spa.Common.CertUtils;

    public class SpoCertKeeperFactory : CommonCertKeeperFactory
    {
        public static CertKeeper CreateCertKeeper()
        {
            return new CertKeeper(
                CngProvider.MicrosoftSoftwareKeyStorageProvider,
                WellKnowLogicalStoreInfo.SpoStore,
                SpoKeyContainerNameBuilder.Prefix);
        }
    }
}

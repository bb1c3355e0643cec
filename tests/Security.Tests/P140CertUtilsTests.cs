using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Ellavan.Spa.Common.CertUtils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Certificate keeper of the SharePoint auditor (Ellavan.Spa.Common.CertUtils).
    /// </summary>
    public class P140CertUtilsTests
    {
        [Fact]
        public void KeeperTouchesOnlyKeyContainersWithItsOwnPrefix()
        {
            var keeper = new CertKeeper(CngProvider.MicrosoftSoftwareKeyStorageProvider,
                new LogicalStoreInfo("My", StoreLocation.CurrentUser), "Ellavan-SPA-");

            var error = Assert.Throws<ArgumentOutOfRangeException>(() => keeper.FindCertificateByKeyContainer("OtherVendor-Key"));
            Assert.Equal("keyContainerName", error.ParamName);
        }
    }
}

using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 028's LicenseUsageManager as 102's and 114's counters call it: the count goes to the
    /// scope's counter node under the license usage root, and nothing is written without that root.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P028LicenseUsageManagerTests : AuditCoreTestBase
    {
        [Fact]
        public void SetUsedLicensesCountSafe_WritesCountUnderRoot_NothingWithoutRoot()
        {
            Guid system = Guid.NewGuid(), scope = Guid.NewGuid();
            string counterPath = @"LicenseUsage\" + system.ToString("N") + @"\" + scope.ToString("N") + @"\Azure AD users";
            var manager = new LicenseUsageManager(system, scope);
            var store = ConfigServerFactory.GetInstance();

            manager.SetUsedLicensesCountSafe(5, "Azure AD users");
            Assert.Null(store.RetrieveByPathIfExists(counterPath));

            store.Store(ACNodeFactory.CreateNode("LicenseUsage"), EnumStoreMode.CreateAll);
            manager.SetUsedLicensesCountSafe(5, "Azure AD users");
            manager.SetUsedLicensesCountSafe(7, "Azure AD users");

            var counter = store.RetrieveByPath(counterPath);
            Assert.Equal(7, counter.GetAttributeInt32("UsedLicenseCount"));
            Assert.Equal("Azure AD users", counter.GetAttributeString("CounterName"));
            Assert.Equal("LicenseCounter", counter.NodeType);
        }
    }
}

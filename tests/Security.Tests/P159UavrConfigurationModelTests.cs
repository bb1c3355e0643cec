using System.Linq;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;
using Xunit;

namespace Security.Tests
{
    /// <summary>159: the UAVR configuration of a managed object, written to the store and read back through the model.</summary>
    [Collection("AuditCoreData")]
    public class P159UavrConfigurationModelTests : AuditCoreTestBase
    {
        const string Path = @"\UAVRTest\UavrConfiguration";

        [Fact]
        public void ConfigurationStoredThroughModelReadsBackWithDefaultsAndKeepsSetValues()
        {
            var store = ConfigServerFactory.GetInstance();
            var written = new UavrConfigurationNode(ACNodeFactory.CreateNode("any"));
            written.VideoRetentionPeriodDays = 30;
            written.SessionConfiguration.IdleTimeout = 5000;
            var node = written.GetNode();
            node.Path = Path;
            store.Store(node, EnumStoreMode.Create);

            var read = new UavrConfigurationNode(store.RetrieveByPath(Path));
            var session = read.SessionConfiguration;
            Assert.Equal(30, read.VideoRetentionPeriodDays);
            Assert.Equal(60000, read.SessionReportInterval);
            Assert.Equal(5000u, session.IdleTimeout);
            Assert.Equal(3600000u, session.MaxSessionLength);
            Assert.True(session.PrivacyMessageEnabled);
        }

        [Fact]
        public void AppListAssignedToAFilterListIsEditedInTheTreeThroughItsGetter()
        {
            var list = new ApplicationFilterListNode(ACNodeFactory.CreateNode("Include"));
            list.AppList = new ApplicationFiltersNode(ACNodeFactory.CreateNode("any"));
            list.AppList.Add(new ApplicationFilterItemNode(ACNodeFactory.CreateNode("app1")) { Application = "notepad.exe" });

            var stored = new ApplicationFilterListNode(list.GetNode());
            Assert.Equal(new[] { "notepad.exe" }, stored.AppList.Select(a => a.Application).ToArray());
        }
    }
}

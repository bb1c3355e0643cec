using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.ConfigServer.Statuses;
using Ellavan.UAVR.ConfigurationModel;
using Xunit;

namespace Security.Tests
{
    /// <summary>158: the computer sources of a managed object, read from the store, and the account each is reached with.</summary>
    [Collection("AuditCoreData")]
    public class P158UavrConfigServerTests : AuditCoreTestBase
    {
        static void Put(string path, Action<IACNode> fill, string type = "")
        {
            var node = ACNodeFactory.CreateNode("n", type);
            fill(node);
            node.Path = path;
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.Create);
        }

        [Fact]
        public void SharedObjectsUseTheObjectsAccountUnlessTheyHaveTheirOwnAndUnknownTypesGiveNoComputers()
        {
            var mo = ConfigSettingsConstants.ManagedObjectsPath + "\\{A1}";
            var shared = mo + "\\AuditedSystem\\" + ConfigSettingsConstants.CollectorGuid + "\\SharedComputers";
            Put(mo + "\\Connection", n => { n.SetAttribute("UserName", "DOM\\mo"); n.SetAttribute("Password", "p1"); });
            Put(shared + "\\item1", n => n.SetAttribute("ComputerName", "pc1"), "IPDiscovery");
            Put(shared + "\\item1\\Account", n => n.SetAttribute("DefaultAccount", true));
            Put(shared + "\\item2", n => n.SetAttribute("ComputerName", "pc2"), "IPDiscovery");
            Put(shared + "\\item2\\Account", n => { n.SetAttribute("DefaultAccount", false); n.SetAttribute("UserName", "DOM\\own"); n.SetAttribute("Password", "p2"); });
            Put(shared + "\\item3", n => n.SetAttribute("ComputerName", "pc3"), "Printer");
            Put(shared + "\\item3\\Account", n => n.SetAttribute("DefaultAccount", true));

            using (var node = ConfigServerFactory.GetInstance().RetrieveByPath(mo))
            {
                var sources = new ConfigurationHelper(null, null).GetComputers(node).OrderBy(x => x.Id).ToList();

                Assert.Equal(new[] { "item1", "item2" }, sources.Select(x => x.Id));
                Assert.Equal(new[] { "pc1", "pc2" }, sources.Select(x => x.Single().Name));
                Assert.Equal(new[] { "DOM\\mo", "DOM\\own" }, sources.Select(x => x.Account.AccountName));
                Assert.Equal("p2", sources[1].Account.CleanPassword);
            }
        }

        // The status the server stores for a managed object keeps its time of day.
        [Fact]
        public void StoredStatusKeepsItsTimeOfDay()
        {
            Put(ConfigSettingsConstants.ManagedObjectsDataCollectionStatus, n => { });
            var at = new DateTime(2025, 1, 31, 14, 30, 15);
            StatusHelper.SetStatus("{A1}", new DataCollectionStatusDto { Description = "", State = "OK", StatusDateTime = at }, new System.Collections.Generic.Dictionary<string, string>());

            using (var node = ConfigServerFactory.GetInstance().RetrieveByPath(ConfigSettingsConstants.ManagedObjectsDataCollectionStatus + "\\" + ConfigSettingsConstants.CollectorGuid + "\\{A1}"))
            {
                var status = new DataCollectionStatusNode(node);
                Assert.Equal(new[] { at, at }, new[] { status.StatusDateTime, status.LastDataCollectionTime });
            }
        }
    }
}

extern alias p153;
extern alias p154;

using System;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using p153::Ellavan.SQLA.Sit.Configuration;
using p154::Ellavan.SQLA.Sit.Manager.Configuration;
using Xunit;
using Item = Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId;
using Container = Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root.ManagedObjects.ContainerId;

namespace Security.Tests
{
    // 153 and 154 are referenced under aliases: their global-namespace types would clash with other
    // parts' in the tests.
    public class P154SqlaSitManagerTests
    {
        // The item's collect settings as the manager builds them from the configuration nodes
        // (ItemConfigurationConverter): the server is the item's value, the account the container's
        // when the item uses the default account and the item's own otherwise; an item with no account
        // node gets the defaults.
        [Fact]
        public void ItemConfiguration_TakesServerAndAccountFromTheNodes()
        {
            var defaults = p154::DefaultConfigurationProvider.GetInstance().ItemConfiguration;
            var converter = new ItemConfigurationConverter(defaults);

            var container = new ACNode("container", string.Empty);
            var containerAccount = container.AddChild(Container.AccountInfo.Name);
            containerAccount.SetAttribute(Container.AccountInfo.UserName, "DOM\\svc");
            containerAccount.SetAttribute(Container.AccountInfo.Password, "container-secret");

            var shared = ItemNode(true, null);
            var sharedConfiguration = (CollectConfiguration)converter.Convert(new ItemAndContainerNodesPair(container, shared)).CollectConfiguration;
            Assert.Equal(new[] { "SQL01\\INST", "DOM\\svc", "container-secret" }, new[] { sharedConfiguration.ConnectInfo.Server, sharedConfiguration.ConnectInfo.UserName, sharedConfiguration.ConnectInfo.Password });

            var own = ItemNode(false, 3);
            var ownConfiguration = (CollectConfiguration)converter.Convert(new ItemAndContainerNodesPair(container, own)).CollectConfiguration;
            Assert.Equal(new[] { "SQL01\\INST", "DOM\\own", "item-secret" }, new[] { ownConfiguration.ConnectInfo.Server, ownConfiguration.ConnectInfo.UserName, ownConfiguration.ConnectInfo.Password });
            Assert.Equal(3, ownConfiguration.SitConfiguration.ThreadsCount);

            var bare = new ACNode("item", string.Empty);
            bare.SetAttribute(Item.audit_item_value, "SQL02");
            Assert.Same(defaults.CollectConfiguration, converter.Convert(new ItemAndContainerNodesPair(container, bare)).CollectConfiguration);
        }

        private static IACNode ItemNode(bool defaultAccount, int? threads)
        {
            var item = new ACNode("item", string.Empty);
            item.SetAttribute(Item.audit_item_value, "SQL01\\INST");
            var account = item.AddChild(Item.AccountInfo.Name);
            account.SetAttribute(Item.AccountInfo.DefaultAccount, defaultAccount);
            account.SetAttribute(Item.AccountInfo.UserName, "DOM\\own");
            account.SetAttribute(Item.AccountInfo.Password, "item-secret");
            if (threads.HasValue)
                item.AddChild(Item.SQLASit.Name).SetAttribute(Item.SQLASit.ThreadsCount, threads.Value);
            return item;
        }
    }
}

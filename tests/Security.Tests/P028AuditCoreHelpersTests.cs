using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationSubscriptions;
using Ellavan.AuditCoreHelpers.DataCollectionStatus;
using Ellavan.Common.Services.Security;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P028AuditCoreHelpersTests : AuditCoreTestBase
    {
        static readonly Guid Container = Guid.NewGuid(), System_ = Guid.NewGuid(), Scope = Guid.NewGuid();

        static string AuditedSystemPath(Guid container, Guid system) =>
            ConfigServerNames.ManagedObjectsPath + @"\" + container.ToString("N") + @"\AuditedSystems\" + system.ToString("N");

        static void Store(string path, string nodeType, params KeyValuePair<string, object>[] attributes)
        {
            var node = ACNodeFactory.CreateNode(path);
            node.NodeType = nodeType;
            foreach (var a in attributes)
            {
                if (a.Value is bool b) node.SetAttribute(a.Key, b);
                else node.SetAttribute(a.Key, (string)a.Value);
            }
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.Create);
        }

        static KeyValuePair<string, object> A(string name, object value) => new KeyValuePair<string, object>(name, value);

        // The AD, GP and Exchange containers read their plan's scope items through the finder.
        [Fact]
        public void ContainerConfiguration_OfAnAdGpOrExchangePlan_HoldsBothScopeItems()
        {
            foreach (var system in new[] { "8C63E732-B569-4357-91A6-3F29BB5E35D2", "E1713E21-6A4F-4ef5-B01F-28C7F4FBB40C", "FD9992AF-65F1-4A23-85FF-B5916C250A23" })
            {
                var plan = AdaCollectorPlan.Seed(DataFolder, new Guid(system));
                Assert.Equal(new[] { "corp.local", "other.local" }, plan.ScopeCommonSettings.Select(s => s.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void EffectiveAccount_ScopeItemAccountUnlessUseDefault_ThenContainerAccount()
        {
            string scopePath = AuditedSystemPath(Container, System_) + @"\ScopeItems\" + Scope.ToString("N");
            Store(ConfigServerNames.ManagedObjectsPath + @"\" + Container.ToString("N") + @"\AccountInfo", null, A("UserName", "container-user"), A("Password", "c"));
            Store(AuditedSystemPath(Container, System_), ConfigServerNames.AuditSystemNodeType);
            Store(scopePath + @"\AccountInfo", null, A("UserName", "scope-user"), A("Password", "s"), A("UseDefault", false));

            var loader = new EffectiveAccountInfoLoader(ConfigServerFactory.GetInstance(), Container, Scope);
            loader.ReadAccountInfo(out string user, out var password);
            Assert.Equal("scope-user", user);
            Assert.Equal("s", SecureStringServices.SecureStringToString(password));

            Store(scopePath + @"\AccountInfo", null, A("UseDefault", true));
            loader.ReadAccountInfo(out user, out password);
            Assert.Equal("container-user", user);

            // Neither the item nor its container has AccountInfo: the common settings' one.
            Store(ConfigServerNames.ConfigurationRootName + @"\CommonSettings\AccountInfo", null, A("UserName", "common-user"), A("Password", "p"));
            var other = Guid.NewGuid();
            Store(AuditedSystemPath(other, System_), ConfigServerNames.AuditSystemNodeType);
            new EffectiveAccountInfoLoader(ConfigServerFactory.GetInstance(), other, Scope).ReadAccountInfo(out user, out password);
            Assert.Equal("common-user", user);
        }

        [Fact]
        public void SubsystemStatus_WrittenStateIsReadBack()
        {
            Store(DataCollectionStatusNames.DataCollectionStatusRoot, null);
            var writer = new SubsystemCollectionStatusManager(Container, System_, "Collector");
            Assert.False(writer.TryReadState(out _));

            writer.SetStateOfCurrentTime(ManagedObjectsDataCollectionState.CompletedPartially, "2 of 3 items",
                new Dictionary<Guid, DataCollectionResult>());

            var reader = new SubsystemCollectionStatusManager(Container, System_, "Collector");
            Assert.True(reader.TryReadDataCollectionResult(out var result));
            Assert.Equal(ManagedObjectsDataCollectionState.CompletedPartially, result.State);
            Assert.Equal("2 of 3 items", result.Description);
        }

        [Fact]
        public void AddEnableSubscription_FiresForAnEnabledAuditedSystemOnly()
        {
            var heard = new List<AuditSystemSubscriptionEventArgs>();
            var fired = new ManualResetEventSlim();
            Store(ConfigServerNames.ManagedObjectsPath, null);
            using (var subscription = new AddEnableAuditSystemSubscription(System_))
            {
                subscription.ConfigurationChanged += (s, e) => { lock (heard) heard.Add(e); fired.Set(); };
                subscription.Subscribe();
                Guid disabledContainer = Guid.NewGuid();
                Store(AuditedSystemPath(disabledContainer, System_), ConfigServerNames.AuditSystemNodeType, A("Enabled", false));
                Store(AuditedSystemPath(Container, System_), ConfigServerNames.AuditSystemNodeType, A("Enabled", true));

                Assert.True(fired.Wait(30000));
                Thread.Sleep(500);
                var e1 = Assert.Single(heard);
                Assert.Equal(Container, e1.ManagedObjectGuid);
                Assert.Equal(System_, e1.AuditSystemGuid);
            }
        }

        // A change to the common settings' account is heard at the path the store gives it.
        [Fact]
        public void CommonAccountSubscription_FiresWhenTheCommonAccountChanges()
        {
            var heard = new ManualResetEventSlim();
            Store(ConfigServerNames.ConfigurationRootName + @"\CommonSettings\AccountInfo", null, A("UserName", "old"), A("Password", "p"));
            using (var subscription = new ConfigurationSubscription<CommonAccountInfoSubscriptionEventArgs>(new ChangeCommonAccountInfoPolicy()))
            {
                string user = null;
                subscription.ConfigurationChanged += (s, e) => { user = e.AccountInfo.AccountName; heard.Set(); };
                subscription.Subscribe();
                Store(ConfigServerNames.ConfigurationRootName + @"\CommonSettings\AccountInfo", null, A("UserName", "new"), A("Password", "q"));
                Assert.True(heard.Wait(30000));
                Assert.Equal("new", user);
            }
        }
    }
}

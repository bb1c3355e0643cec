using System;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.O365.Spa.DcLib.Storage;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The SharePoint Online data classification manager (Ellavan.O365.Spa.DataClassification): it
    /// creates, starts and stops the classification receiver as its configuration allows.
    /// </summary>
    public class P123SpaDataClassificationTests
    {
        private sealed class Factory : IDcReceiverFactory
        {
            public int Created;
            public ISpDcReceiver Create(IDataClassificationConfiguration containerSettings)
            {
                Created++;
                return new DcReceiver(new P124SpaDcLibTests.SourceList(), containerSettings.DcReceiverConfiguration, P124SpaDcLibTests.Log());
            }
        }

        private static DataClassificationConfiguration Configuration(bool enabled) => new DataClassificationConfiguration
        {
            ClassifierConfiguration = new ClassifierConfiguration { Enabled = enabled, EnabledForSearch = true, Host = "127.0.0.1", UserName = "classifier" },
            RestApiConfiguration = new RestApiDcReceiverConfiguration(),
            DcReceiverConfiguration = P124SpaDcLibTests.Configuration(new AllSites()),
            HealthLogConfiguration = new HealthLogConfiguration(),
        };

        private sealed class AllSites : ISpSourceSelector
        {
            public bool Check(string siteCollectionUrl) => true;
        }

        [Fact]
        public void TheReceiverStartsOnlyWhenClassificationIsEnabled_AndStopsWithTheManager()
        {
            var factory = new Factory();
            var manager = new DcReceiverManager(factory, "tenant", "versions.xml", new MonitorResourceLock(), false);
            int started = 0;
            Assert.Null(manager.GetDcReceiverIfEnabled(() => started++));

            manager.UpdateConfiguration(Configuration(false));
            Assert.Null(manager.GetDcReceiverIfEnabled(() => started++));
            Assert.Equal(0, factory.Created);
            Assert.False(manager.IsClassifierEnabled());

            manager.UpdateConfiguration(Configuration(true));
            var receiver = manager.GetDcReceiverIfEnabled(() => started++);
            Assert.NotNull(receiver);
            Assert.Equal(1, factory.Created);
            Assert.Equal(1, started);
            Assert.True(manager.IsClassifierEnabled());
            Assert.Same(receiver, manager.GetDcReceiverIfEnabled(() => started++));

            manager.Stop();
            Assert.False(manager.IsClassifierEnabled());
        }
    }
}

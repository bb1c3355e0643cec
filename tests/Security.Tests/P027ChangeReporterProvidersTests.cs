using System;
using System.IO;
using System.Linq;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The change-reporter providers brought in after 090, each loaded as the console loads a provider
    /// (its class found through IChangeReporterProviderInterfaces) and driven through a ProviderReference.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P027ChangeReporterProvidersTests : AuditCoreTestBase
    {
        private ProviderReference Reference(Type anyProviderType, int order, string configuration, out IChangeReporterProviderInterfaces provider)
        {
            var type = anyProviderType.Assembly.GetTypes().Single(t => !t.IsAbstract && typeof(IChangeReporterProviderInterfaces).IsAssignableFrom(t));
            provider = (IChangeReporterProviderInterfaces)Activator.CreateInstance(type);
            var configurator = new ChangeReporterConfigurator();
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = Path.Combine(DataFolder, "store") + Path.DirectorySeparatorChar;
            var reference = new ProviderReference(configurator, provider, new ManagedObject { Name = "corp.local", DisplayName = "DC=corp,DC=local" }) { ProviderOrder = order };
            configurator.MetaProviders[provider.ProviderType.ProviderName] = reference;
            reference.ProviderConfiguration = configuration;
            return reference;
        }

        [Fact]
        public void GroupPolicyTaskHandsTheEngineTheCheckedPolicyRecipients()
        {
            IChangeReporterProviderInterfaces provider;
            var reference = Reference(typeof(EllaVan.GPChangeReporterProvider.ChangeReporterProvider), 20,
                "<GPCRConfiguration><EnableProvider>true</EnableProvider><UseAgents>false</UseAgents><MailAddresses>" +
                "<MailAddress>a@corp.local</MailAddress><MailAddress Checked=\"false\">off@corp.local</MailAddress>" +
                "</MailAddresses></GPCRConfiguration>", out provider);

            provider.Provider.ScheduleTask(reference);

            string xml = File.ReadAllText(Path.Combine(Path.Combine(DataFolder, "store", "corp.local"), "TaskInfo.xml"));
            Assert.Contains("<lstPolicyAdminAddrs>\r\n    <string>a@corp.local</string>\r\n  </lstPolicyAdminAddrs>".Replace("\r\n", Environment.NewLine), xml);
            Assert.DoesNotContain("off@corp.local", xml);
            Assert.Contains("<bCollectGP>true</bCollectGP>", xml);
            Assert.Contains("<bUseAgents>false</bUseAgents>", xml);
        }
    }
}

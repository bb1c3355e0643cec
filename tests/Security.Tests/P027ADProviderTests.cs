using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ADCRLib;
using ADCRLib.RealTime.RealTimeAlerts;
using EllaVan.ADChangeReporterProvider;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ChangeReporterRealTime;
using EllaVanLib.WizardFramework;
using Microsoft.Win32;
using sessioninterfaces;
using Xunit;

namespace Security.Tests
{
    /// <summary>027, the AD change reporter, loaded as the console loads a provider and driven through a ProviderReference.</summary>
    [Collection("AuditCoreData")]
    public class P027ADProviderTests : AuditCoreTestBase
    {
        private readonly ChangeReporterConfigurator configurator = new ChangeReporterConfigurator();
        private readonly IChangeReporterProviderInterfaces provider = new ChangeReporterProvider();

        private ProviderReference Reference(string managedObject, string configuration)
        {
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = Path.Combine(DataFolder, "store") + Path.DirectorySeparatorChar;
            var reference = new ProviderReference(configurator, provider, new ManagedObject { Name = managedObject, DisplayName = "DC=corp,DC=local" }) { ProviderOrder = (int)eSessionProvider.ADCR };
            configurator.MetaProviders[provider.ProviderType.ProviderName] = reference;
            reference.ProviderConfiguration = configuration;
            return reference;
        }

        [Fact]
        public void TaskHandsTheEngineTheDomainAndItsCheckedRecipients()
        {
            var reference = Reference("corp.local",
                "<ADCRConfiguration><EnableProvider>true</EnableProvider><bCollectSchema>true</bCollectSchema><MailAddresses>" +
                "<MailAddress>a@corp.local</MailAddress><MailAddress Checked=\"false\">off@corp.local</MailAddress><MailAddress>b@corp.local</MailAddress>" +
                "</MailAddresses></ADCRConfiguration>");

            var task = provider.Provider.ScheduleTask(reference);

            string file = Path.Combine(DataFolder, "store", "corp.local", "TaskInfo.xml");
            Assert.Equal("EllaVan AD Change Reporter corp.local", task.Name);
            Assert.Equal("\"" + file + "\"", task.Parameters);
            Assert.Single(task.Triggers);
            CTaskInfo info;
            using (var reader = new StreamReader(file))
                info = (CTaskInfo)new XmlSerializer(typeof(CTaskInfo)).Deserialize(reader);
            Assert.Equal("corp.local", info.strDomainName);
            Assert.Equal(new object[] { "a@corp.local", "b@corp.local" }, info.lstAdminAddrs.ToArray());
            Assert.True(info.bCollectSchema);
        }

        [Fact]
        public void ConfigurationTextListsTheEnabledAlertRules()
        {
            // The rules are kept under the repository's folder, the product setting StoreDataPath.
            var reference = Reference("corp.local", "<ADCRConfiguration><EnableProvider>true</EnableProvider><MailAddresses><MailAddress>a@corp.local</MailAddress></MailAddresses></ADCRConfiguration>");
            var processor = new RulesNamesProcessor<ADCRAlertingFilter, CustomAlertTemplate>();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ellavan\Change Reporter"))
                key.SetValue("StoreDataPath", configurator.Configuration.Settings.RepositorySettings.StoreDataPath);
            try
            {
                Assert.StartsWith(Path.Combine(DataFolder, "store"), processor.RulesFile(reference));
                // The rules page starts from the default rules, mailed to the provider's recipients.
                provider.Provider.WizardPages(new WizardSheet(), reference);
                string text = provider.Provider.ProviderConfigStringRepresentation(reference);
                Assert.StartsWith("a@corp.local", text);
                Assert.Contains("- Group membership changes" + Environment.NewLine + "- User account changes", text);
                Assert.Equal(new[] { "a@corp.local" }, processor.Load(reference)[0].Recipients);

                // Saved rules replace the defaults; with none enabled the text says so.
                var rules = processor.Load(reference);
                rules.ForEach(r => r.Enabled = false);
                processor.Save(reference, rules);
                provider.Provider.WizardPages(new WizardSheet(), reference);
                Assert.EndsWith("No alerts", provider.Provider.ProviderConfigStringRepresentation(reference));
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ellavan\Change Reporter", true))
                    key.DeleteValue("StoreDataPath", false);
            }
        }

        [Fact]
        public void SessionsOlderThanTheRetentionAreDeleted()
        {
            var reference = Reference("corp.local", string.Empty);
            configurator.Configuration.Settings.RepositorySettings.SessionRetension = 30;
            string folder = coll_sess.SessionFolder(configurator.Configuration.Settings.RepositorySettings.StoreDataPath, "corp.local", eSessionProvider.AD);
            Directory.CreateDirectory(folder);
            var serializer = new XmlSerializer(typeof(one_session));
            foreach (int age in new[] { 40, 1 })
                using (var writer = new StreamWriter(Path.Combine(folder, age + ".xml")))
                    serializer.Serialize(writer, new one_session { Name = "Run " + age, DateTimeGenerated = DateTime.Now.AddDays(-age), Provider = eSessionProvider.AD });

            var sessions = provider.Provider.InitializeSessionProvider(reference).Sessions;

            Assert.Equal("Run 1", Assert.Single(sessions).Name);
            Assert.False(File.Exists(Path.Combine(folder, "40.xml")));
        }
    }
}

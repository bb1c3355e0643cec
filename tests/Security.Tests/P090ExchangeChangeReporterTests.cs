using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ADCRLib;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using Microsoft.ManagementConsole;
using sessioninterfaces;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 090 Exchange change reporter, loaded as the console loads a provider (its class found through
    /// IChangeReporterProviderInterfaces) and driven through a ProviderReference on one managed object.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P090ExchangeChangeReporterTests : AuditCoreTestBase
    {
        readonly string store;
        readonly IChangeReporterProviderInterfaces provider;
        readonly ProviderReference reference;

        public P090ExchangeChangeReporterTests()
        {
            store = Path.Combine(DataFolder, "store") + Path.DirectorySeparatorChar;
            var type = typeof(EllaVan.ExchangeChangeReporterProvider.ChangeReporterProvider).Assembly.GetTypes()
                .Single(t => typeof(IChangeReporterProviderInterfaces).IsAssignableFrom(t));
            provider = (IChangeReporterProviderInterfaces)Activator.CreateInstance(type);
            var configurator = new ChangeReporterConfigurator();
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = store;
            configurator.Configuration.Settings.RepositorySettings.SessionRetension = 7;
            reference = new ProviderReference(configurator, provider, new ManagedObject { Name = "corp.local", DisplayName = "DC=corp,DC=local" }) { ProviderOrder = 30 };
            configurator.MetaProviders["Exchange"] = reference;
            reference.ProviderConfiguration = "<EXCRConfiguration><EnableProvider>true</EnableProvider><MailAddresses>" +
                "<MailAddress>a@corp.local</MailAddress><MailAddress>b@corp.local</MailAddress>" +
                "<MailAddress Checked=\"false\">off@corp.local</MailAddress></MailAddresses></EXCRConfiguration>";
        }

        [Fact]
        public void ScheduledTaskHandsTheEngineASettingsFileWithTheCheckedRecipients()
        {
            var task = provider.Provider.ScheduleTask(reference);

            Assert.Equal("EllaVan Exchange Change Reporter corp.local", task.Name);
            string file = Path.Combine(store + "corp.local", "TaskInfo.xml");
            Assert.Equal("\"" + file + "\"", task.Parameters);
            Assert.Single(task.Triggers);
            string xml = File.ReadAllText(file);
            Assert.Contains("<string>a@corp.local</string>", xml);
            Assert.Contains("<string>b@corp.local</string>", xml);
            Assert.DoesNotContain("off@corp.local", xml);
            Assert.Contains("<bCollectExchange>true</bCollectExchange>", xml);
        }

        [Fact]
        public void DeletedSiteDisablesTheProviderBeforeItsTaskIsSaved()
        {
            // The configuration is written back first; saving the task needs the Windows Task Scheduler.
            Assert.Throws<PlatformNotSupportedException>(() =>
                provider.Provider.Update(reference, new UpdateEventArgs(UpdateActionReference.SiteDeleted)));
            Assert.Contains("<EnableProvider>false</EnableProvider>", reference.ProviderConfiguration);
            Assert.Contains("b@corp.local", reference.ProviderConfiguration);
        }

        [Fact]
        public void SessionsOlderThanTheRetentionAreDeleted()
        {
            string folder = coll_sess.SessionFolder(store, "corp.local", eSessionProvider.EXCR);
            Directory.CreateDirectory(folder);
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(one_session));
            foreach (var days in new[] { 10, 1 })
                using (var writer = new StreamWriter(Path.Combine(folder, days + ".xml")))
                    serializer.Serialize(writer, new one_session { Name = "run" + days, DateTimeGenerated = DateTime.Now.AddDays(-days) });

            var sessions = provider.Provider.InitializeSessionProvider(reference);

            Assert.Equal(new[] { "run1" }, sessions.Sessions.Select(s => s.Name));
            Assert.Equal(new[] { "1.xml" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        }

        [Fact]
        public void ConsolePageWithoutALicenceShowsTheLicenceNoticeInsteadOfTheConfiguration()
        {
            var view = FormViewHost.Show(new ScopeNode { Tag = reference }, provider.Provider.ViewType, provider.Provider.FormType);

            var controls = view.Control.Controls.Cast<Control>().ToList();
            var enable = controls.OfType<CheckBox>().Single();
            Assert.False(enable.Enabled);
            Assert.False(enable.Checked);
            Assert.Contains("not activated", controls.OfType<LinkLabel>().Single().Text);
            Assert.False(controls.OfType<MailRecipientsUserControl>().Single().Visible);
        }
    }
}

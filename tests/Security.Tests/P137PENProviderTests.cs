using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.PENProvider.PENConfiguration;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 137 PEN provider: its scheduled task's settings file (PENLib.CTaskInfo) written by its
    /// ScheduleTaskCommandLineCreator for a managed object, as the console hands it in (a ProviderReference).
    /// The reference holds a provider object made without its constructor, named "PEN". Its session page.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P137PENProviderTests : AuditCoreTestBase
    {
        string Write(ManagedObject managedObject)
        {
            var configurator = new ChangeReporterConfigurator();
            var smtp = configurator.Configuration.Settings.SMTPSettings;
            smtp.ServerName = "127.0.0.1";
            smtp.Port = 2525;
            smtp.FromAddress = "pen@example.local";
            smtp.UnencryptedUserPassword = "secret";
            var provider = FormatterServices.GetUninitializedObject(typeof(EllaVan.PENProvider.ChangeReporterProvider));
            provider.GetType().GetField("m_ProviderName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(provider, "PEN");
            var reference = new ProviderReference(configurator, (EllaVan.PENProvider.ChangeReporterProvider)provider, managedObject)
            {
                ProviderConfiguration = "<PENConfiguration><EnableProvider>true</EnableProvider><MailAddresses>" +
                    "<MailAddress>admin@example.local</MailAddress><MailAddress Checked=\"false\">off@example.local</MailAddress>" +
                    "<MailAddress>audit@example.local</MailAddress></MailAddresses><bNotifyAdmins>true</bNotifyAdmins></PENConfiguration>"
            };
            return new ScheduleTaskCommandLineCreator().CreateTaskScheduleCommandLine(reference, null);
        }

        PENLib.CTaskInfo Read(string name)
        {
            using (var reader = new StreamReader(Path.Combine(DataFolder, "PEN", "Configuration", name)))
                return (PENLib.CTaskInfo)new XmlSerializer(typeof(PENLib.CTaskInfo)).Deserialize(reader);
        }

        [Fact]
        public void TaskFileHoldsTheCheckedRecipientsAndTheConsoleMailSettings()
        {
            Assert.Equal("example.local", Write(new ManagedObject { Name = "example.local", DisplayName = "DC=example,DC=local" }));

            var task = Read("example.local");
            Assert.Equal(new object[] { "admin@example.local", "audit@example.local" }, task.LstAdminAddrs.ToArray());
            Assert.True(task.BNotifyAdmins);
            Assert.Equal("example.local", task.Profile);
            Assert.False(task.BisOU);
            Assert.Equal("127.0.0.1:2525 pen@example.local secret", task.SmtpServer + ":" + task.SmtpPort + " " + task.SmtpUserFrom + " " + task.SmtpPass);
            Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(DataFolder, "PEN", "Configuration", "example.local")));
        }

        [Fact]
        public void OrganizationalUnitIsProfiledByItsDomainAndKeptUnderItsFullName()
        {
            string name = Write(new ManagedObject { Name = "ou-1", DisplayName = "example.local/Sales", TypeName = "Organizational Unit" });

            Assert.Equal("example.local/Sales", name);
            var task = Read(name);
            Assert.True(task.BisOU);
            Assert.Equal("example.local", task.Profile);
            Assert.Equal("example.local/Sales", task.profilenameforsessions);
        }

        [Fact]
        public void SessionPageShowsTheRunsErrorWithoutItsMarkup()
        {
            EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderInterfaces provider = new EllaVan.PENProvider.ChangeReporterProvider();
            var page = provider.Provider.SessionControl;
            ((sessioninterfaces.ISessionControl)page).Initialize(null, new ADCRLib.one_session { Name = "Run 2", ProviderInnerObject = "10:00", ErrorText = "<b>Access is denied.</b>" }, null);
            Assert.Equal("Access is denied.", page.Controls["RebToolTip"].Text);
        }

        [Fact]
        public void SecondProviderInstanceAddsNoObjectTypeTwice()
        {
            var first = new EllaVan.PENProvider.ChangeReporterProvider();
            int count = first.ManagedObjectTypeDescriptors.Count;
            new EllaVan.PENProvider.ChangeReporterProvider();
            Assert.Equal(count, first.ManagedObjectTypeDescriptors.Count);
        }
    }
}

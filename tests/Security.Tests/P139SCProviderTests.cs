using System;
using System.IO;
using System.Linq;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.SCChangeReporterProvider;
using SCMLib.TaskInfo.Version2;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 139 Windows Server change reporter, driven through a ProviderReference on one managed object as the
    /// console hands it in: the task file (SCMLib CTaskInfo, in the data folder's EllaVanAuditor\Xml) its
    /// command-line creator writes when the console updates the task, and the rules it rests on.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P139SCProviderTests : AuditCoreTestBase
    {
        readonly ChangeReporterProvider provider = new ChangeReporterProvider();
        readonly ProviderReference reference;

        public P139SCProviderTests()
        {
            var configurator = new ChangeReporterConfigurator();
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = Path.Combine(DataFolder, "store") + Path.DirectorySeparatorChar;
            configurator.Configuration.Settings.SMTPSettings.ServerName = "127.0.0.1";
            configurator.Configuration.Settings.SMTPSettings.Port = 2525;
            var managedObject = new ManagedObject { Name = "servers", DisplayName = "Servers" };
            managedObject.SharedProviderConfiguration = "<ComputerCollection><Computer Platform=\"Windows\" Name=\"srv1\" />" +
                "<Computer Platform=\"SQL Server\" Name=\"sql1\" /><Computer Platform=\"Windows\" Name=\" \" />" +
                "<Computer Platform=\"Windows\" Name=\"srv2\" /></ComputerCollection>";
            // The provider's name is a hidden text (its stand-in gives the accessor's name); the task finds the
            // managed object's computers under SCMLib's provider name, so the provider is given that name here.
            typeof(ChangeReporterProvider).GetField("m_providerName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(provider, SCMLib.ResourcesEx.WSCR_PROVIDER_INST_PATH);
            reference = new ProviderReference(configurator, provider, managedObject);
            reference.ProviderConfiguration = "<SCConfiguration><MailAddresses><MailAddress>admin@example.local</MailAddress>" +
                "<MailAddress Checked=\"false\">off@example.local</MailAddress><MailAddress>audit@example.local</MailAddress>" +
                "</MailAddresses><UseAgents>false</UseAgents></SCConfiguration>";
        }

        [Fact]
        public void UpdatingTheTaskWritesTheTaskFileThoughTheTaskSchedulerFails()
        {
            provider.UpdateScheduleTask(reference);

            var task = SCMLib.TaskInfo.TaskInfoLoader.Load("servers");
            Assert.True(File.Exists(Path.Combine(DataFolder, "EllaVanAuditor", "Xml", "servers.xml")));
            Assert.Equal("servers", task.profileName);
            Assert.Equal(new[] { "admin@example.local", "audit@example.local" }, task.lstAdminAddrs);
            Assert.Equal("127.0.0.1:2525", task.SmtpServer + ":" + task.SmtpPort);
            // Only Windows computers with a name become servers of the task.
            Assert.Equal(new[] { "srv1", "srv2" }, task.EntryList.Select(e => e.Name));
            Assert.False(task.bUseAgents);
            Assert.True(task.bTaskScheduled);
        }

        [Fact]
        public void OlderBitMaskIsTurnedIntoTheReportedChangesOnce()
        {
            var configurator = new SCConfigurator();
            configurator.Load("<SCConfiguration><mi>Information Errors LogonsAndAccounts</mi></SCConfiguration>");

            AuditType audit = configurator.Configuration.Configuration.Audit;
            Assert.True(audit[ReportFlags.Errors] && audit[ReportFlags.Information] && audit[ReportFlags.AccountLogon]);
            Assert.False(audit[ReportFlags.Warnings] || audit[ReportFlags.Service]);
            Assert.Equal(SCMLib.TaskInfo.Version1.Mon_Info.None, configurator.Configuration.MonInfo);
            Assert.Contains("<mi>None</mi>", configurator.Save());
        }

        [Fact]
        public void AgentsStateIsAnsweredAsPropertyOfItsOwnTypeOnly()
        {
            provider.UseAgents(reference, true);

            Assert.Contains("<UseAgents>true</UseAgents>", reference.ProviderConfiguration);
            Assert.True(provider.TryGetPropertyValue(SupportedPropertiesType.ProviderEnabled, out bool enabled));
            Assert.True(enabled);
            Assert.Throws<ArgumentException>(() => provider.TryGetPropertyValue(SupportedPropertiesType.ProviderEnabled, out string text));
            Assert.False(provider.TryGetPropertyValue((SupportedPropertiesType)99, out bool other));
        }
    }
}

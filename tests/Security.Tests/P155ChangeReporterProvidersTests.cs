using System.IO;
using System.Linq;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using Microsoft.ManagementConsole;
using Xunit;
using VMI3Provider = EllaVan.VMI3ChangeReporterProvider.ChangeReporterProvider;

namespace Security.Tests
{
    /// <summary>
    /// The change-reporter providers 155 (SQL) and 164 (VMware VI3), loaded as the console loads a
    /// provider (its class found through IChangeReporterProviderInterfaces) and driven through a
    /// ProviderReference on one managed object. The product's install folder (HKLM) is the test's folder.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P155ChangeReporterProvidersTests : AuditCoreTestBase
    {
        class InstalledVMI3Provider : VMI3Provider
        {
            public string InstallPath;
            protected override string GetProviderInstallPath() => InstallPath;
        }

        [Fact]
        public void VMI3ScheduledTaskRunsTheEngineOfTheInstallFolderForTheManagedObject()
        {
            var loaded = typeof(VMI3Provider).Assembly.GetTypes()
                .Single(t => !t.IsAbstract && typeof(IChangeReporterProviderInterfaces).IsAssignableFrom(t));
            Assert.Equal(typeof(VMI3Provider), loaded);

            string install = Path.Combine(DataFolder, "vi3") + Path.DirectorySeparatorChar;
            IChangeReporterProviderInterfaces provider = new InstalledVMI3Provider { InstallPath = install };
            var configurator = new ChangeReporterConfigurator();
            var reference = new ProviderReference(configurator, provider, new ManagedObject { Name = "vc1", DisplayName = "vc1" });
            reference.ProviderConfiguration = "<VMICRConfiguration><EnableProvider>true</EnableProvider></VMICRConfiguration>";

            var task = provider.Provider.ScheduleTask(reference);

            Assert.EndsWith(" vc1", task.Name);
            Assert.Equal(install + "CRVM.exe", task.ApplicationName);
            Assert.Contains("vc1", task.Parameters);
        }

        [Fact]
        public void VMI3ConsolePageWithoutALicenceShowsTheLicenceNoticeAndDisablesTheProvider()
        {
            IChangeReporterProviderInterfaces provider = new VMI3Provider();
            var reference = new ProviderReference(new ChangeReporterConfigurator(), provider, new ManagedObject { Name = "vc1", DisplayName = "vc1" });
            reference.ProviderConfiguration = "<VMICRConfiguration><EnableProvider>true</EnableProvider></VMICRConfiguration>";

            var view = FormViewHost.Show(new ScopeNode { Tag = reference }, provider.Provider.ViewType, provider.Provider.FormType);

            var controls = view.Control.Controls.Cast<Control>().ToList();
            var enable = controls.OfType<CheckBox>().Single();
            Assert.False(enable.Enabled);
            Assert.False(enable.Checked);
            Assert.Contains("VMI3 change reporter license is NotActivated", controls.OfType<LinkLabel>().Single().Text);
            Assert.Contains("<EnableProvider>true</EnableProvider>", reference.ProviderConfiguration);
        }
    }
}

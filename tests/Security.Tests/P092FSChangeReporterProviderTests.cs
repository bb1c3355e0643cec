using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ADCRLib;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;
using Xunit;
using FSProvider = EllaVan.FSChangeReporterProvider.ChangeReporterProvider;

namespace Security.Tests
{
    /// <summary>
    /// The file-server change-reporter provider (092), loaded as the console loads a provider (its
    /// class found through IChangeReporterProviderInterfaces) and driven through a ProviderReference
    /// on one managed object whose runs lie in the store folder.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P092FSChangeReporterProviderTests : AuditCoreTestBase
    {
        [Fact]
        public void OpeningTheSessionsDeletesTheRunsOlderThanTheRetention()
        {
            Type loaded = typeof(FSProvider).Assembly.GetTypes()
                .Single(t => !t.IsAbstract && typeof(IChangeReporterProviderInterfaces).IsAssignableFrom(t));
            var provider = (IChangeReporterProviderInterfaces)Activator.CreateInstance(loaded);

            string store = Path.Combine(DataFolder, "store");
            string folder = coll_sess.SessionFolder(store, "fs1", eSessionProvider.FS);
            Directory.CreateDirectory(folder);
            var serializer = new XmlSerializer(typeof(one_session));
            foreach (int days in new[] { -40, -1 })
                using (var writer = new StreamWriter(Path.Combine(folder, "run" + (-days) + ".xml")))
                    serializer.Serialize(writer, new one_session { Name = "run" + (-days), DateTimeGenerated = DateTime.Now.AddDays(days), Provider = eSessionProvider.FS });

            var configurator = new ChangeReporterConfigurator();
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = store;
            configurator.Configuration.Settings.RepositorySettings.SessionRetension = 30;
            var reference = new ProviderReference(configurator, provider, new ManagedObject { Name = "fs1", DisplayName = "fs1" });

            IChangeReporterSessionProvider sessions = provider.Provider.InitializeSessionProvider(reference);

            Assert.Equal(new[] { "run1" }, sessions.Sessions.Select(s => s.Name));
            Assert.False(File.Exists(Path.Combine(folder, "run40.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "run1.xml")));
        }

        class InstalledFS : FSProvider
        {
            protected override string GetProviderInstallPath() => "/opt/fs/";
        }

        [Fact]
        public void ConsoleFilesTheProviderUnderItsName_AndItsTaskRunsTheEngineOnTheManagedObject()
        {
            IChangeReporterProviderInterfaces provider = new InstalledFS();
            var configurator = new ChangeReporterConfigurator();
            var reference = new ProviderReference(configurator, provider, new ManagedObject { Name = "fs1", DisplayName = "fs1" });
            configurator.MetaProviders[provider.ProviderType.ProviderName] = reference;

            var task = provider.Provider.ScheduleTask(reference);

            Assert.StartsWith("/opt/fs/", task.ApplicationName);
            Assert.Equal("\"fs1\"", task.Parameters);
        }
    }
}

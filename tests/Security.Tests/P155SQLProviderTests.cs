using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;
using SQLCRLib;
using Xunit;
using SQLProvider = EllaVan.SQLChangeReporterProvider.ChangeReporterProvider;

namespace Security.Tests
{
    /// <summary>
    /// The SQL Server change-reporter provider (155), loaded as the console loads a provider (its class
    /// found through IChangeReporterProviderInterfaces) and driven through a ProviderReference on one
    /// managed object whose snapshots and runs lie in the store folder.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P155SQLProviderTests : AuditCoreTestBase
    {
        readonly string store;
        readonly IChangeReporterProviderInterfaces provider;
        readonly ProviderReference reference;

        public P155SQLProviderTests()
        {
            store = Path.Combine(DataFolder, "store") + Path.DirectorySeparatorChar;
            Type type = typeof(SQLProvider).Assembly.GetTypes()
                .Single(t => !t.IsAbstract && typeof(IChangeReporterProviderInterfaces).IsAssignableFrom(t));
            provider = (IChangeReporterProviderInterfaces)Activator.CreateInstance(type);
            var configurator = new ChangeReporterConfigurator();
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = store;
            configurator.Configuration.Settings.RepositorySettings.SessionRetension = 30;
            reference = new ProviderReference(configurator, provider, new ManagedObject { Name = "sql1", DisplayName = "sql1" }) { ProviderOrder = (int)eSessionProvider.SQL };
            reference.ProviderConfiguration = "<SQLConfiguration><EnableProvider>true</EnableProvider><MailAddresses>" +
                "<MailAddress>dba@example.local</MailAddress><MailAddress>audit@example.local</MailAddress></MailAddresses></SQLConfiguration>";
        }

        static void Snapshot(string store, string server, DateTime time, params string[] objects)
        {
            var snapshot = new SqlSnapshot { ServerName = server, DateTimeGenerated = time };
            foreach (string o in objects)
                snapshot.Objects.Add(new SqlObject { Type = o.Split(':')[0], Name = o.Split(':')[1], Definition = o.Split(':')[2] });
            snapshot.Save(Path.Combine(SqlSnapshotFunction.GetDumpDir(store, "sql1", server), SqlSnapshotFunction.ConstructFileName(time)));
        }

        static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        [Fact]
        public void QuickReportComparesTheLastTwoSnapshotsOfTheFirstServer()
        {
            DateTime now = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            Snapshot(store, "SRV-A", now.AddDays(-2), "Job:nightly:old");
            Snapshot(store, "SRV-A", now.AddDays(-1), "Login:sa:v1", "Database:db1:x");
            Snapshot(store, "SRV-A", now, "Login:sa:v2", "Database:db1:x", "Database:db2:y");
            Snapshot(store, "SRV-B", now, "Login:sa:v1");

            var page = (UserControl)provider.Provider.QuickReportControl;
            ((EllaVan.SQLChangeReporterProvider.QuickReportUserControl)page).Initialize(reference);
            var servers = (ComboBox)page.Controls.Find("SQLServerComboBox", false).Single();
            Assert.Equal(new object[] { "SRV-A", "SRV-B" }, servers.Items.Cast<object>());

            // What the Run menu does before its reporting thread starts: pick the snapshots for the dates and prepare the runner.
            var from = (IChangeReporterSession)Call(page, "_GetSessionFrom");
            var to = (IChangeReporterSession)Call(page, "_GetSessionTo");
            Assert.Equal(now.AddDays(-1), from.DateTimeGenerated);
            Assert.Equal(now, to.DateTimeGenerated);
            Call(page, "PrepareReport", from, to, DateTime.MinValue, DateTime.MaxValue);
            var runner = (IChangeReporterSessionReportRunner)page.GetType().GetField("_sessReportRunner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            string file = (string)page.GetType().GetProperty("_reportFullFileName", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            try
            {
                runner.Run();
                Assert.Equal(SessionReportRunnerStatus.Success, runner.Status);
                string html = File.ReadAllText(file);
                Assert.Contains("<td>db2</td><td>Added</td>", html);
                Assert.Contains("<td>sa</td><td>Changed</td>", html);
                Assert.Contains("<td>db1</td><td>Unchanged</td>", html);
                Assert.DoesNotContain("nightly", html);
            }
            finally
            {
                File.Delete(file);
                Directory.Delete(Path.GetDirectoryName(file));
            }
        }

        [Fact]
        public void SessionsOlderThanTheRetentionArePrunedAndReleaseDeletesTheRest()
        {
            string folder = ADCRLib.coll_sess.SessionFolder(store, "sql1", eSessionProvider.SQL);
            Directory.CreateDirectory(folder);
            var serializer = new XmlSerializer(typeof(ADCRLib.one_session));
            foreach (int days in new[] { -40, -1 })
                using (var writer = new StreamWriter(Path.Combine(folder, "run" + (-days) + ".xml")))
                    serializer.Serialize(writer, new ADCRLib.one_session { Name = "run" + (-days), DateTimeGenerated = DateTime.Now.AddDays(days), Provider = eSessionProvider.SQL });

            IChangeReporterSessionProvider sessions = provider.Provider.InitializeSessionProvider(reference);
            Assert.Equal(new[] { "run1" }, sessions.Sessions.Select(s => s.Name));

            provider.Provider.Release(reference);
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void SummaryListsTheDmlSectionOnlyWhenDmlAuditingIsOn()
        {
            reference.ProviderConfiguration = "<SQLConfiguration><DMLConfig><Enabled>true</Enabled></DMLConfig></SQLConfiguration>";
            Assert.Contains("ProviderStrings.StringRepresentationDML", provider.Provider.ProviderConfigStringRepresentation(reference));

            reference.ProviderConfiguration = "<SQLConfiguration><DMLConfig><Enabled>false</Enabled></DMLConfig></SQLConfiguration>";
            string summary = provider.Provider.ProviderConfigStringRepresentation(reference);
            Assert.DoesNotContain("ProviderStrings.StringRepresentationDML", summary);
            Assert.Contains("ProviderStrings.StringRepresentationHTML", summary);
        }

        [Fact]
        public void MassDisableSwitchesTheTaskWhileOtherUpdatesOnlyRewriteTheConfiguration()
        {
            // Switching the task needs the Windows Task Scheduler.
            Assert.Throws<PlatformNotSupportedException>(() =>
                provider.Provider.Update(reference, new UpdateEventArgs(UpdateActionReference.DisableScheduleTask)));

            provider.Provider.Update(reference, new UpdateEventArgs(UpdateActionReference.None));
            Assert.StartsWith("<?xml", reference.ProviderConfiguration);
            Assert.Contains("<MailAddress Checked=\"true\">audit@example.local</MailAddress>", reference.ProviderConfiguration);
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 018 ADDataCollector.Workflow (initial collection) through its Main, on a plan with two scope items
    /// under the AD, Exchange and GP audited systems. Domain controllers and a licence can't be had.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P018InitialCollectionTests : AuditCoreTestBase
    {
        internal static readonly Guid Plan = new Guid("18181818-1111-1111-1111-111111111111");
        internal static readonly Guid Item = new Guid("18181818-2222-2222-2222-222222222222");
        internal const string Ad = "{8c63e732-b569-4357-91a6-3f29bb5e35d2}", Exchange = "{fd9992af-65f1-4a23-85ff-b5916c250a23}", Gp = "{e1713e21-6a4f-4ef5-b01f-28c7f4fbb40c}";

        static void Store(string path, string type, params string[] attributes)
        {
            var node = ACNodeFactory.CreateNode(path, type);
            for (int i = 0; i < attributes.Length; i += 2)
                node.SetAttribute(attributes[i], attributes[i + 1]);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
        }

        internal static void SeedPlan(string dataFolder, Guid plan)
        {
            string p = @"\\Configuration\ManagedObjects\" + plan.ToString("B");
            Store(@"\\Configuration\CommonSettings\AuditArchive", "", "AuditArchivePath", Directory.CreateDirectory(Path.Combine(dataFolder, "archive")).FullName, "AuditArchiveUseCustomAccount", "false");
            Store(@"\\Configuration\CommonSettings\CollectorsSettings", "", "SigningAndSealing", "false");
            Store(@"\\Configuration\CommonSettings\Emails", "", "Port", "25", "SmtpServer", "smtp", "SenderAddress", "a@corp.local");
            Store(@"\\Configuration\CommonSettings\ReportingSettings", "");
            Store(@"\\Configuration\ManagedObjects\LongTermArchive", "LongTermArchive");
            Store(p, "ManagedObject", "name", "Plan");
            Store(p + @"\SummaryNotification", "");
            Store(p + @"\ReportingSettings", "");
            foreach (string system in new[] { Ad, Exchange, Gp })
            {
                Store(@"ManagedObjects\MetaInformation\Collectors\" + system + @"\ReportingSettings", "", "DatabaseCollectorCode", "1");
                Store(p + @"\AuditedSystems\" + system, "AuditedSystem", "Enabled", "true");
                foreach (var (id, name) in new[] { (plan == Guid.Empty ? Guid.Empty : Item, "corp.local"), (new Guid("18181818-3333-3333-3333-333333333333"), "other.local") })
                {
                    Store(p + @"\AuditedSystems\" + system + @"\ScopeItems\" + id.ToString("B"), "ScopeItem", "name", name, "type", "0");
                    Store(p + @"\AuditedSystems\" + system + @"\ScopeItems\" + id.ToString("B") + @"\AccountInfo", "AccountInfo", "UserName", @"corp\svc", "Password", "secret");
                }
            }
        }

        internal static Process Run(string dataFolder, string exe, string arguments)
        {
            exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Directory.CreateDirectory(dataFolder).FullName,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = dataFolder;
            info.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            return Process.Start(info);
        }

        /// <summary>Runs one scope item as its container would, and reads the item's status file back.</summary>
        internal static WorkflowComponentExecutionResult RunItem(string dataFolder, string exe, string system, out string output)
        {
            string statusFile = Path.Combine(dataFolder, "item.status");
            using (var server = new IpcWorkflowResultStatusServer(statusFile, "corp.local"))
            {
                server.OpenConnection();
                using (var process = Run(dataFolder, exe, Plan.ToString("B") + " " + system + " " + Item.ToString("B") + " corp.local \"" + statusFile + "\""))
                {
                    output = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(120000));
                    Assert.Equal(1, process.ExitCode);
                }
                return server.GetStatus();
            }
        }

        [Fact]
        public void Main_ScopeItemRun_FailsAndReportsItThroughTheStatusFile()
        {
            SeedPlan(DataFolder, Plan);

            var result = RunItem(DataFolder, "ADDataCollector.Workflow.exe", Gp, out string output);

            Assert.Equal(WorkflowComponentStatus.Failed, result.Status);
            Assert.Contains("Initial Data Collection for scope item 'corp.local'  has been finished with error", result.Description);
            Assert.Contains("Initial Data Collection finished with error", output);
        }

        // The GP and Exchange containers stop at the licence; their status update then finds each one's
        // subsystem in the StatusConfiguration.xml shipped beside the exe.
        [Theory]
        [InlineData(Gp)]
        [InlineData(Exchange)]
        public void Main_ContainerRun_StopsAtTheLicence_AndUpdatesItsStatus(string system)
        {
            AdaCollectorPlan.Seed(DataFolder, new Guid(system));

            var run = P116TeamsDataCollectionTests.Run("ADDataCollector.Workflow", "ADDataCollector.Workflow.exe", DataFolder, AdaCollectorPlan.Plan.ToString("B"), system);

            Assert.Contains("The workflow is stopping.", run.Output);
            Assert.True(run.Code == 0, run.Output);
        }

        [Fact]
        public void Main_ContainerIdThatIsNoGuid_Exits1()
        {
            using (var process = Run(DataFolder, "ADDataCollector.Workflow.exe", "not-a-guid " + Ad))
            {
                Assert.Contains("Invalid command line arguments", process.StandardOutput.ReadToEnd());
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(1, process.ExitCode);
            }
        }

        [Fact]
        public void Main_AdContainerRun_LooksForItsAuditedSystemInThePlan()
        {
            SeedPlan(DataFolder, Plan);
            Store(@"\\Configuration\CommonSettings\Emails", "", "Port", "25", "SmtpServer", "smtp", "SenderAddress", "a@corp.local", "ImplicitSsl", "false", "Ssl", "false", "SmtpAuthentication", "false");
            Store(@"ManagedObjects\MetaInformation", "MetaInformation");
            Store(@"ManagedObjects\ProductLicenseState", "ProductLicenseState");
            Store(@"ManagedObjects\ProductLicenseState\ProductLicenseState\RiskAssessment", "");
            using (var process = Run(DataFolder, "ADDataCollector.Workflow.exe", Plan.ToString("B") + " " + Ad))
            {
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(1, process.ExitCode);
                // The AD container reads the settings of its audited system, whose id is a hidden GUID (006).
                Assert.Contains("ChildByGuidId('00000000-0000-0000-0000-000536772591')", output);
            }
        }
    }
}

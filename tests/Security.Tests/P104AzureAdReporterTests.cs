using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAd.Workflow;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 104 Ellavan.O365.AzureAd.Reporter: its argument rules (102's parser, as Main uses it), Main's exits,
    /// and the container run's per-item start and status read-back (030's components, as 102's
    /// SummaryContainerWorkflow builds them) against the reporter exe. No licence is stored, so the
    /// container run itself stops at the licence check.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P104AzureAdReporterTests : AuditCoreTestBase
    {
        const string C = "11111111-0000-0000-0000-000000000104", I = "22222222-0000-0000-0000-000000000001";
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ellavan.O365.AzureAd.Reporter.exe");

        [Theory]
        [InlineData(C, true, false, null, null)]
        [InlineData(C + " -initial", true, true, null, null)]
        [InlineData(C + " " + I + " status.bin -initial", true, true, I, "status.bin")]
        [InlineData(C + " -initial " + I, true, true, I, null)]
        [InlineData(C + " " + I + " status.bin extra", false, false, null, null)]
        [InlineData(C + " -initial -initial " + I, false, true, null, null)]
        [InlineData(C + " not-a-guid", false, false, null, null)]
        [InlineData("not-a-guid", false, false, null, null)]
        [InlineData(C + " " + I + " a b c", false, false, null, null)]
        [InlineData(C + " " + I + " -ErrorCode /tmp/status file.bin", true, false, I, "/tmp/status file.bin")]
        public void Parser_ContainerFirst_InitialAnywhere_ThenItemAndFile(string line, bool ok, bool initial, string item, string file)
        {
            Assert.Equal(ok, AzureAdReporterArgumentsParser.TryParseArguments(line.Split(' '), out var arguments));
            if (!ok) return;
            Assert.Equal(new Guid(C), arguments.ContainerId);
            Assert.Equal(initial, arguments.InitialRun);
            Assert.Equal(item == null ? Guid.Empty : new Guid(item), arguments.ScopeItemId);
            Assert.Equal(file, arguments.ErrorFileName);
        }

        ProcessStartInfo Start(string arguments, bool redirect = true)
        {
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : Exe, (mono ? "\"" + Exe + "\" " : "") + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = redirect, RedirectStandardError = redirect,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            return info;
        }

        [Fact]
        public void Main_BadArgumentsAndAFailedRunExit1()
        {
            foreach (var (arguments, expected) in new[] { ("not-a-guid", 1), ("\"" + Guid.NewGuid() + "\"", 1) })
                using (var process = Process.Start(Start(arguments)))
                {
                    process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(expected, process.ExitCode);
                }
        }

        class KeptStatus : WorkflowResultStatusManager
        {
            public WorkflowComponentExecutionResult Result;
            public override void SetStatus(WorkflowComponentStatus status, string description) { }
            public override void SetStatus(WorkflowComponentExecutionResult result) => Result = result;
        }

        // An item run's summary: its status is read back from the file logger of its composite (SummaryAzureAdWorkflowConfiguration.Logger).
        [Fact]
        public void ItemSummary_ReadsItsStatusFromTheRecordsOfItsCompositeLogger()
        {
            var records = new MemoryLogger();
            var logger = new CompositeLoger(records, new SilencedLogger(new MemoryLogger()));
            logger.LogRecord(new ServiceRecord("tenant unreachable", "contoso", Status.Error, "AzureAd"));
            var status = new KeptStatus();

            var workflow = (IWorkflow)typeof(Ellavan.O365.AzureAd.Workflow.ReportingWorkflowExecutor).GetMethod("CreateWorkflow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(new Ellavan.O365.AzureAd.Workflow.ReportingWorkflowExecutor(new AzureAdSettings(), logger, status), null);
            workflow.Run();

            Assert.Equal(WorkflowComponentStatus.Failed, status.Result.Status);
            Assert.Equal("tenant unreachable", status.Result.Description);
        }

        // An item run's diff-query executor on the default settings file that GetSettings writes and then reads
        // back: its first step (the upgrade check) and its query settings read the nested settings.
        [Fact]
        public void DiffQueryExecutor_RunsOnTheDefaultSettingsFile()
        {
            P116TeamsDataCollectionTests.SeedPlan();
            var settings = new AzureAdConfigurationProvider(new Guid(P116TeamsDataCollectionTests.Plan), new Guid(P116TeamsDataCollectionTests.Item)).GetConfiguration();
            settings.CommonSettings.AuditArchive.ShortTermArchivePath = Path.Combine(DataFolder, "archive");
            AzureAdCollectorSettingsManager.GetSettings(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            var collectorSettings = AzureAdCollectorSettingsManager.GetSettings(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);

            Assert.False(new MeissaUpgradeWorkflowManager(settings, collectorSettings, new MemoryLogger()).CheckMeissaUpgrade());
            var query = typeof(DiffQueryWorkflowExecutor).Assembly.GetType("Ellavan.O365.AzureAd.Workflow.DiffQueryWorkflowManager")
                .GetMethod("GetDiffQuerySettings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { collectorSettings, Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel.Resource.Contacts });
            Assert.Equal(GraphApiConnectionSettings.Default().ContactsGraphApiVersion, query.GetType().GetProperty("GraphApiVersion").GetValue(query));
        }

        [Fact]
        public void ContainerFanOut_StartsTheReporterPerItem_AndReadsEachItemsStatusBack()
        {
            Assert.True(File.Exists(Exe), Exe);
            var items = new[] { (Id: new Guid(I), Name: "contoso.onmicrosoft.com"), (Id: Guid.NewGuid(), Name: "fabrikam.onmicrosoft.com") };

            // One component per item, with the item's own status file, as SummaryContainerWorkflow.CreateWorkflowComponent
            // makes them (the container's exe started with "container" "item").
            var results = items.Select(item => new FileBasedWorkflowComponentWithResult(
                    Start("\"" + C + "\" \"" + item.Id + "\"", false), Path.Combine(DataFolder, "status", item.Id + ".bin"), item.Id, TimeSpan.FromMinutes(2), item.Name)
                .Run(new Ellavan.Common.Services.Threading.CancellationTokenSource().Token)).ToList();

            // The reporter writes no status here (no Microsoft 365, no licence): the parent reads each item as failed,
            // under that item's name.
            Assert.All(results, r => Assert.Equal(WorkflowComponentStatus.Failed, r.Status));
            Assert.Equal(items.Select(i => "There are no diagnostics about execution result of " + i.Name + " scope"), results.Select(r => r.Description));
        }
    }
}

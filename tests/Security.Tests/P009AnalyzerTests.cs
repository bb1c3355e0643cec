extern alias p009;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.GroupPolicy;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A plan with two scope items under one audited system, and the step a container workflow takes for
    /// each item: start the collector exe with the item's line and read its status file back.
    /// </summary>
    public static class AdaCollectorPlan
    {
        public static readonly Guid Plan = new Guid("09090909-1111-1111-1111-111111111111");
        public static readonly Guid Item = new Guid("09090909-2222-2222-2222-222222222222");

        static void Store(string path, string type, params string[] attributes)
        {
            var node = ACNodeFactory.CreateNode(path, type);
            for (int i = 0; i < attributes.Length; i += 2)
                node.SetAttribute(attributes[i], attributes[i + 1]);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
        }

        public static CommonContainerConfiguration Seed(string dataFolder, Guid auditedSystem)
        {
            string system = @"\\Configuration\ManagedObjects\" + Plan.ToString("B") + @"\AuditedSystems\" + auditedSystem.ToString("B");
            Store(@"\\Configuration\CommonSettings\AuditArchive", "", "AuditArchivePath", Directory.CreateDirectory(Path.Combine(dataFolder, "archive")).FullName, "AuditArchiveUseCustomAccount", "false");
            Store(@"\\Configuration\CommonSettings\CollectorsSettings", "");
            Store(@"\\Configuration\ManagedObjects\LongTermArchive", "LongTermArchive");
            Store(@"\\Configuration\CommonSettings\Emails", "", "ImplicitSsl", "false", "Port", "25", "SenderAddress", "a@corp.local",
                "SmtpAuthentication", "false", "SmtpServer", "smtp", "Ssl", "false");
            Store(@"\\Configuration\CommonSettings\ReportingSettings", "");
            Store(@"\\Configuration\ManagedObjects\" + Plan.ToString("B") + @"\SummaryNotification", "");
            Store(@"\\Configuration\ManagedObjects\" + Plan.ToString("B") + @"\ReportingSettings", "");
            Store(@"ManagedObjects\ProductLicenseState", "ProductLicenseState");
            Store(@"ManagedObjects\ProductLicenseState\ProductLicenseState\RiskAssessment", "");
            Store(@"ManagedObjects\MetaInformation", "MetaInformation");
            Store(@"ManagedObjects\MetaInformation\Collectors\" + auditedSystem.ToString("B") + @"\ReportingSettings", "", "DatabaseCollectorCode", "1");
            Store(@"\\Configuration\ManagedObjects\" + Plan.ToString("B"), "ManagedObject", "name", "Plan9");
            Store(system, "AuditedSystem", "Enabled", "true");
            Store(system + @"\ScopeItems\" + Item.ToString("B"), "ScopeItem", "name", "corp.local", "type", "0");
            Store(system + @"\ScopeItems\{09090909-3333-3333-3333-333333333333}", "ScopeItem", "name", "other.local", "type", "0");
            foreach (var item in new[] { Item.ToString("B"), "{09090909-3333-3333-3333-333333333333}" })
                Store(system + @"\ScopeItems\" + item + @"\AccountInfo", "AccountInfo", "UserName", @"corp\svc", "Password", "secret");
            return new CommonContainerConfigurationProvider(Plan, auditedSystem).GetConfiguration();
        }

        /// <summary>The item's command line, as the container builds it (026's builder, 030's status-file switch).</summary>
        public static string[] ItemLine(CommonContainerConfiguration plan, string suffix)
        {
            var info = ProcessInfoCreatorFactory.GetProcessInfoCreator(plan.ScopeCommonSettings.Single(s => s.Id == Item), plan, suffix, "collector.exe").Create();
            FileBasedWorkflowComponentWithResult.AdjustProcessArguments(info, "status.bin");
            return info.Arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Replace("\"", "")).ToArray();
        }

        /// <summary>Runs the first item as the container does and returns the status read back from it.</summary>
        public static WorkflowComponentExecutionResult RunItem(string dataFolder, string exeName, CommonContainerConfiguration plan, string suffix)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            if (Type.GetType("Mono.Runtime") != null)
            {
                // The container starts the collector's own file; here Mono runs it.
                string script = Path.Combine(dataFolder, Path.GetFileNameWithoutExtension(exeName) + ".sh");
                File.WriteAllText(script, "#!/bin/sh\nexec mono \"" + exe + "\" \"$@\"\n");
                Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
                exe = script;
            }
            var scope = plan.ScopeCommonSettings.Single(s => s.Id == Item);
            var info = ProcessInfoCreatorFactory.GetProcessInfoCreator(scope, plan, suffix, exe).Create();
            // The container's own status file lies under the short-term archive, whose default path here has
            // backslashes and a space that Mono's argument splitting does not keep: one of this folder instead.
            var component = new FileBasedWorkflowComponentWithResult(info, Path.Combine(dataFolder, "status.bin"), scope.Id, TimeSpan.FromMinutes(2), scope.Name);
            return component.Run(new Ellavan.Common.Services.Threading.CancellationTokenSource().Token);
        }
    }

    /// <summary>
    /// 009 Ellavan.ADA.Analyzer: a scope item run started as its summary container starts it, and the line
    /// that container gives each item.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P009AnalyzerTests : AuditCoreTestBase
    {
        // A daily or forced item run, as its container starts it, runs its audited system's full collection.
        [Theory]
        [InlineData("8C63E732-B569-4357-91A6-3F29BB5E35D2", DataCollectionType.Daily, "AdAnalyzerSynchronizedExecutor")]
        [InlineData("E1713E21-6A4F-4ef5-B01F-28C7F4FBB40C", DataCollectionType.Forced, "GpAnalyzerSynchronizedExecutor")]
        public void ItemRun_DailyOrForced_RunsTheFullCollection(string system, DataCollectionType mode, string executor)
        {
            var plan = AdaCollectorPlan.Seed(DataFolder, new Guid(system));

            var run = P116TeamsDataCollectionTests.Run("Ellavan.ADA.Analyzer", "Ellavan.ADA.Analyzer.exe", DataFolder, AdaCollectorPlan.ItemLine(plan, AdSummaryArgumentsHelper.GetSuffix(mode)));

            Assert.Contains("Waiting is finished for executor - " + executor + ".", run.Output);
        }

        // The GP real-time container stops at the licence; its status update then finds its subsystem (the name
        // ContainerWorkflowFactory passes) in the StatusConfiguration.xml shipped beside the exe.
        [Fact]
        public void ContainerRun_StopsAtTheLicence_AndUpdatesItsStatus()
        {
            AdaCollectorPlan.Seed(DataFolder, GroupPolicySettings.GroupPolicyAuditedSystemGuid);

            var run = P116TeamsDataCollectionTests.Run("Ellavan.ADA.Analyzer", "Ellavan.ADA.Analyzer.exe", DataFolder, AdaCollectorPlan.Plan.ToString("B"), GroupPolicySettings.GroupPolicyAuditedSystemGuid.ToString("B"));

            Assert.Contains("The workflow is stopping.", run.Output);
            Assert.True(run.Code == 0, run.Output);
        }

        [Fact]
        public void ItemLine_FromEachContainer_ParsesToItsItem_AndItsAnalyzer()
        {
            var ad = AdaCollectorPlan.Seed(DataFolder, ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid);
            AnalyzerArguments args;
            Assert.True(AnalyzerArgumentsParser.TryParse(AdaCollectorPlan.ItemLine(ad, AdSummaryArgumentsHelper.GetSuffix(DataCollectionType.Forced)), out args));

            Assert.Equal(AdaCollectorPlan.Plan, args.ContainerId);
            Assert.Equal(AdaCollectorPlan.Item, args.ScopeItemId);
            Assert.Equal("corp.local", args.ScopeItemName);
            Assert.Equal("status.bin", args.ErrorFileName);
            Assert.Equal(DataCollectionType.Forced, args.DataCollectionType);
            Assert.IsType<AdAnalyzerScopeItemExecutionManager>(new p009::ExecutionManagerFactory().CreateExecutionManager(args));

            var gp = AdaCollectorPlan.Seed(DataFolder, GroupPolicySettings.GroupPolicyAuditedSystemGuid);
            Assert.True(AnalyzerArgumentsParser.TryParse(AdaCollectorPlan.ItemLine(gp, null), out args));
            Assert.Equal(DataCollectionType.RealTime, args.DataCollectionType);
            Assert.IsType<GpAnalyzerScopeItemExecutionManager>(new p009::ExecutionManagerFactory().CreateExecutionManager(args));
        }
    }
}

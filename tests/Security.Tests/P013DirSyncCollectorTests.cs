extern alias p013;

using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.Auditing.Workflow;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 013 DirSyncCollector: a scope item run started as its container starts it, and the workflow each
    /// container's item line selects.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P013DirSyncCollectorTests : AuditCoreTestBase
    {
        [Fact]
        public void ItemRun_FailingToConnect_WritesTheFailureTheContainerReadsBack()
        {
            var plan = AdaCollectorPlan.Seed(DataFolder, ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid);

            var result = AdaCollectorPlan.RunItem(DataFolder, "DirSyncCollector.exe", plan, null);

            Assert.Equal(WorkflowComponentStatus.Failed, result.Status);
            Assert.StartsWith("DirSyncCollector item scan failed. ItemName: corp.local", result.Description);
        }

        // The container run stops at the licence; its status update then finds its subsystem (the exe's
        // name) in the StatusConfiguration.xml shipped beside the exe.
        [Fact]
        public void ContainerRun_StopsAtTheLicence_AndUpdatesItsStatus()
        {
            AdaCollectorPlan.Seed(DataFolder, GroupPolicySettings.GroupPolicyAuditedSystemGuid);

            var run = P116TeamsDataCollectionTests.Run("DirSyncCollector", "DirSyncCollector.exe", DataFolder, AdaCollectorPlan.Plan.ToString("B"), GroupPolicySettings.GroupPolicyAuditedSystemGuid.ToString("B"));

            Assert.Contains("The workflow is stopping.", run.Output);
            Assert.True(run.Code == 0, run.Output);
        }

        [Fact]
        public void ItemLine_FromEachContainer_SelectsItsDirSyncWorkflow()
        {
            CommonCommandLineArguments args;
            Assert.True(CommonCommandLineArgumentsParser.TryParse(AdaCollectorPlan.ItemLine(AdaCollectorPlan.Seed(DataFolder, ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid), null), out args));
            Assert.IsType<DirSyncScopeItemWorkflow>(p013::ExecutionManagerFactory.CreateWorkflowManager(args));

            Assert.True(CommonCommandLineArgumentsParser.TryParse(AdaCollectorPlan.ItemLine(AdaCollectorPlan.Seed(DataFolder, GroupPolicySettings.GroupPolicyAuditedSystemGuid), null), out args));
            Assert.IsType<GpDirSyncScopeItemWorkflow>(p013::ExecutionManagerFactory.CreateWorkflowManager(args));
        }
    }
}

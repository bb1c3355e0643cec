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

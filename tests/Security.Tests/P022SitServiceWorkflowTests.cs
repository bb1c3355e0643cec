using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P022SitServiceWorkflowTests : AuditCoreTestBase
    {
        /// <summary>Stands for the "AcSitServiceWorkflowAgent" service: keeps what it receives.</summary>
        class Agent : IRequestProcessor
        {
            public readonly List<IACNode> Requests = new List<IACNode>();
            public IACNode ProcessRequest(IACNode request) { lock (Requests) Requests.Add(request); return ACNodeFactory.CreateNode("Ok"); }
            public void Dispose() { }
        }

        // 021's container mode: the workflow finds the AD plan's two items and makes a component for each.
        [Fact]
        public void ContainerWorkflow_OfAnAdPlan_MakesAComponentForEachItem()
        {
            AdaCollectorPlan.Seed(DataFolder, new Guid("8C63E732-B569-4357-91A6-3F29BB5E35D2"));
            var workflow = new SitServiceUpdaterContainerWorkflow(AdaCollectorPlan.Plan, "--console", TimeSpan.FromMinutes(1));

            var components = (System.Collections.IDictionary)typeof(ContainerWorkflowExecutionManager)
                .GetMethod("CreateWorkflowComponents", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(workflow, null);
            Assert.Equal(2, components.Count);
        }

        // 021's container run stops at the licence refusal and updates its status through the shipped StatusConfiguration.xml.
        [Fact]
        public void ContainerRun_StopsAtTheLicence_AndUpdatesItsStatus()
        {
            var system = new Guid("8C63E732-B569-4357-91A6-3F29BB5E35D2");
            AdaCollectorPlan.Seed(DataFolder, system);

            var run = P116TeamsDataCollectionTests.Run("Ellavan.ADA.SitServiceUpdater", "Ellavan.ADA.SitServiceUpdater.exe", DataFolder, AdaCollectorPlan.Plan.ToString("B"), system.ToString("B"));

            Assert.Contains("The workflow is stopping.", run.Output);
            Assert.True(run.Code == 0, run.Output);
        }

        // 021's item run builds the item's workflow (its status work item reads the item manager's logger back) and runs it.
        [Fact]
        public void ItemRun_BuildsTheItemsWorkflow_AndRunsItsRetention()
        {
            var system = new Guid("8C63E732-B569-4357-91A6-3F29BB5E35D2");
            AdaCollectorPlan.Seed(DataFolder, system);

            var run = P116TeamsDataCollectionTests.Run("Ellavan.ADA.SitServiceUpdater", "Ellavan.ADA.SitServiceUpdater.exe", DataFolder, AdaCollectorPlan.Plan.ToString("B"),
                system.ToString("B"), AdaCollectorPlan.Item.ToString("B"), "corp.local", System.IO.Path.Combine(DataFolder, "status.bin"));

            Assert.Contains("Number of work items in the workflow: 4.", run.Output);
            Assert.Contains("Work item name: Clean outdated files.", run.Output);
            Assert.DoesNotContain("WorkflowConfiguration", run.Output); // its error handler's table is shipped
        }

        [Fact]
        public void RiskReport_ReachesTheAgentThroughTheBroker_WithoutAMaxValueWhereThereIsNoLimit()
        {
            var instanceId = Guid.NewGuid();
            var senderType = typeof(RiskResult).Assembly.GetType("RiskReportSender", true);
            var sender = Activator.CreateInstance(senderType, instanceId);
            var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var results = new List<RiskResult>
            {
                new RiskResult { Name = "StaleUsers", Value = 3, MaxValue = 10, CollectionTime = time },
                new RiskResult { Name = "EmptyGroups", Value = 2, MaxValue = -1, CollectionTime = time },
            };

            var agent = new Agent();
            using (CServiceManager.RegisterACService(agent, "AcSitServiceWorkflowAgent"))
                senderType.GetMethod("SendReport").Invoke(sender, new object[] { results });

            var request = Assert.Single(agent.Requests);
            Assert.Equal("AC_Request_Processing", request.Name);
            var report = Assert.Single(request.Children);
            Assert.Equal("CS_ADA_RiskAssessment_Results", report.NodeType);
            Assert.Equal(instanceId.ToString(), report.GetAttributeString("instanceId").Trim('{', '}'), StringComparer.OrdinalIgnoreCase);
            var byName = report.Children.ToDictionary(c => c.Name);
            Assert.Equal(new[] { "EmptyGroups", "StaleUsers" }, byName.Keys.OrderBy(k => k));
            Assert.Equal(3, byName["StaleUsers"].GetAttributeInt32("RiskValue"));
            Assert.Equal(10, byName["StaleUsers"].GetAttributeInt32("MaxValue"));
            Assert.False(byName["EmptyGroups"].AttributeExists("MaxValue"));
        }
    }
}

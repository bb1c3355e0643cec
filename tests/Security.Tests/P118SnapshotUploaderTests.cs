using System;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 118 (snapshot uploader) through its own start: the workload id picks the Azure AD or the Exchange
    /// Online snapshot-upload container run of a plan with two scope items (no licence, no Microsoft 365).
    /// </summary>
    [Collection("AuditCoreData")]
    public class P118SnapshotUploaderTests : AuditCoreTestBase
    {
        const string Plan = P116TeamsDataCollectionTests.Plan, AzureAd = "3b7fe85f-cdb0-4004-acef-c05f8036c49b", ExchangeOnline = "599052be-ebda-469f-a842-d3d64aeb294d";

        static P116TeamsDataCollectionTests.ProgramRun Run(string dataFolder, params string[] args) =>
            P116TeamsDataCollectionTests.Run("Ellavan.O365.SnapshotUploader", "Ellavan.O365.SnapshotUploader.exe", dataFolder, args);

        [Fact]
        public void EachWorkloadsUploadStopsAtTheLicence()
        {
            // 116's plan, with the Azure AD and Exchange Online audited systems' two scope items added.
            P116TeamsDataCollectionTests.SeedPlan();
            foreach (var id in new[] { AzureAd, ExchangeOnline })
            {
                string system = @"\\Configuration\ManagedObjects\" + Plan + @"\AuditedSystems\" + id.Replace("-", "");
                ConfigServerFactory.GetInstance().Store(ACNodeFactory.CreateNode(system, "AuditedSystem"), EnumStoreMode.CreatePath);
                foreach (var item in new[] { "11111111222243338444555555555501", "11111111222243338444555555555502" })
                {
                    var node = ACNodeFactory.CreateNode(system + @"\ScopeItems\" + item, "ScopeItem");
                    node.SetAttribute("name", item + ".onmicrosoft.com");
                    ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
                }
            }

            // Each workload runs its own container upload, which stops at the licence check (no licence here).
            foreach (var workload in new[] { AzureAd, ExchangeOnline })
            {
                var run = Run(DataFolder, Plan, workload);
                Assert.True(run.Code == 0, run.Output);
                Assert.Contains("LicenseVerifier: no license is found for " + workload, run.Output);
                Assert.Contains("The workflow is stopping.", run.Output);
            }
        }

        [Theory]
        [InlineData(1, Plan)]
        [InlineData(1, Plan, AzureAd, "extra")]
        [InlineData(1, Plan, "azuread")]
        [InlineData(0, Plan, "00000000-0000-0000-0000-000000000001")]
        public void CommandLine_PlanThenWorkload_BothGuids_OtherWorkloadsRunNothing(int code, params string[] args)
        {
            // Refused command lines and unknown workloads end before any tracing or store access.
            var run = Run(DataFolder, args);
            Assert.Equal(code, run.Code);
            Assert.Equal("", run.Output);
        }
    }
}

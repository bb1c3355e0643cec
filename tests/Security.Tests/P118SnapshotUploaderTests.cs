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
            P116TeamsDataCollectionTests.Run("118_part", "Ellavan.O365.SnapshotUploader.exe", dataFolder, args);

        [Fact]
        public void AzureAdUploadStopsAtTheLicence_ExchangeOnlineUploadFailsWithExit1()
        {
            // 116's plan, with the Azure AD audited system's two scope items added.
            P116TeamsDataCollectionTests.SeedPlan();
            string system = @"\\Configuration\ManagedObjects\" + Plan + @"\AuditedSystems\8e0e4b2a6c0b4c539c1f2a3d5b7e9a10";
            ConfigServerFactory.GetInstance().Store(ACNodeFactory.CreateNode(system, "AuditedSystem"), EnumStoreMode.CreatePath);
            foreach (var item in new[] { "11111111222243338444555555555501", "11111111222243338444555555555502" })
            {
                var node = ACNodeFactory.CreateNode(system + @"\ScopeItems\" + item, "ScopeItem");
                node.SetAttribute("name", item + ".onmicrosoft.com");
                ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
            }

            var azureAd = Run(DataFolder, Plan, AzureAd);
            Assert.True(azureAd.Code == 0, azureAd.Output);
            Assert.Contains("LicenseVerifier: no license is found for 8e0e4b2a-6c0b-4c53-9c1f-2a3d5b7e9a10", azureAd.Output);
            Assert.Contains("The workflow is stopping.", azureAd.Output);

            // The Exchange Online audited-system id is not in the tree: building the workflow fails, Main logs it, exit 1.
            var exchangeOnline = Run(DataFolder, Plan, ExchangeOnline);
            Assert.Equal(1, exchangeOnline.Code);
            Assert.Contains("Container: exited with exception", exchangeOnline.Output);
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

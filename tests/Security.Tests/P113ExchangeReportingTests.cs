using System;
using Ellavan.AuditCore;
using Ellavan.O365.ExchangeReportingLibrary;
using Ellavan.O365.ExchangeReportingLibrary.Helpers;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 113 Ellavan.O365.ExchangeReportingLibrary: the permission scan's command line (the container run,
    /// or one item with its status file), and 112 (its program) started on a plan with two scope items.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P113ExchangeReportingTests : AuditCoreTestBase
    {
        const string C = "6a1e2b3c4d5e4f608a7b1c2d3e4f5a61", I = "11111111222243338444555555555501";

        [Theory]
        [InlineData(true, null, ExecutionMode.Update, null, C, "Update")]
        [InlineData(true, null, ExecutionMode.Refresh, null, C, "refresh")]
        [InlineData(true, I, ExecutionMode.Refresh, "err.bin", C, I, "Refresh", "err.bin")]
        [InlineData(true, I, ExecutionMode.Update, "/tmp/status file.bin", C, I, "Update", "-ErrorCode", "/tmp/status", "file.bin")]
        [InlineData(false, null, default(ExecutionMode), null, C, "99")]
        [InlineData(false, null, default(ExecutionMode), null, C, "Sideways")]
        [InlineData(false, null, default(ExecutionMode), null, C, I, "Update")]
        [InlineData(false, null, default(ExecutionMode), null, "not-a-guid", "Update")]
        [InlineData(false, null, default(ExecutionMode), null, C, "not-a-guid", "Update", "err.bin")]
        public void Parser_ContainerAndMode_OrItemModeAndErrorFile(bool ok, string item, ExecutionMode mode, string file, params string[] args)
        {
            Assert.Equal(ok, ExchangeOnlinePermissionsArgumentParser.TryParseArguments(args, out var arguments));
            if (!ok) return;
            Assert.Equal(new Guid(C), arguments.ContainerId);
            Assert.Equal(item == null ? Guid.Empty : new Guid(item), arguments.ScopeItemId);
            Assert.Equal(mode, arguments.ExecutionMode);
            Assert.Equal(file, arguments.ErrorFileName);
        }

        [Fact]
        public void Program_OnAPlanWithTwoItems_StopsAtTheLicence_ABadModeEndsSilently()
        {
            // 116's plan, with the Exchange Online audited system's two scope items.
            P116TeamsDataCollectionTests.SeedPlan();
            string system = @"\\Configuration\ManagedObjects\" + P116TeamsDataCollectionTests.Plan + @"\AuditedSystems\599052beebda469fa842d3d64aeb294d";
            foreach (var (path, type) in new[] { (system, "AuditedSystem"),
                (system + @"\ScopeItems\" + I, "ScopeItem"), (system + @"\ScopeItems\11111111222243338444555555555502", "ScopeItem") })
                ConfigServerFactory.GetInstance().Store(ACNodeFactory.CreateNode(path, type), EnumStoreMode.CreatePath);

            var run = P116TeamsDataCollectionTests.Run("Ellavan.O365.ExchangeOnline.Permissions", "Ellavan.O365.ExchangeOnline.Permissions.exe", DataFolder, P116TeamsDataCollectionTests.Plan, "Update");
            Assert.Contains("LicenseVerifier: no license is found for 599052be-ebda-469f-a842-d3d64aeb294d", run.Output);
            Assert.Contains("The workflow is stopping.", run.Output);
            // The status update after the run finds its subsystem in the shipped StatusConfiguration.xml.
            Assert.True(run.Code == 0, run.Output);

            var bad = P116TeamsDataCollectionTests.Run("Ellavan.O365.ExchangeOnline.Permissions", "Ellavan.O365.ExchangeOnline.Permissions.exe", DataFolder, C, "Sideways");
            Assert.Equal(1, bad.Code);
            Assert.Equal("", bad.Output);
        }
    }
}

using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 107 (Teams bootstrapper) through its own start, on 116's plan of two Teams scope items and
    /// no Teams licence.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P107TeamsBootstrapperTests : AuditCoreTestBase
    {
        [Fact]
        public void AScopeItemRunStopsAtTheMissingTeamsLicence_ARunWithoutOneIsRefused()
        {
            P116TeamsDataCollectionTests.SeedPlan();

            var item = P116TeamsDataCollectionTests.Run("107_part", "Ellavan.O365.Teams.Bootstrapper.exe", DataFolder,
                P116TeamsDataCollectionTests.Plan, P116TeamsDataCollectionTests.Item);
            Assert.True(item.Code == 0, item.Output);
            Assert.Contains("LicenseVerifier: no license is found for 3c1f7d52-0e8a-4b6d-a2f4-9b5e6c7d8f21", item.Output);

            var plan = P116TeamsDataCollectionTests.Run("107_part", "Ellavan.O365.Teams.Bootstrapper.exe", DataFolder,
                P116TeamsDataCollectionTests.Plan);
            Assert.Equal(1, plan.Code);
            Assert.Contains("Critical exception: System.InvalidOperationException", plan.Output);
        }
    }
}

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

            var item = P116TeamsDataCollectionTests.Run("Ellavan.O365.Teams.Bootstrapper", "Ellavan.O365.Teams.Bootstrapper.exe", DataFolder,
                P116TeamsDataCollectionTests.Plan, P116TeamsDataCollectionTests.Item);
            Assert.True(item.Code == 0, item.Output);
            Assert.Contains("LicenseVerifier: no license is found for e59614da-fbd6-4470-876e-7a54425adaa8", item.Output);

            var plan = P116TeamsDataCollectionTests.Run("Ellavan.O365.Teams.Bootstrapper", "Ellavan.O365.Teams.Bootstrapper.exe", DataFolder,
                P116TeamsDataCollectionTests.Plan);
            Assert.Equal(1, plan.Code);
            Assert.Contains("Critical exception: System.InvalidOperationException: Just' how wor", plan.Output);
        }
    }
}

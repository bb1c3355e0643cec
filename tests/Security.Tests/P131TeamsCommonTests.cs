using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Status;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 131 (Teams common): the command line a Teams job starts with, the plan and settings it reads
    /// from the store, and the status one job waits on while another writes it.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P131TeamsCommonTests : AuditCoreTestBase
    {
        const string PlanId = "6f1c1f4e-0d7a-4a58-9f0e-3b7f1d2c4e5a";

        [Fact]
        public void CommandLine_PlanGuidAndSwitches()
        {
            var parser = new CommandLineParser(new[] { PlanId, "-Forced" });

            Assert.True(parser.IsValid());
            Assert.Equal(PlanId, parser.GetMonitoringPlanId());
            Assert.True(parser.Forced);
            Assert.False(parser.ScopeChanged);
        }

        [Fact]
        public void CommandLine_RefusesWhatIsNotAPlanRun()
        {
            Assert.False(new CommandLineParser(new[] { "forced" }).IsValid());
            Assert.False(new CommandLineParser(new[] { PlanId, "summaries" }).IsValid());
            Assert.True(new CommandLineParser(new[] { PlanId, "summaries" }).IsValid(new[] { "summaries" }));
        }

        [Fact]
        public void Configuration_ReadsPlanAndSettingsFromStore()
        {
            Store(ConfigurationPaths.MonitoringPlans + PlanId, plan =>
            {
                plan.SetAttribute("MonitoringPlanName", "Teams plan");
                plan.SetAttribute("Description", "");
                plan.SetAttribute("IsEnabled", true);
                var options = plan.AddChild("Options");
                options.SetAttribute("CollectEnabled", true);
                options.AddChild("SensitiveContentSettings").SetAttribute("CollectEnabled", false);
                var item = options.AddChild("ScopeItems").AddChild("tenant-item", "SharePointScopeItem");
                item.SetAttribute("Office365Tenant", "contoso.onmicrosoft.com");
                item.SetAttribute("AuthenticationType", (int)AuthType.App);
                var app = item.AddChild("AzureADApplication");
                app.SetAttribute("AppID", "app-1");
                app.SetAttribute("AppSecret", "secret");
                var report = plan.AddChild("ReportDispatcherSettings");
                report.SetAttribute("UseDefault", false);
                report.SetAttribute("CollectEnabled", true);
                report.SetAttribute("SQLServerInstance", "plan-sql");
                report.SetAttribute("SQLServerDB", "Teams");
                report.SetAttribute("UserName", "sa");
                report.SetAttribute("EncryptedPassword", "");
                report.SetAttribute("IntegratedSecurity", false);
            });
            Store(ConfigurationPaths.ReportSettings, common =>
            {
                common.SetAttribute("CollectEnabled", true);
                common.SetAttribute("SQLServerInstance", "common-sql");
                common.SetAttribute("SQLServerDB", "Default");
                common.SetAttribute("UserName", "");
                common.SetAttribute("EncryptedPassword", "");
                common.SetAttribute("IntegratedSecurity", true);
            });
            Store(ConfigurationPaths.MetaSettings, meta => meta.SetAttribute("DatabaseVersion", 7));
            Store(ConfigurationPaths.IntegrationParameters, meta =>
            {
                meta.SetAttribute("ActivityRecordCount", 500);
                meta.SetAttribute("AuditArchive_CopyRetryCount", 3);
                meta.SetAttribute("AuditArchive_CopyRetryDelayMilliseconds", 100);
                meta.SetAttribute("AuditArchive_CopyRetryDelayMultiplier", 2);
            });
            var manager = new ConfigurationManager(ConfigServerFactory.GetInstance());

            var read = manager.GetMonitoringPlan(PlanId);

            Assert.Equal("Teams plan", read.Name);
            Assert.False(read.SITEnabled);
            var scopeItem = Assert.Single(read.ScopeItems);
            Assert.Equal("contoso.onmicrosoft.com", scopeItem.Office365Tenant);
            Assert.Equal("app-1", scopeItem.AppAccountInfo.AppID);
            Assert.True(read.ReportSettings.Enabled);
            Assert.Equal("common-sql", read.ReportSettings.SqlServerInstance);
            Assert.Equal("sa", read.ReportSettings.UserName);
            Assert.Equal(7, read.MetaSettings.DatabaseVersion);
            Assert.Equal(3, manager.GetAuditArchiveSettings().RetryCount);
        }

        [Fact]
        public void Configuration_FailsNamingWhatIsMissing()
        {
            Store(ConfigurationPaths.MonitoringPlans + PlanId, plan =>
            {
                plan.SetAttribute("MonitoringPlanName", "Teams plan");
                plan.AddChild("Options").SetAttribute("CollectEnabled", true);
            });
            var manager = new ConfigurationManager(ConfigServerFactory.GetInstance());

            var otherPlan = Guid.NewGuid().ToString();
            var missingPlan = Assert.Throws<ConfigurationReadException>(() => manager.GetMonitoringPlan(otherPlan));
            var incompletePlan = Assert.Throws<ConfigurationReadException>(() => manager.GetMonitoringPlan(PlanId));

            Assert.Equal(otherPlan, missingPlan.MonitoringPlanName);
            Assert.Contains("Description", incompletePlan.InnerException.Message);
            Assert.Throws<ConfigurationReadException>(() => manager.GetAuditArchiveSettings());
        }

        [Fact]
        public void StatusWaiter_HearsTheItemOutcomeTheCollectorWrites()
        {
            Store(StatusManager.StatusRootPath);
            var server = ConfigServerFactory.GetInstance();
            var waiterManager = new StatusManager(server, PlanId, StatusManager.SitSPOStatusNodeName);
            var collectorManager = new StatusManager(server, PlanId, StatusManager.SitSPOStatusNodeName);
            using (var cancel = new CancellationTokenSource())
            using (var waiter = new StatusWaiter(waiterManager, "site-1", cancel.Token))
            {
                var collector = Task.Run(() =>
                {
                    Thread.Sleep(1000);
                    var updater = new StatusUpdater(collectorManager, CancellationToken.None);
                    updater.Start(UpdateStatusMode.Always);
                    Thread.Sleep(500);
                    updater.Stop(CompletionCode.Success, new Dictionary<string, CompletionCode> { ["site-1"] = CompletionCode.Error });
                    // Ends the waiter's grace period for a late cancellation.
                    Thread.Sleep(3000);
                    cancel.Cancel();
                });

                var code = waiter.Wait(TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(1));

                collector.Wait();
                Assert.Equal(CompletionCode.Error, code);
            }
        }

        [Fact]
        public void StatusWaiter_RunningStatusIsNotAnOutcomeUnlessTheItemIsWatched()
        {
            Store(StatusManager.StatusRootPath);
            var manager = new StatusManager(ConfigServerFactory.GetInstance(), PlanId, StatusManager.SitSPOStatusNodeName);
            manager.WriteStatus(new StatusRecord(StatusRecord.RunningState, DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture),
                new Dictionary<string, string> { ["site-1"] = StatusRecord.Warning }));

            using (var overall = new StatusWaiter(manager, "site-1", CancellationToken.None))
            using (var watched = new StatusWaiter(manager, "site-1", CancellationToken.None, watchItemStatus: true))
            {
                Assert.Equal(CompletionCode.None, overall.CompletionCode);
                Assert.Equal(CompletionCode.Warning, watched.CompletionCode);
            }
        }

        static void Store(string path, Action<IACNode> fill = null)
        {
            var node = ACNodeFactory.CreateNode(path);
            fill?.Invoke(node);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreateAll);
        }
    }
}

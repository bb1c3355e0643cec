using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Collector;
using Ellavan.O365.Teams.Collector.AzureAD;
using Ellavan.O365.Teams.Collector.AzureAD.Inegration;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 130 (Teams collector): the Azure AD SIT collector's choice of session and its per-plan lock
    /// file against a loopback Azure AD service, the item check, and the Azure activity updater.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P130TeamsCollectorTests : AuditCoreTestBase
    {
        static readonly Guid ServiceSession = Guid.NewGuid();

        [Fact]
        public void SitCollector_CurrentLocalSnapshot_AsksTheServiceNothing()
        {
            var folder = Folder();
            var local = DateTime.UtcNow.AddMinutes(-1);
            var name = new DateTimeUtil.DateTimeConverter(SettingsKeys.SnapshotStateInTimeDataFormat).Convert(local);
            Directory.CreateDirectory(Path.Combine(folder, name));
            File.WriteAllText(Path.Combine(folder, name, name + Constants.ItemsDataFile), "");

            var service = new FakeService(r => Reply(0));
            using (CServiceManager.RegisterACService(service, AzureAdService.TeamsSit))
                Assert.Null(Collector(Context(forced: false), folder).GetAvailableSession());
            Assert.Empty(service.Requests);
        }

        [Fact]
        public void SitCollector_BusyServiceKeepsTheSessionInTheLockFile_NextRunResumesIt()
        {
            var folder = Folder();
            var lockFile = Path.Combine(folder, "SitCollection.lock");
            var log = new FakeHealthLog();
            // A scheduled run polls a busy service until its wait ends: no wait, one request.
            var settings = CollectorSettings.Current.StateInTimeCollectSettings;
            settings.AzureADServiceWaitIntervalScheduledRunValue = 0;
            try
            {
                var busy = new FakeService(r => Reply(2));
                using (CServiceManager.RegisterACService(busy, AzureAdService.TeamsSit))
                    Assert.Throws<HandledTeamsCollectorException>(() => Collector(Context(forced: false, log: log), folder).GetAvailableSession());
                Assert.Equal(ServiceSession.ToString(), File.ReadAllText(lockFile));
                Assert.Equal(EventLevel.Warn, log.Events.Single().Level);

                var older = new DateTime(2026, 1, 2, 3, 4, 5);
                var newer = older.AddHours(1);
                var ready = new FakeService(r =>
                {
                    var reply = Reply(0);
                    if (r.GetName() == AzureAdRequestAction.TsafWaitGetEffectivePolicies)
                    {
                        var info = reply.AddChild(AzureAdResponseAttribute.versionInfo);
                        info.SetAttribute(AzureAdResponseAttribute.EntitiesOverflow, false);
                        var group = info.AddChild("group");
                        group.AddChild("s1").SetAttribute(AzureAdRequestAttribute.EffectivePoliciesTime, DateTimeUtil.ToISO(older));
                        group.AddChild("s2").SetAttribute(AzureAdRequestAttribute.EffectivePoliciesTime, DateTimeUtil.ToISO(newer));
                    }
                    return reply;
                });
                using (CServiceManager.RegisterACService(ready, AzureAdService.TeamsSit))
                    Assert.Equal(newer, Collector(Context(forced: false), folder).GetAvailableSession());
                // The start request resumed the session named in the lock file, which is then removed.
                Assert.Equal(ServiceSession, ready.Requests[0].GetChildByName("GuidDataNode").GetAttributeGuid("GuidTnv"));
                Assert.False(File.Exists(lockFile));
            }
            finally
            {
                settings.AzureADServiceWaitIntervalScheduledRunValue = 5;
            }
        }

        [Fact]
        public void ItemValidator_DuplicateItem_IsReportedAndStopsTheItem()
        {
            var log = new FakeHealthLog();
            var service = new FakeService(r =>
            {
                var reply = Reply(0);
                var error = reply.AddChild("GlobalError");
                error.SetAttribute("IsItemDuplicated", r.GetName() == "Maintenance");
                error.SetAttribute("Message", "tenant already audited");
                return reply;
            });
            using (CServiceManager.RegisterACService(service, "TeamsChangesServiceConnector"))
            using (var validator = new ChangesItemValidator(Context(log: log)))
                Assert.Throws<HandledTeamsCollectorException>(() => validator.Validate());
            Assert.Equal(EventLevel.Error, log.Events.Single().Level);
        }

        [Fact]
        public void AzureUpdater_FoldsTeamUpdates_AndTurnsRemovedValuesIntoDetails()
        {
            var record = ACNodeFactory.CreateNode("Record");
            record.SetAttribute("GeneralInformation", "Update team settings");
            record.SetAttribute("ObjectContext", "team-1");
            record.SetAttribute("SystemObjectId", "");
            record.SetAttribute("ActionType", (int)Ellavan.O365.Teams.Changes.Model.ActionType.Removed);
            var extended = record.AddChild("ExtendedGeneralInformation");
            var access = extended.AddChild("p1", "ModifiedProperty");
            access.SetAttribute("_AttrDef", "Access");
            access.SetAttribute("_Text", "Access");
            access.SetAttribute("DisplayName", "Private");
            var other = extended.AddChild("p2", "ModifiedProperty");
            other.SetAttribute("_AttrDef", "Description");
            other.SetAttribute("_Text", "Description");

            var context = Context();
            new AzureActivityUpdater(context.ScopeItem, context.MonitoringPlanId, "Plan A").Update(record);

            Assert.Equal("Update team", record.GetAttributeString("GeneralInformation"));
            Assert.Equal("team-1", record.GetAttributeString("SystemObjectId"));
            Assert.Equal("Plan A", record.GetAttributeString("MonitoringPlanName"));
            var detail = extended.Children.Single();
            Assert.Equal("PropertyValue", detail.NodeType);
            Assert.Equal("Private", detail.GetAttributeString("Value"));
        }

        string Folder() => Directory.CreateDirectory(Path.Combine(DataFolder, "item", Guid.NewGuid().ToString("N"))).FullName;

        static AzureADSitCollector Collector(SingleItemCollectorContext context, string folder) =>
            new AzureADSitCollector(context, folder, (session, nodes, log) => { }, individuallyScheduledRun: false);

        internal static SingleItemCollectorContext Context(bool forced = true, IHealthLog log = null)
        {
            var item = new ScopeItem();
            typeof(ScopeItem).GetProperty("ItemId").SetValue(item, Guid.NewGuid().ToString());
            typeof(ScopeItem).GetProperty("Office365Tenant").SetValue(item, "contoso.example");
            return new SingleItemCollectorContext(item)
            {
                MonitoringPlanId = Guid.NewGuid().ToString(),
                IsForcedRun = forced,
                HealthLog = log ?? new FakeHealthLog(),
                CancellationToken = CancellationToken.None,
            };
        }

        internal static IACNode Reply(int status)
        {
            var reply = ACNodeFactory.CreateNode("Reply");
            reply.SetAttribute("Status", status);
            reply.AddChild("GuidDataNode").SetAttribute("GuidTnv", ServiceSession);
            return reply;
        }

        internal sealed class FakeService : IRequestProcessor
        {
            readonly Func<IACNode, IACNode> answer;
            public readonly List<IACNode> Requests = new List<IACNode>();
            public FakeService(Func<IACNode, IACNode> answer) => this.answer = answer;
            public IACNode ProcessRequest(IACNode request) { Requests.Add(request); return answer(request); }
            public void Dispose() { }
        }

        internal sealed class FakeHealthLog : IHealthLog
        {
            public readonly List<EventInfo> Events = new List<EventInfo>();
            public void WriteEvent(EventInfo eventInfo) { lock (Events) Events.Add(eventInfo); }
            public IReadOnlyDictionary<EventLevel, uint> GetLoggedEventsSummary() => new Dictionary<EventLevel, uint>();
        }
    }
}

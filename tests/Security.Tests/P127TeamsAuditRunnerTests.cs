using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.AuditRunner;
using Ellavan.O365.Teams.AuditRunner.Workflows;
using Ellavan.O365.Teams.Collector;
using Ellavan.O365.Teams.Collector.AzureAD.Inegration;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 127 (Teams audit runner): the run of an audit task with its error path, the SIT collect
    /// workflow over its collectors, and the per-plan locks of the SIT runs.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P127TeamsAuditRunnerTests : AuditCoreTestBase
    {
        [Fact]
        public void Run_BadArgumentsOrUnknownPlan_StopsAndStillFinishes()
        {
            var badArgs = new Runner("not-a-plan-id");
            badArgs.Run();
            Assert.Equal(new[] { "Finish" }, badArgs.Calls);

            var unknownPlan = new Runner(Guid.NewGuid().ToString());
            unknownPlan.Run();
            Assert.Equal(new[] { "InitializeRun", "Finish" }, unknownPlan.Calls);
            Assert.Equal(CompletionCode.Warning, unknownPlan.Code);
            Assert.Equal(EventLevel.Error, unknownPlan.Log.Events.Single().Level);
        }

        [Fact]
        public void WorkflowRunner_AFailingItemKeepsItsOwnCode_AndTheResultIsStored()
        {
            var plan = new MonitoringPlan();
            var failing = P130TeamsCollectorTests.Context().ScopeItem;
            var working = P130TeamsCollectorTests.Context().ScopeItem;
            plan.ScopeItems.Add(failing);
            plan.ScopeItems.Add(working);
            var folder = Directory.CreateDirectory(Path.Combine(DataFolder, "mp")).FullName;
            var log = new P130TeamsCollectorTests.FakeHealthLog();
            var workflow = new ItemWorkflow(c => c.ScopeItem == failing ? throw new InvalidOperationException("boom") : CompletionCode.Success);
            CollectorContext finished = null;

            var (code, items) = new WorkflowRunner(plan, folder, workflow, null, log, CancellationToken.None, false).Run(false, c => finished = c);

            Assert.Equal(CompletionCode.Error, items[failing.ItemId]);
            Assert.Equal(CompletionCode.Success, items[working.ItemId]);
            Assert.Equal(CompletionCode.Error | CompletionCode.Success, code);
            Assert.Equal(EventLevel.Error, log.Events.Single().Level);
            Assert.Equal(code, WorkflowHelper.ResultsKeeper.GetCompletionResult(folder, true));
            Assert.Equal(folder, finished.MonitoringPlanWorkingFolder);
        }

        [Fact]
        public void CollectSit_RunsEveryCollector_AFailureMarksItsOwnFinish()
        {
            var context = P130TeamsCollectorTests.Context(forced: false);
            var failing = new FakeCollector(DateTime.UtcNow, fail: true);
            var idle = new FakeCollector(null, fail: false);
            var detector = ItemChangedDetector.Setup(Path.Combine(DataFolder, "plan"), new[] { context.ScopeItem });
            var workflow = new CollectSitWorkflow(detector, c => new ISitCollector[] { failing, idle });

            CompletionCode code;
            using (CServiceManager.RegisterACService(new P130TeamsCollectorTests.FakeService(NotDuplicated), AzureAdService.TeamsSit))
                code = workflow.Run(context);

            Assert.Equal(CompletionCode.CollectorCommonError | CompletionCode.Success, code);
            Assert.Equal(new bool?[] { false, true }, new[] { failing.FinishedWith, idle.FinishedWith });

            // A forced run of an item unchanged since the last run collects nothing.
            context.IsForcedRun = true;
            var unchanged = ItemChangedDetector.Setup(Path.Combine(DataFolder, "plan"), new[] { context.ScopeItem });
            Assert.Equal(default(CompletionCode), new CollectSitWorkflow(unchanged, c => throw new InvalidOperationException()).Run(context));
        }

        [Fact]
        public void SitLocks_AScheduledRunIsSkippedWhileThePlansCollectorIsLocked()
        {
            var plan = Guid.NewGuid().ToString();
            var first = new SitRunner();
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            bool firstLocked = false;
            Exception failure = null;
            var holder = new Thread(() =>
            {
                try
                {
                    firstLocked = first.Lock(plan, WorkflowHelper.COLLECTORS_SET.AzureAD);
                    held.Set();
                    release.Wait();
                    first.Release();
                }
                catch (Exception ex) { failure = ex; held.Set(); }
            });
            holder.Start();
            Assert.True(held.Wait(TimeSpan.FromSeconds(30)));
            try
            {
                Assert.Null(failure);
                Assert.True(firstLocked);
                var second = System.Threading.Tasks.Task.Run(() => new SitRunner().Lock(plan, WorkflowHelper.COLLECTORS_SET.AzureAD));
                Assert.True(second.Wait(TimeSpan.FromSeconds(30)), "a scheduled run waited for the lock instead of being skipped");
                Assert.False(second.Result);
                // The SharePoint Online collector of the plan has a lock of its own.
                var spo = new SitRunner();
                Assert.True(spo.Lock(plan, WorkflowHelper.COLLECTORS_SET.SPO));
                spo.Release();
            }
            finally
            {
                release.Set();
                holder.Join();
            }
        }

        static IACNode NotDuplicated(IACNode request)
        {
            var reply = P130TeamsCollectorTests.Reply(0);
            var error = reply.AddChild("GlobalError");
            error.SetAttribute("IsItemDuplicated", false);
            error.SetAttribute("Message", "");
            return reply;
        }

        sealed class Runner : AuditRunner
        {
            public readonly List<string> Calls = new List<string>();
            public readonly P130TeamsCollectorTests.FakeHealthLog Log = new P130TeamsCollectorTests.FakeHealthLog();
            public Runner(params string[] args) : base(AuditTaskType.Changes, args) { }
            public CompletionCode Code => completionCode;
            protected override (bool keepRunning, bool reportLicenseExpired) OnInvalidLicense() => (true, false);
            protected override void InitializeRun(CommandLineParser parser) => Calls.Add("InitializeRun");
            protected override void Run(CommandLineParser parser) => Calls.Add("Run");
            protected override void Finish() => Calls.Add("Finish");
            protected override IHealthLog GetHealthLog() => Log;
            protected override IHealthLog GetHealthLog(string planName) => Log;
        }

        sealed class SitRunner : SitAuditRunner
        {
            public bool Lock(string plan, WorkflowHelper.COLLECTORS_SET set) => TryLockSitMutex(plan, false, set);
            public void Release() { runningAzureAdSitMutex?.Dispose(); runningSpoSitMutex?.Dispose(); }
            protected override void Run(CommandLineParser parser) { }
        }

        sealed class ItemWorkflow : ISingleItemWorkflow
        {
            readonly Func<SingleItemCollectorContext, CompletionCode> run;
            public ItemWorkflow(Func<SingleItemCollectorContext, CompletionCode> run) => this.run = run;
            public bool StoreCompletionResult => true;
            public AuditTaskType AuditTaskType => AuditTaskType.Changes;
            public CompletionCode Run(SingleItemCollectorContext context) => run(context);
        }

        sealed class FakeCollector : ISitCollector
        {
            readonly DateTime? session;
            readonly bool fail;
            public bool? FinishedWith;
            public FakeCollector(DateTime? session, bool fail) { this.session = session; this.fail = fail; }
            public string CollectorName => "Fake";
            public DateTime? GetAvailableSession() => session;
            public void ObtainSession(DateTime sessionTime) { if (fail) throw new IOException("disk full"); }
            public CompletionCode Finish(bool success) { FinishedWith = success; return CompletionCode.Success; }
            public void CleanUp() { }
        }
    }
}

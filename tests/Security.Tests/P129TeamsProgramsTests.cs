using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 129 (Teams changes collector), 133 (SIT collection runner) and 135 (summary reporter): each
    /// program through its own start on a plan of two scope items and no Teams licence, and the
    /// per-plan lock that makes a run exit while another run of the plan holds it.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P129TeamsProgramsTests : AuditCoreTestBase
    {
        const string PlanId = "6f1c1f4e-0d7a-4a58-9f0e-3b7f1d2c4e5a";
        const int LicenceNotFound = 2007, CompletedWithWarnings = 2013;

        [Fact]
        public void ChangesCollector_ForcedRunReportsTheMissingLicence_AScheduledRunStaysQuiet()
        {
            SeedPlan();

            Assert.Equal(new[] { LicenceNotFound, CompletedWithWarnings },
                Run("Ellavan.O365.Teams.ChangesCollector.exe", "forced", PlanId, "forced").Events);
            Assert.Empty(Run("Ellavan.O365.Teams.ChangesCollector.exe", "scheduled", PlanId).Events);
        }

        [Theory]
        [InlineData("Ellavan.O365.Teams.SummaryReporter.exe")]
        [InlineData("Ellavan.O365.Teams.SitCollectionRunner.exe")]
        public void AnUnknownPlanIsReported(string exe)
        {
            SeedPlan();
            var unknown = Guid.NewGuid().ToString();

            var run = Run(exe, "unknown", unknown);

            Assert.Equal(new[] { LicenceNotFound }, run.Events);
            Assert.Contains(unknown, run.EventText);
        }

        [Fact]
        public void SitCollectionRunner_TakesThePlanAndItsOwnSwitchesFromTheProcess()
        {
            SeedPlan();

            var own = Run("Ellavan.O365.Teams.SitCollectionRunner.exe", "own", PlanId, "JustUploadDataPart2");
            var other = Run("Ellavan.O365.Teams.SitCollectionRunner.exe", "other", PlanId, "JustUploadDataPart3");

            Assert.Contains("Command line arguments: " + PlanId + ";JustUploadDataPart2", own.Log);
            Assert.DoesNotContain("(invalid)", own.Log);
            Assert.Contains("Command line arguments: (invalid) " + PlanId + ";JustUploadDataPart3", other.Log);
        }

        [Fact]
        public void ARunExitsWhileAnotherRunOfThePlanHoldsItsLock()
        {
            var plan = Guid.NewGuid().ToString();
            // A scheduled changes collection while a collection of the plan is running.
            HoldWhile(@"Global\7e199c86-749d-46bb-8b47-9bdb1367a1c4", plan,
                () => RunLocked("Ellavan.O365.Teams.ChangesCollector.AuditRunExecutor, Ellavan.O365.Teams.ChangesCollector", plan));
            // A summary report while a forced one of the plan is running.
            HoldWhile("1C1D8BDC670A4780A540B9DD923170A3", plan,
                () => RunLocked("TeamsAuditRunner, Ellavan.O365.Teams.SummaryReporter", plan));
        }

        /// <summary>
        /// The runner's own Run on a plan with no store behind it: it must leave at the lock, since
        /// going on reads the plan's status from the store.
        /// </summary>
        static void RunLocked(string typeName, string plan)
        {
            var args = new[] { plan };
            var runner = Activator.CreateInstance(Type.GetType(typeName, true), new object[] { args });
            var baseType = typeof(Ellavan.O365.Teams.AuditRunner.AuditRunner);
            var monitoringPlan = new MonitoringPlan();
            typeof(MonitoringPlan).GetProperty(nameof(MonitoringPlan.PlanId)).SetValue(monitoringPlan, plan);
            baseType.GetField("plan", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(runner, monitoringPlan);
            var parser = new CommandLineParser(args);
            var run = Task.Run(() =>
            {
                Call(runner, "InitializeRun", parser);
                Call(runner, "Run", parser);
                foreach (var name in new[] { "runningForcedMutext", "runningScheduledMutex", "runningSummariesMutex" })
                    ((IDisposable)baseType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(runner))?.Dispose();
            });
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), typeName + " waited for the lock instead of exiting");
        }

        static void Call(object target, string method, CommandLineParser parser)
        {
            try
            {
                target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(CommandLineParser) }, null)
                    .Invoke(target, new object[] { parser });
            }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        static void HoldWhile(string lockName, string plan, Action action)
        {
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var holder = new Thread(() =>
            {
                using (new ExclusiveAccess(lockName, plan, CancellationToken.None, true))
                {
                    held.Set();
                    release.Wait();
                }
            });
            holder.Start();
            try
            {
                Assert.True(held.Wait(TimeSpan.FromSeconds(30)));
                action();
            }
            finally
            {
                release.Set();
                holder.Join();
            }
        }

        /// <summary>A plan of two scope items (Azure AD applications) with an empty licences node.</summary>
        void SeedPlan()
        {
            Store(ConfigurationPaths.MonitoringPlans + PlanId, plan =>
            {
                plan.SetAttribute("MonitoringPlanName", "Teams plan");
                plan.SetAttribute("Description", "");
                plan.SetAttribute("IsEnabled", true);
                var options = plan.AddChild("Options");
                options.SetAttribute("CollectEnabled", true);
                options.AddChild("SensitiveContentSettings").SetAttribute("CollectEnabled", true);
                var items = options.AddChild("ScopeItems");
                foreach (var tenant in new[] { "contoso", "fabrikam" })
                {
                    var item = items.AddChild(tenant + "-item", "SharePointScopeItem");
                    item.SetAttribute("Office365Tenant", tenant + ".onmicrosoft.com");
                    item.SetAttribute("AuthenticationType", (int)AuthType.App);
                    var app = item.AddChild("AzureADApplication");
                    app.SetAttribute("AppID", tenant + "-app");
                    app.SetAttribute("AppSecret", "secret");
                }
                var report = plan.AddChild("ReportDispatcherSettings");
                report.SetAttribute("UseDefault", true);
                report.SetAttribute("CollectEnabled", true);
                report.SetAttribute("SQLServerInstance", "");
                report.SetAttribute("SQLServerDB", "");
                report.SetAttribute("UserName", "");
                report.SetAttribute("EncryptedPassword", "");
                report.SetAttribute("IntegratedSecurity", true);
            });
            Store(ConfigurationPaths.ReportSettings, common =>
            {
                common.SetAttribute("CollectEnabled", true);
                common.SetAttribute("SQLServerInstance", "127.0.0.1");
                common.SetAttribute("SQLServerDB", "Teams");
                common.SetAttribute("UserName", "");
                common.SetAttribute("EncryptedPassword", "");
                common.SetAttribute("IntegratedSecurity", true);
            });
            Store(Ellavan.Common.AuditCore.ConfigurationServer.Constants.LicensesNodePath, _ => { });
        }

        static void Store(string path, Action<IACNode> fill)
        {
            var node = ACNodeFactory.CreateNode(path);
            fill(node);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreateAll);
        }

        sealed class ProgramRun
        {
            public int[] Events;
            public string EventText;
            public string Log;
        }

        /// <summary>
        /// Runs the program in a folder of its own, with Mono's event log kept in files there; gives
        /// the health events' ids in order, their text, and the program's trace.
        /// </summary>
        ProgramRun Run(string exeName, string folder, params string[] args)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(DataModelTests).Assembly.Location), exeName);
            var work = Directory.CreateDirectory(Path.Combine(DataFolder, folder)).FullName;
            var events = Path.Combine(work, "events");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, WorkingDirectory = work, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + events;
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), error);
                Assert.True(process.ExitCode == 0, error);
            }
            var eventFiles = Directory.Exists(events)
                ? Directory.GetFiles(events, "*.log", SearchOption.AllDirectories).OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))).ToArray()
                : new string[0];
            var eventTexts = eventFiles.Select(File.ReadAllText).ToArray();
            return new ProgramRun
            {
                Events = eventTexts.Select(t => int.Parse(t.Split('\n').First(l => l.StartsWith("InstanceID:")).Substring(11).Trim())).ToArray(),
                EventText = string.Join("\n", eventTexts),
                Log = string.Join("\n", Directory.GetFiles(work, "*", SearchOption.AllDirectories)
                    .Where(f => !f.StartsWith(events) && f.Contains(Path.GetFileNameWithoutExtension(exeName).Split('.').Last())).Select(File.ReadAllText)),
            };
        }
    }
}

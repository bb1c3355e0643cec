using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Auditing.Workflow;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 003 ADCR (the AD change reporter's mediator) through its Main: the mode its arguments choose.
    /// Domain controllers can't be had; the plan is 018's, with two scope items.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P003AdcrTests : AuditCoreTestBase
    {
        [Fact]
        public void Main_RemoveService_HandsTheServerAndLogFileToTheAgentRemover()
        {
            // The removal mode reads its (empty) plan and scope item ids' settings first.
            P018InitialCollectionTests.SeedPlan(DataFolder, Guid.Empty);
            string log = Path.Combine(DataFolder, "agent.log");

            using (var process = P018InitialCollectionTests.Run(DataFolder, "ADCR.exe", "/removeService -SERVER_NAME=DC01.corp.local \"-LOGFILE_NAME=" + log + "\""))
            {
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000));
                Assert.Equal(0, process.ExitCode);
                // The server's removal ends with 011's completion text (Properties.Resources), read without failing.
                Assert.DoesNotContain("Unable to remove ADAgent", output);
            }

            // The remote service manager can't be reached here: the server's entry holds that error.
            string text = File.ReadAllText(log);
            Assert.Contains("dc01.corp.local: ", text);
            Assert.DoesNotContain("invalid parameters", text);
        }

        [Fact]
        public void Main_ScopeItemRun_FailsAndReportsItThroughTheStatusFile()
        {
            P018InitialCollectionTests.SeedPlan(DataFolder, P018InitialCollectionTests.Plan);

            var result = P018InitialCollectionTests.RunItem(DataFolder, "ADCR.exe", P018InitialCollectionTests.Ad, out string output);

            Assert.Equal(WorkflowComponentStatus.Failed, result.Status);
            Assert.Contains("Scope corp.local scrubber analysis.", result.Description);
        }

        [Fact]
        public void Main_AuditMode_TracesWithNoAuditedSystem_AndRefusesWithoutALicence()
        {
            P018InitialCollectionTests.SeedPlan(DataFolder, Guid.Empty);
            using (var process = P018InitialCollectionTests.Run(DataFolder, "ADCR.exe", "/audit /PARENT=1"))
            {
                var output = new System.Text.StringBuilder();
                process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                string Text() { lock (output) return output.ToString(); }
                for (int i = 0; i < 600 && !Text().Contains("no license is found"); i++)
                    Thread.Sleep(100);

                // Audit mode starts tracing without an audited system; no licence is had, and the
                // refusal waits in a message box.
                Assert.Contains("LicenseVerifier: no license is found for " + P018InitialCollectionTests.Ad.Trim('{', '}'), Text());
                Assert.False(process.WaitForExit(3000));
                process.Kill();
                process.WaitForExit();
            }
        }

        // DataStoreFactory's interactive store (StartupForm): the dispatched item runs on the work
        // thread, each finished step goes to the handlers and, the work done, the results to the
        // watchers.
        [Fact]
        public void DataStore_RunsTheItemAndHandsItsResultsToTheWatchers()
        {
            var create = typeof(MainForm).Assembly.GetType("DataStoreFactory").GetMethods()
                .Single(m => m.Name == "Create" && m.GetParameters().Length == 3).MakeGenericMethod(typeof(string));
            var store = (IEventSource<string>)create.Invoke(null, new object[] { "DC01", "corp.local", null });
            int handled = 0, watched = 0;
            string ran = null;
            store.AddHandler((source, e) => handled++);
            store.AddWatcher((source, e) => watched++);

            store.Invoke(item => ran = item, "user1");

            Assert.Equal("user1", ran);
            Assert.Equal(1, handled);
            Assert.Equal(1, watched);
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// EventManager.exe (004) started as a process in each of its modes, on a data folder of its own
    /// holding two ELM tasks. The store holds no licence for ELM, so the licence check stays in force.
    /// </summary>
    public class P004EventManagerTests : IDisposable
    {
        readonly string data = Path.Combine(Path.GetTempPath(), "p004-" + Guid.NewGuid().ToString("N"));

        string Elm => Path.Combine(data, "ELM");

        // The task health is written once the day's report time (DailyReportTime, 03:00 by default) has passed:
        // midnight makes the runs independent of the time of day.
        public P004EventManagerTests()
        {
            foreach (var task in new[] { "Servers", "Workstations" })
            {
                Directory.CreateDirectory(Path.Combine(Elm, "Configuration", task));
                File.WriteAllText(Path.Combine(Elm, "Configuration", task, "TaskInfo.xml"),
                    "<TaskInfo><Profile>" + task + "</Profile><DailyReportTime>00:00:00</DailyReportTime><Computers><TaskSource><Name>host1</Name></TaskSource></Computers></TaskInfo>");
            }
            Directory.CreateDirectory(Path.Combine(Elm, "ShortTerm"));
        }

        public void Dispose()
        {
            try { Directory.Delete(data, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        Process Start(params string[] args)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(P004EventManagerTests).Assembly.Location), "EventManager.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = data;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(data, "eventlog");
            return Process.Start(info);
        }

        void Run(params string[] args)
        {
            using (var process = Start(args))
                Assert.True(process.WaitForExit(60000), "EventManager.exe did not end");
        }

        string Trace(string nameEnd)
        {
            var folder = Path.Combine(Elm, "Logs");
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault(f => f.EndsWith(nameEnd)) : null;
            return file == null ? string.Empty : File.ReadAllText(file);
        }

        string EventLog() =>
            string.Join("\n", Directory.GetFiles(Path.Combine(data, "eventlog"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));

        [Fact]
        public void OutputMode_WritesTheTaskHealthAndSkipsProcessingWithoutLicence()
        {
            Run("OutputMode=Servers");

            Assert.Contains("Skipping data processing", Trace("Servers.log"));
            var log = EventLog();
            Assert.Contains("Servers: Event collection task started.", log);
            Assert.Contains("Servers: Event collection task completed successfully.", log);
        }

        [Fact]
        public void OutputMode_UnknownTask_KeepsOnlyTheNewestErrorSession()
        {
            Run("OutputMode=Ghost");
            Run("OutputMode=Ghost");

            var sessions = Directory.GetFiles(Path.Combine(Elm, "ShortTerm", "Ghost", "Sessions"));
            Assert.Single(sessions);
            Assert.Contains("<Status>Error</Status>", File.ReadAllText(sessions[0]));
            Assert.Contains("The task 'Ghost' is not configured.", Trace("Ghost.log"));
        }

        [Fact]
        public void OutputMode_WithoutShortTermStorage_WritesNothing()
        {
            Directory.Delete(Path.Combine(Elm, "ShortTerm"));

            Run("OutputMode=Servers");

            Assert.False(Directory.Exists(Path.Combine(Elm, "Logs")));
            Assert.False(Directory.Exists(Path.Combine(data, "eventlog")));
        }

        [Theory]
        [InlineData("-rebuildsecdbase", "Rebuild.log")]
        [InlineData("-rebuildsecdbaseex", "Rebuild_ex.log")]
        public void RebuildModes_StopAtTheLicenceCheck(string mode, string traceName)
        {
            using (var process = Start(mode, Path.Combine(Elm, "ShortTerm")))
            {
                try
                {
                    var until = DateTime.UtcNow.AddSeconds(60);
                    while (!Trace(traceName).Contains("Skipping database rebuild") && !process.HasExited && DateTime.UtcNow < until)
                        Thread.Sleep(200);
                    Assert.Contains("Skipping database rebuild. No Event Log Manager license is available.", Trace(traceName));
                    // The licence message box waits for its OK.
                    Thread.Sleep(1000);
                    Assert.False(process.HasExited);
                }
                finally
                {
                    if (!process.HasExited) process.Kill();
                    process.WaitForExit();
                }
            }
        }

        // The two rebuild screens, laid out by their forms' resource tables in InitializeComponent: no
        // control overlaps another or leaves the form; the viewer's labels have their texts.
        [Fact]
        public void RebuildScreens_OpenLaidOut()
        {
            var none = new System.Collections.Generic.List<ELMLib.TaskInfo>();
            using (var viewer = new EventManager.FormEventViewer(none, null, null, data))
            using (var importer = new EventManager.DbImporter(none, null, null, null))
            {
                Assert.Contains(viewer.Controls.Cast<System.Windows.Forms.Control>(), c => c.Name == "viewButton");
                Assert.Contains(importer.Controls.Cast<System.Windows.Forms.Control>(), c => c.Name == "1799757976");
                foreach (var form in new System.Windows.Forms.Form[] { viewer, importer })
                {
                    var bounds = form.Controls.Cast<System.Windows.Forms.Control>().Select(c => c.Bounds).ToList();
                    Assert.All(bounds, b => Assert.Single(bounds, o => o.IntersectsWith(b)));
                    Assert.All(bounds, b => Assert.True(form.ClientRectangle.Contains(b), b + " outside " + form.ClientSize));
                }
                Assert.All(viewer.Controls.OfType<System.Windows.Forms.Label>(), l => Assert.NotEmpty(l.Text));
            }
        }

        [Fact]
        public void ContainerControl_KeepsAllApartFromNothingTicked()
        {
            var source = new sessioninterfaces.ComputerCollectionTypes.ADContainerSource { ExcludeContainers = new System.Collections.Generic.List<string>() };
            using (var control = new EventManager.UI.DiscoveryControls.ADUserControl())
            {
                control.Initialize(source, "corp.local", "u", "p");
                var all = (System.Windows.Forms.CheckBox)control.Controls.Find("_chbAll", true).Single();
                Assert.False(all.Checked);
                all.Checked = true;
                var stored = ((sessioninterfaces.ComputerCollectionTypes.ADContainerSource)control.Source).ComputerType;
                Assert.NotEqual(sessioninterfaces.ComputerCollectionTypes.ComputerType.None, stored);
                control.Initialize(source, "corp.local", "u", "p");
                Assert.True(all.Checked);
            }
        }

        [Fact]
        public void NoArgument_OpensTheTaskWindow()
        {
            using (var process = Start())
            {
                try
                {
                    // 1799756329 is the (hidden) text traced just before the window is shown.
                    var until = DateTime.UtcNow.AddSeconds(60);
                    while (!Trace("EventManager.log").Contains("1799756329") && !process.HasExited && DateTime.UtcNow < until)
                        Thread.Sleep(200);
                    Assert.Contains("1799756329", Trace("EventManager.log"));
                    Assert.False(process.HasExited);
                }
                finally
                {
                    if (!process.HasExited) process.Kill();
                    process.WaitForExit();
                }
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 176 (VMA change processor, the per-item collector 177 starts) run as its own process on a
    /// store with a scope item; its licence check; and the snapshot rules of SnapshotProcessor.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P176ChangeProcessorTests : AuditCoreTestBase
    {
        const string Id = "11111111-2222-3333-4444-555555555555";
        const string Item = "aaaaaaaa-0000-0000-0000-000000000001_bbbbbbbb-0000-0000-0000-000000000001";

        [Fact]
        public void Start_ChecksItsArgumentsThenTheAgentFiles_AndEndsAsRuntimeError()
        {
            var item = ACNodeFactory.CreateNode("item");
            item.Path = @"\Vma\Installations\" + Id + @"\ScopeItems\" + Item;
            item.SetAttribute("Name", "vcenter1");
            ConfigServerFactory.GetInstance().Store(item, EnumStoreMode.CreatePath);

            Assert.Equal(64, Run(@"VMA\" + Id + @"\" + Item));
            Assert.Equal(64, Run(@"VMA\" + Id + @"\" + Item, "Api", "-si", "-sn"));

            var messages = ConfigServerFactory.GetInstance().RetrieveByPath(@"\Vma\HealthLog\Host\A fatal error: ").ChildrenDict.Values
                .Select(n => n.GetAttributeString("Message")).ToArray();
            Assert.Equal(2, messages.Length);
            Assert.Contains(messages, m => m.Contains("The API folder is not given"));
            Assert.Contains(messages, m => m.Contains("cannot locate the required file") && m.Contains("Api"));
        }

        [Fact]
        public void CheckLicense_WithNoLicenceStored_Refuses()
        {
            var check = Type.GetType("CollectorHost, VmaHost", true).GetMethod("CheckLicense", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.False((bool)check.Invoke(null, new object[] { ConfigServerFactory.GetInstance() }));
        }

        [Fact]
        public void Snapshots_OldAndTemporaryFilesGo_SitSessionIdsAreReadOnce()
        {
            var data = Directory.CreateDirectory(Path.Combine(DataFolder, "item")).FullName;
            foreach (var name in new[] { "20260101000000.snp", "20260101000000.evt", "20260102000000.snp", "20260102000000.evt", "20260103000000.tmp.snp" })
                File.WriteAllText(Path.Combine(data, name), "x");
            var processor = Processor(new TaskInfo { SitSavePath = data, ServerName = "vcenter1" }, out var health);

            Call(processor, "RemoveOldSnapshots", data, new Ellavan.Vma.ChangeProcessing.CrvmSession());
            Assert.Equal(new[] { "20260102000000.evt", "20260102000000.snp" }, Directory.GetFiles(data).Select(Path.GetFileName).OrderBy(n => n).ToArray());

            Call(processor, "SaveSitAgentSessionId", new ExclusiveAccess("P176Sit", CancellationToken.None, true), data, "s1");
            Call(processor, "SaveSitAgentSessionId", new ExclusiveAccess("P176Sit", CancellationToken.None, true), data, "s2");
            Assert.Equal("s1;s2;", Call(processor, "ReadSitAgentSessionId", data));
            Assert.Equal(string.Empty, Call(processor, "ReadSitAgentSessionId", data));
            Assert.Empty(health.GetLogEventsSummary());
        }

        static object Processor(TaskInfo task, out IHealthDataProvider health)
        {
            health = AppCommon.GetHealthDataProvider(true, "P176");
            return Activator.CreateInstance(Type.GetType("SnapshotProcessor, VmaHost", true), task, health, CancellationToken.None);
        }

        static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

        /// <summary>Runs VmaHost.exe on the test's data folder; returns its exit code.</summary>
        int Run(params string[] args)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(DataModelTests).Assembly.Location), "VmaHost.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, WorkingDirectory = Directory.CreateDirectory(Path.Combine(DataFolder, "work")).FullName,
                RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(DataFolder, "registry");
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), error);
                return process.ExitCode;
            }
        }
    }
}

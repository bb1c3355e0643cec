using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 177 (VMA collector orchestrator) run as its own process, as its scheduler starts it, on a
    /// fresh store; and its command-line rules (CommandLineArgs).
    /// </summary>
    [Collection("AuditCoreData")]
    public class P177VmaCollectorTests : AuditCoreTestBase
    {
        const string Id = "11111111-2222-3333-4444-555555555555";
        const string StatusPath = @"\Vma\Statuses\" + Id + @"\Vma";

        [Fact]
        public void Run_OnEmptyStore_EndsWithErrorStatusAndHealthRecord()
        {
            var trace = Run(Id, "-a");

            Assert.Contains(@"No node at path \Vma\Installations\" + Id, trace);
            var server = ConfigServerFactory.GetInstance();
            Assert.Equal("Error", server.RetrieveByPath(@"\Vma\Statuses\" + Id + @"\VmaSummaries").GetAttributeString("State"));
            Assert.Single(server.RetrieveByPath(@"\Vma\HealthLog\Host\Common").ChildrenDict);
        }

        [Fact]
        public void Run_WithoutLicence_IsRefusedAndItemsGetError()
        {
            var item = ACNodeFactory.CreateNode("vc1");
            item.Path = @"\Vma\Installations\" + Id + @"\ScopeItems\vc1";
            item.SetAttribute("Name", "vcenter1");
            ConfigServerFactory.GetInstance().Store(item, EnumStoreMode.CreatePath);

            var trace = Run(Id);

            Assert.Contains("no license is found", trace);
            Assert.DoesNotContain("has been started", trace);
            var status = ConfigServerFactory.GetInstance().RetrieveByPath(StatusPath);
            Assert.Equal("Error", status.GetAttributeString("State"));
            Assert.Equal("Error", status.GetChildByName("ItemStatuses").GetChildByName("vc1").GetAttributeString("State"));
        }

        [Fact]
        public void InvalidInvocation_IsLoggedAsErrorAndWritesNoStatus()
        {
            var trace = Run("not-a-guid", "-x");

            Assert.Contains("Error: Arguments: not-a-guid, -x", trace);
            Assert.Null(ConfigServerFactory.GetInstance().RetrieveByPathIfExists(StatusPath));
        }

        [Fact]
        public void Args_ForceAndQuietTogether_AreValidOnlyWithLoggingFlag()
        {
            Assert.False(Valid(Id, "-a", "--UNKNOWN_FLAG"));
            Assert.True(Valid(Id, "-a", "--UNKNOWN_FLAG", "-G"));
            Assert.True(Valid(Id, "-A"));
        }

        [Fact]
        public void Args_CrSwitch_LiftsTheGuidRuleAndCountsAlone_OtherSwitchesNeedTwoArguments()
        {
            Assert.True(Valid("cr"));
            Assert.True(Invoke<bool>("HasAnyArguments", "-cr"));
            Assert.False(Invoke<bool>("HasForceFlag", "-a"));
            Assert.Equal(string.Empty, Invoke<string>("GetFirstArgument"));
        }

        [Fact]
        public void ExternalRunner_StartsTheVmaHostBesideIt()
        {
            var type = Type.GetType("ExternalCollectorRunner, VmaCollector", true);
            var runner = Activator.CreateInstance(type, new object[] { new[] { "--UNKNOWN_FLAG" }, System.Threading.CancellationToken.None });
            var info = (ProcessStartInfo)type.GetMethod("ProcessStartInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(runner, null);
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            using (var process = Process.Start(info))
                Assert.True(process.WaitForExit(60000));
        }

        static bool Valid(params string[] args) => Invoke<bool>("IsValidInvocation", args);

        static T Invoke<T>(string method, params string[] args)
        {
            var type = Type.GetType("CommandLineArgs, VmaCollector", true);
            var parsed = Activator.CreateInstance(type, new object[] { args });
            return (T)type.GetMethod(method).Invoke(parsed, null);
        }

        /// <summary>Runs VmaCollector.exe on the test's data folder; returns the text of its log files.</summary>
        string Run(params string[] args)
        {
            var exe = Path.Combine(System.IO.Path.GetDirectoryName(typeof(Security.Tests.DataModelTests).Assembly.Location), "VmaCollector.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var work = Directory.CreateDirectory(Path.Combine(DataFolder, "work")).FullName;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args))
            {
                UseShellExecute = false, WorkingDirectory = work, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(DataFolder, "registry");
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), error);
                Assert.Equal(0, process.ExitCode);
            }
            return string.Concat(Directory.GetFiles(work, "VmaCollector*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        }
    }
}

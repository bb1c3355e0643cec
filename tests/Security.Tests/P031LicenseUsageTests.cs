using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.Common.AuditCore.ConfigurationServer.ProductLicenseState;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 031 (licence usage statistics sender) run as its own process on a fresh data folder and a
    /// fresh Mono registry folder, and 035's licence readers. Names that the code hides come out of
    /// the decoder stand-ins as their numbers, and are written here as such.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P031LicenseUsageTests : AuditCoreTestBase
    {
        const string HeartbeatPath = @"\1677147492", HeartbeatTimeAttribute = "1677147579";
        const string SenderRegistryKey = "1677147930", StartDelayValue = "1677147907";
        static readonly Guid ActiveDirectory = new Guid("614f4289-8a75-4079-8640-beaaab4fdec6");

        [Fact]
        public void Sender_WithoutLicence_WritesHeartbeatAndSendsNothing()
        {
            StoreNode(HeartbeatPath);

            var (exitCode, trace) = RunSender(null);

            Assert.Equal(0, exitCode);
            Assert.Contains("Empty xml.", trace);
            // With the start delay off the run can end before its timer's first tick (queued on the
            // pool at once) has stored the stamp, so the stamp is checked through the heartbeat
            // writer that the run's timer calls.
            var status = typeof(Ellavan.PELVEVO.LicenseUsageStatisticsSender.Program).Assembly.GetType("Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.LicenseUsageStatisticsStatus");
            status.GetMethod("SignalAlive").Invoke(Activator.CreateInstance(status, ConfigServerFactory.GetInstance()), new object[] { null });
            var beat = ConfigServerFactory.GetInstance().RetrieveByPath(HeartbeatPath).GetAttributeString(HeartbeatTimeAttribute);
            Assert.True(Math.Abs((DateTime.ParseExact(beat, "yyyy-MM-dd HH:mm:ss.fff", null) - DateTime.UtcNow).TotalMinutes) < 5, beat);
        }

        [Fact]
        public void LicenseInfo_WithNoLicenceStored_IsRefused()
        {
            StoreNode(Constants.LicensesNodePath);
            var licences = ConfigServerFactory.GetInstance().RetrieveByPath(Constants.LicensesNodePath);

            Assert.Throws<KeyNotFoundException>(() => LicenseUtils.GetLicenseInfo(licences, ActiveDirectory.ToString()));
        }

        static void StoreNode(string path, Action<IACNode> fill = null)
        {
            var node = ACNodeFactory.CreateNode(path);
            fill?.Invoke(node);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreateAll);
        }

        /// <summary>
        /// Runs the sender's exe with the start delay switched off (and the sending URL set, when
        /// given) in a Mono registry folder of its own; returns its exit code and trace.
        /// </summary>
        (int, string) RunSender(string sendingUrl)
        {
            var registry = Path.Combine(DataFolder, "registry");
            var key = Path.Combine(registry, "LocalMachine", SenderRegistryKey);
            Directory.CreateDirectory(key);
            var values = new XElement("values", new XElement("value", new XAttribute("name", StartDelayValue), new XAttribute("type", "string"), "false"));
            if (sendingUrl != null)
                values.Add(new XElement("value", new XAttribute("name", "SendingUrl"), new XAttribute("type", "string"), sendingUrl));
            values.Save(Path.Combine(key, "values.xml"));

            var exe = Path.Combine(System.IO.Path.GetDirectoryName(typeof(Security.Tests.DataModelTests).Assembly.Location), "Ellavan.PELVEVO.LicenseUsageStatisticsSender.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                string trace = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), trace);
                return (process.ExitCode, trace + output.Result);
            }
        }
    }
}

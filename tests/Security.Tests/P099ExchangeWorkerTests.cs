using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.NOMBA.ExchangeWorker;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 099 ExchangeWorker run as its parent starts it: a process with /args:&lt;SimpleStorage XML file&gt;.
    /// Configuration comes from an AuditCore data folder, the PowerShell retry values from the registry
    /// (one try, no pause); there is no PowerShell here, so the first command fails.
    /// </summary>
    public class P099ExchangeWorkerTests : IDisposable
    {
        const string Plan = "11111111-1111-1111-1111-111111111111", Scope = "22222222-2222-2222-2222-222222222222";
        const string Nomba = "4883be66-46ff-4c8d-a4a7-aea2c12f9060";
        readonly string dir = Path.Combine(Path.GetTempPath(), "p099-" + Guid.NewGuid().ToString("N"));

        public P099ExchangeWorkerTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "archive"));
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA", dir);
            string system = @"\\Configuration\ManagedObjects\" + Plan + @"\AuditedSystems\" + Nomba;
            Store(@"\\Configuration\CommonSettings\AuditArchive", "", "AuditArchivePath", Path.Combine(dir, "archive"), "AuditArchiveUseCustomAccount", "false");
            Store(@"\\Configuration\CommonSettings\Emails", "", "ImplicitSsl", "false", "Port", "25", "SenderAddress", "a@corp.local",
                "SmtpAuthentication", "false", "SmtpServer", "smtp", "Ssl", "false");
            Store(@"\\Configuration\ManagedObjects\LongTermArchive", "LongTermArchive");
            Store(@"\\Configuration\ManagedObjects\" + Plan + @"\SummaryNotification", "");
            Store(system, "AuditedSystem");
            Store(system + @"\ScopeItems\" + Scope, "ScopeItem", "name", "exch01", "type", "0");
            Store(system + @"\ScopeItems\" + Scope + @"\AccountInfo", "AccountInfo", "UserName", @"corp\svc", "Password", "secret");
            Store(@"ManagedObjects\MetaInformation", "MetaInformation");
            Store(@"ManagedObjects\MetaInformation\Collectors\" + Nomba + @"\ReportingSettings", "", "DatabaseCollectorCode", "1");
            Store(@"ManagedObjects\ProductLicenseState", "ProductLicenseState");
            Store(@"ManagedObjects\ProductLicenseState\ProductLicenseState\RiskAssessment", "");
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA", null);

            var values = "<values><value name=\"PowershellRetryCount\" type=\"int\">1</value><value name=\"PowershellFailPause\" type=\"int\">0</value>" +
                         "<value name=\"PowershellFailPauseDelta\" type=\"int\">0</value></values>";
            foreach (var key in new[] { "software/wow6432node/ellavan/nomba", "software/ellavan/nomba" })
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "registry", "LocalMachine", key)).FullName, "values.xml"), values);

            var args = new SimpleStorage();
            args.AddData("CollectorParams", "serverFQDN", "serverFQDN", "exch01.corp.local");
            args.AddData("CollectorParams", "Snapshot", "snapshotPath", Path.Combine(dir, "snapshot.bin"));
            args.AddData("CollectorParams", "Snapshot", "errorSnapshotPath", Path.Combine(dir, "errors.txt"));
            args.AddData("CollectorParams", "Snapshot", "mbxData", Path.Combine(dir, "mbx.xml"));
            args.AddData("CollectorParams", "Snapshot", "oldMbxData", Path.Combine(dir, "oldmbx.xml"));
            args.AddData("CollectorParams", "Options", "maxConnectionCount", "2");
            args.AddData("CollectorParams", "Options", "tracePath", dir);
            args.AddData("CollectorParams", "Options", "traceNamePrefix", "worker");
            args.AddData("CollectorParams", "ConfigSettings", "monitoringPlanId", Plan);
            args.AddData("CollectorParams", "ConfigSettings", "scopeId", Scope);
            args.SaveToXml(Path.Combine(dir, "args.xml"));
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        static void Store(string path, string type, params string[] attributes)
        {
            var node = ACNodeFactory.CreateNode(path, type);
            for (int i = 0; i < attributes.Length; i += 2)
                node.SetAttribute(attributes[i], attributes[i + 1]);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
        }

        /// <summary>Runs the worker with one argument; returns the error file it wrote, or null.</summary>
        string Run(string argument)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ellavan.NOMBA.ExchangeWorker.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "\"" + argument + "\"")
            {
                UseShellExecute = false, WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = dir;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), error);
                Assert.True(process.ExitCode == 0, error);
            }
            var errors = Path.Combine(dir, "errors.txt");
            return File.Exists(errors) ? File.ReadAllText(errors, Encoding.Unicode) : null;
        }

        [Fact]
        public void Run_WithArgsFile_FailsAtFirstPowershellCommand_AndReportsConnectError()
        {
            var errors = Run("/args:" + Path.Combine(dir, "args.xml"));

            // The collectors could not connect: the error file names the server and the stand-in's
            // message, the trace its error record; the run still ends with an (empty) snapshot.
            Assert.Contains("Connection to exch01.corp.local failed. Connection exception message: The PowerShell command failed: PowerShell is not available", errors);
            Assert.Contains("PowerShell is not available", string.Concat(Array.ConvertAll(Directory.GetFiles(dir, "*.log"), File.ReadAllText)));
            Assert.True(File.Exists(Path.Combine(dir, "snapshot.bin")));
            Assert.False(File.Exists(Path.Combine(dir, "snapshot.bin.tmp")));
        }

        [Fact]
        public void ArgsSwitch_IsMatchedWithoutCase_AndTheFilePathStartsRightAfterIt()
        {
            var errors = Run("/ARGS:" + Path.Combine(dir, "args.xml"));

            Assert.Contains("exch01.corp.local", errors);
        }

        [Fact]
        public void CompressLeavesTheCompressedDataAtThePath()
        {
            string path = Path.Combine(dir, "snapshot.bin");
            File.WriteAllText(path, "snapshot data");

            FileCompressionServices.Compress(path);

            Assert.False(File.Exists(path + ".tmp"));
            Assert.True(FileCompressionServices.IsFileCompressed(path));
            using (var reader = new StreamReader(FileCompressionServices.InitializeStream(path)))
                Assert.Equal("snapshot data", reader.ReadToEnd());
        }

        [Fact]
        public void LogonIdentityWithoutStoreIdParsesToTheMailboxGuid()
        {
            // 100's identity parser, as the collector reads an audit record: raw codec (first
            // byte 0), record kind Logon (5), nothing after it.
            var mailbox = Guid.NewGuid();
            var info = new Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser.IdentityParser().Parse(Convert.ToBase64String(new byte[] { 0, 5 }), mailbox);

            Assert.Equal(mailbox, info.MailboxGuid);
            Assert.Equal(0, info.Counter);
        }
    }
}

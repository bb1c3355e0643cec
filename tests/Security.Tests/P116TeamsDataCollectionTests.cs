using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 116 (Teams data collection) through its own start, on a plan of two Teams scope items and no
    /// Teams licence.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P116TeamsDataCollectionTests : AuditCoreTestBase
    {
        internal const string Plan = "6a1e2b3c4d5e4f608a7b1c2d3e4f5a61", Item = "11111111222243338444555555555501";
        const string NoTeamsLicence = "LicenseVerifier: no license is found for e59614da-fbd6-4470-876e-7a54425adaa8";

        [Fact]
        public void ContainerAndItemRuns_StopAtTheMissingTeamsLicence_APrefixedSwitchIsRefused()
        {
            SeedPlan();

            var container = Run("Ellavan.O365.Teams.DataCollection", "Ellavan.O365.Teams.DataCollection.exe", DataFolder, Plan);
            Assert.True(container.Code == 0, container.Output);
            Assert.Contains(NoTeamsLicence, container.Output);
            Assert.Contains("The workflow is stopping.", container.Output);

            var item = Run("Ellavan.O365.Teams.DataCollection", "Ellavan.O365.Teams.DataCollection.exe", DataFolder, Plan, Item, "VALIDATE");
            Assert.True(item.Code == 0, item.Output);
            Assert.Contains(NoTeamsLicence, item.Output);

            // Only the whole word is the switch: "--validate" stays an argument and is no scope item id.
            Assert.Equal(1, Run("Ellavan.O365.Teams.DataCollection", "Ellavan.O365.Teams.DataCollection.exe", DataFolder, Plan, "--validate").Code);
        }

        /// <summary>The store a Teams plan's collection reads: common settings and the plan's Teams audited system with two scope items.</summary>
        internal static void SeedPlan()
        {
            Store(@"\\Configuration\CommonSettings\AuditArchive", "", "AuditArchivePath", Path.GetTempPath(), "AuditArchiveUseCustomAccount", "false");
            Store(@"\\Configuration\CommonSettings\Emails", "", "ImplicitSsl", "false", "Port", "25", "SenderAddress", "a@corp.local",
                "SmtpAuthentication", "false", "SmtpServer", "smtp", "Ssl", "false");
            Store(@"\\Configuration\ManagedObjects\LongTermArchive", "LongTermArchive");
            Store(@"ManagedObjects\MetaInformation", "MetaInformation");
            foreach (var collector in new[] { "e59614dafbd64470876e7a54425adaa8", "3b7fe85fcdb04004acefc05f8036c49b", "599052beebda469fa842d3d64aeb294d" })
                Store(@"ManagedObjects\MetaInformation\Collectors\" + collector + @"\ReportingSettings", "", "DatabaseCollectorCode", "1");
            Store(@"ManagedObjects\ProductLicenseState", "ProductLicenseState");
            Store(@"ManagedObjects\ProductLicenseState\ProductLicenseState\RiskAssessment", "");
            Store(@"\\Configuration\ManagedObjects\" + Plan, "ManagedObject", "name", "Teams plan");
            Store(@"\\Configuration\ManagedObjects\" + Plan + @"\AccountInfo", "AccountInfo", "UserName", "admin@contoso.onmicrosoft.com", "Password", "secret");
            Store(@"\\Configuration\ManagedObjects\" + Plan + @"\SummaryNotification", "");
            Store(@"\\Configuration\ManagedObjects\" + Plan + @"\ReportingSettings", "");
            Store(@"\\Configuration\CommonSettings\ReportingSettings", "");
            string system = @"\\Configuration\ManagedObjects\" + Plan + @"\AuditedSystems\e59614dafbd64470876e7a54425adaa8";
            Store(system, "AuditedSystem");
            Store(system + @"\ScopeItems\" + Item, "ScopeItem", "name", "contoso.onmicrosoft.com", "type", "0");
            Store(system + @"\ScopeItems\11111111222243338444555555555502", "ScopeItem", "name", "fabrikam.onmicrosoft.com", "type", "0");
        }

        static void Store(string path, string type, params string[] attributes)
        {
            var node = ACNodeFactory.CreateNode(path, type);
            for (int i = 0; i < attributes.Length; i += 2)
                node.SetAttribute(attributes[i], attributes[i + 1]);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
        }

        internal sealed class ProgramRun
        {
            public int Code;
            public string Output;
        }

        /// <summary>
        /// Runs the program from its own output folder (the files it ships are read beside it) with
        /// its trace sent to the console.
        /// </summary>
        internal static ProgramRun Run(string part, string exeName, string dataFolder, params string[] args)
        {
            var testBin = Path.GetDirectoryName(typeof(DataModelTests).Assembly.Location);
            var exe = Path.GetFullPath(Path.Combine(testBin, "..", "..", "..", "..", part, "bin",
                new DirectoryInfo(testBin.TrimEnd(Path.DirectorySeparatorChar)).Name, exeName));
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "work")).FullName,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = dataFolder;
            info.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dataFolder, "events");
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), exeName + " did not end");
                return new ProgramRun { Code = process.ExitCode, Output = output + error.Result };
            }
        }
    }
}

extern alias p154;
extern alias p173;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ellavan.Common.Sit.Tracer;
using Xunit;
using Forcer = p154::Ellavan.SQLA.Sit.Manager.Forcer;

namespace Security.Tests
{
    // 154 and 173 are referenced under aliases: their global-namespace types would clash with other
    // parts' in the tests. The service's data folder is relative to the working directory (its base
    // path is a hidden string), so each test works in the store's temporary folder.
    [Collection("AuditCoreData")]
    public class P173SqlaServiceHostTests : AuditCoreTestBase
    {
        // The service's start work (InitComponents, which OnStart's thread runs after setting up the
        // logger): settings, event listener, the state-in-time host built by the SQL Server manager
        // factory and started, then the status publisher on its status calculator; the data
        // classification WCF host opens on 149's endpoint and answers 149's client. Its stop work stops both.
        [Fact]
        public void Start_StartsTheStateInTimeHostAndStopStopsIt()
        {
            Assert.Equal("ok", InProgramDomain("SqlaServiceHost.exe.config", () =>
            {
                StartAndStop((string)AppDomain.CurrentDomain.GetData("data"));
                return "ok";
            }));
        }

        private static void StartAndStop(string dataFolder)
        {
            var service = new p173::SitWindowsService();
            Assert.Equal("LorveraSQLAgWindowsService", service.ServiceName);

            InWorkingFolder(dataFolder, () =>
            {
                Invoke(service, "InitComponents");
                var host = (p173::SitServiceHost)Field(service, "communicationObjectManager");
                Assert.NotNull(host.GetStatusCalculator());
                Assert.NotNull(Field(service, "sitServiceStatusInspector"));
                using (var client = new Ellavan.SQLA.Common.Services.DataClassification.DataClassificationClient())
                    Assert.Equal(@"\\127.0.0.1\share\a.docx", client.GetClassifications("mo1", new[] { new Ellavan.SQLA.Common.Services.Interfaces.DocumentKey { Path = @"\\127.0.0.1\share\a.docx" } }).Single().Path);

                Invoke(service, "ServiceWorkStop");
                Assert.Throws<InvalidOperationException>(() => host.GetStatusCalculator());
            });
        }

        // Forcer mode: the marker selects it; the keys after it go to the service's force file, which
        // the running service's FileOperationForcer watches (it starts once the initial services have
        // run; without a SQL Server licence in the store the configuration refresh stops before that,
        // so here the request waits in the file). A key with a bad container id is dropped, and with
        // nothing left no request is made.
        [Fact]
        public void Forcer_WritesTheParsedKeysToTheServiceForceFile()
        {
            Assert.True(new p173::CommandLineArgs(new[] { Forcer.CommandLineMark }).IsCommandLineMode());
            Assert.False(new p173::CommandLineArgs(new[] { "-debug" }).IsCommandLineMode());

            InWorkingFolder(DataFolder, () =>
            {
                var tracer = new RecordingTracer();
                Forcer.ForceOperationsCommandLine(new[] { Forcer.CommandLineMark, "325066431", "not-a-guid", "Synchronize" }, tracer);
                Assert.Single(tracer.Warnings);
                Assert.Empty(Directory.GetFiles(DataFolder, "*", SearchOption.AllDirectories));

                Forcer.ForceOperationsCommandLine(new[]
                {
                    Forcer.CommandLineMark, "325066317", "RefreshConfiguration",
                    "325066431", "4883be66-46ff-4c8d-a4a7-aea2c12f9060", "CollectSnapshot"
                }, tracer);
                string request = File.ReadAllText(Directory.GetFiles(DataFolder, "*", SearchOption.AllDirectories).Single());
                Assert.Equal(new[] { "RefreshConfiguration", "CollectSnapshot" },
                    Regex.Matches(request, "<OperationName>(\\w+)</OperationName>").Cast<Match>().Select(m => m.Groups[1].Value));
                Assert.Contains("<ContainerId>4883be66-46ff-4c8d-a4a7-aea2c12f9060</ContainerId>", request);
            });
        }

        private static void InWorkingFolder(string dataFolder, Action action)
        {
            string previous = Environment.CurrentDirectory;
            Directory.CreateDirectory(dataFolder);
            Environment.CurrentDirectory = dataFolder;
            try { action(); }
            finally { Environment.CurrentDirectory = previous; }
        }

        private static void Invoke(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);

        private static object Field(object target, string field) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        private sealed class RecordingTracer : ITracer
        {
            public readonly List<string> Warnings = new List<string>();

            public void Debug(string message) { }

            public void Error(string message) { }

            public void Info(string message) { }

            public void Warning(string message) => Warnings.Add(message);
        }
    }
}

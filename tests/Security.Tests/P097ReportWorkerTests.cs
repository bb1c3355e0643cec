using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.Common.Messaging.Client;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 097 ReportWorkerService started as a process (its console mode): its RequestProcessor registers
    /// on the broker and dispatches the report commands.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P097ReportWorkerTests : AuditCoreTestBase
    {
        static ServiceResponse Send(string command, params string[] parameters)
        {
            var request = new ServiceRequest();
            request.Command.Name = command;
            for (int i = 0; i < parameters.Length; i += 2)
                request.Command.Parameters.Add(new CommandParameter(parameters[i], parameters[i + 1]));
            request.Command.CommandTimeout = TimeSpan.FromSeconds(10);
            for (int i = 0; ; i++)
            {
                try
                {
                    using (var client = new ServicePollClient("<service-name>"))
                        return client.SendRequest(request);
                }
                catch (InvalidOperationException) when (i < 300)
                {
                    Thread.Sleep(100); // not registered yet
                }
            }
        }

        [Fact]
        public void Worker_RunsTheSubscriptionForTheWindow_AndRefusesBadCommands()
        {
            var exe = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "ReportWorkerService.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "")
            {
                UseShellExecute = false, WorkingDirectory = Directory.CreateDirectory(DataFolder).FullName,
                RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            var process = Process.Start(info);
            process.StandardOutput.ReadToEndAsync();
            process.StandardError.ReadToEndAsync();
            try
            {
                var id = "11111111-2222-3333-4444-555555555555";
                var report = Send("RunSubscription", "SubscriptionId", id, "From", "2026-12-01 00:00:00.000", "To", "2026-12-08 00:00:00.000").Body;
                Assert.Equal(id, report.GetAttributeString("SubscriptionId"));
                Assert.Equal("2026-12-01 00:00:00.000", report.GetAttributeString("From"));
                Assert.Equal("2026-12-08 00:00:00.000", report.GetAttributeString("To"));

                var missing = Assert.Throws<ServiceException>(() => Send("RunSubscription", "SubscriptionId", id, "From", "2026-12-01 00:00:00.000"));
                Assert.Contains("Invalid message parameter 'RunSubscription.To'", missing.Message);
                var unknown = Assert.Throws<ServiceException>(() => Send("ReadEverything"));
                Assert.StartsWith("Unknown command: ReadEverything", unknown.Message);
            }
            finally
            {
                process.Kill();
                process.WaitForExit(10000);
            }
        }
    }
}

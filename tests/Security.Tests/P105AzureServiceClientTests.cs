using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services.Time;
using Ellavan.CoreTransport.Services;
using Ellavan.O365.AzureAdResources;
using Ellavan.O365.AzureServiceClient.StateInTime;
using Xunit;
using CancellationToken = System.Threading.CancellationToken;

namespace Security.Tests
{
    /// <summary>
    /// 105 Ellavan.O365.AzureServiceClient: the exe started as 102's UtilityServiceClient starts it
    /// (command, plan, scope item), and the snapshot client, against a loopback
    /// "Service.AzureStateInTime" on the AuditCore broker.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P105AzureServiceClientTests : AuditCoreTestBase
    {
        static readonly Guid Plan = new Guid("aaaaaaaa-0000-0000-0000-000000000105"), Scope = new Guid("bbbbbbbb-0000-0000-0000-000000000001");
        static readonly DateTime First = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc), Second = new DateTime(2026, 12, 2, 8, 0, 0, DateTimeKind.Utc);

        /// <summary>Answers GetAzureSessions and CollectAzureSnapshot/CollectTeamsSnapshot; keeps what it was sent.</summary>
        class SnapshotService : CommandHandler, IRequestProcessor
        {
            public readonly List<string> Received = new List<string>();
            readonly TransportMessageDispatcher dispatcher;

            public SnapshotService() { dispatcher = new TransportMessageDispatcher(new Creator(this), new DispatchOptions()); }

            class Creator : CommandHandlerCreator
            {
                readonly SnapshotService service;
                public Creator(SnapshotService service) { this.service = service; }
                public override CommandHandler CreateCommandHandler(Command command) => service;
            }

            protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
            {
                var sent = command.Name;
                foreach (var parameter in command.Parameters)
                    sent += " " + parameter.Name + "=" + parameter.Value;
                lock (Received) Received.Add(sent);

                var body = ACNodeFactory.CreateNode("Body");
                if (command.Name == "GetAzureSessions")
                {
                    var sessions = ACNodeFactory.CreateNode("Sessions");
                    foreach (var time in new[] { First, Second })
                    {
                        var session = ACNodeFactory.CreateNode(time.Ticks.ToString());
                        session.SetAttribute("SessionTime", DateTimeFunctions.DateTimeToIso8601String(time));
                        sessions.AddChild(session);
                    }
                    body.AddChild(sessions);
                }
                else
                {
                    var result = ACNodeFactory.CreateNode("SnapshotCollectionResult");
                    result.SetAttribute("Status", "completed");
                    result.SetAttribute("SessionTime", DateTimeFunctions.DateTimeToIso8601String(First));
                    body.AddChild(result);
                    body.AddChild(ServiceRecordNodeConverter.ConvertToNode(new[]
                    {
                        new ServiceRecord("from the collector", "tenant", Status.Warning, CollectorResources.EventSource),
                        new ServiceRecord("from elsewhere", "tenant", Status.Error, "Other Source"),
                    }));
                }
                return new DataResponse(body);
            }

            public IACNode ProcessRequest(IACNode request) => dispatcher.DispatchRequest(request);
        }

        (int code, string output, string error) Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ellavan.O365.AzureServiceClient.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            info.EnvironmentVariables["TZ"] = "UTC";
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), error);
                return (process.ExitCode, output.Result, error);
            }
        }

        [Fact]
        public void Exe_SendsTheCommandForPlanAndScope_AndPrintsTheSnapshotTimes()
        {
            var service = new SnapshotService();
            using (CServiceManager.RegisterACService(service, "Service.AzureStateInTime"))
            {
                var (code, output, error) = Run("getazuresnapshots", Plan.ToString(), Scope.ToString());

                Assert.True(code == 0, error);
                Assert.Equal(new[] { "GetAzureSessions ManagedObjectGuid=" + Plan + " ScopeItemGuid=" + Scope }, service.Received);
                Assert.Equal("2026-12-01T08:00:00Z\n2026-12-02T08:00:00Z", output.Trim().Replace("\r", ""));
            }
        }

        [Theory]
        [InlineData("ResolveTenant", "aaaaaaaa-0000-0000-0000-000000000105", "Unknown command: ResolveTenant")]
        [InlineData("GetAzureSnapshots", "plan", "must be GUIDs")]
        public void Exe_WrongArguments_ExitWith1_AndSendNothing(string command, string plan, string message)
        {
            var service = new SnapshotService();
            using (CServiceManager.RegisterACService(service, "Service.AzureStateInTime"))
            {
                var (code, _, error) = Run(command, plan, Scope.ToString());

                Assert.Equal(1, code);
                Assert.Contains(message, error);
                Assert.Contains("Usage: Ellavan.O365.AzureServiceClient.exe <command> <monitoringPlanId> <scopeItemId>", error);
                Assert.Empty(service.Received);
            }
        }

        // 102's naming handler starts the exe to resolve and store the item's tenant name: the exe runs 102's
        // resolve step for the plan's item, which signs in and here ends at 051's hidden cloud names.
        [Fact]
        public void Exe_ResolveTenantName_RunsTheResolveStepForThePlansItem()
        {
            P116TeamsDataCollectionTests.SeedPlan();

            var (code, _, error) = Run("ResolveTenantName", P116TeamsDataCollectionTests.Plan, P116TeamsDataCollectionTests.Item);

            Assert.Equal(2, code);
            Assert.Contains("ResolveTenantName failed: Could not find any resources", error);
            Assert.Contains("Ellavan.Common.NationalClouds", error);
        }

        [Fact]
        public void Exe_WithoutTheService_ExitsWith2()
        {
            var (code, _, error) = Run("CollectAzureSnapshot", Plan.ToString(), Scope.ToString());

            Assert.Equal(2, code);
            Assert.Contains("No service is registered under the name 'Service.AzureStateInTime'", error);
        }

        [Fact]
        public void SnapshotResult_KeepsOnlyTheCollectorsRecords_ButTeamsKeepsAll()
        {
            using (CServiceManager.RegisterACService(new SnapshotService(), "Service.AzureStateInTime"))
            using (var client = new AzureStateInTimeServiceClient())
            {
                var azure = client.CollectAzureSnapshot(Plan, Scope);
                var teams = client.CollectTeamsSnapshot(Plan, Scope);

                Assert.Equal(WorkflowComponentStatus.Completed, azure.Status);
                Assert.Equal(new[] { "from the collector" }, azure.ServiceRecords.ConvertAll(r => r.Message));
                Assert.Equal(2, teams.ServiceRecords.Count);
            }
        }
    }
}

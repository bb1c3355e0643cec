using System;
using System.IO;
using Ellavan.AuditCore;
using Ellavan.Auditing.Services;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAd.Workflow;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using Ellavan.Common.Messaging;
using Ellavan.Common.Messaging.Client;
using Ellavan.O365.AzureActivityDataProvider.CoreTransport;
using Ellavan.O365.AzureServiceClient.ActivityData;
using Ellavan.O365.AzureServiceClient.StateInTime;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 106's host: both broker services started in-process as its Program starts them, reached by
    /// 105's clients.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P106AzureServicesTests : AuditCoreTestBase
    {
        [Fact]
        public void Host_ServiceRecordsReach101sHandler_AndAnUnregisteredCommandFails()
        {
            using (var activityService = new AzureActivityDataService())
            using (var stateInTimeService = new AzureStateInTimeService())
            {
                activityService.Start();
                stateInTimeService.Start();

                // A plan without audited systems holds no scope item: 101's handler answers with its configuration error.
                var plan = Guid.NewGuid();
                ConfigServerFactory.GetInstance().Store(ACNodeFactory.CreateNode(@"\\Configuration\ManagedObjects\" + plan + @"\AuditedSystems", ""), EnumStoreMode.CreatePath);
                using (var client = new AzureActivityDataServiceClient())
                {
                    var error = Assert.Throws<ServiceException>(() => client.GetServiceRecords(plan, Guid.NewGuid()));
                    Assert.Contains("AzureAdScopeItemNotAuditedSystem", error.Message);
                }

                using (var client = new ServicePollClient("Service.AzureStateInTime"))
                {
                    var request = new ServiceRequest();
                    request.Command.Name = "NoSuchCommand";
                    var error = Assert.Throws<InvalidOperationException>(() => client.SendRequest(request));
                    Assert.Contains("Unknown Command: NoSuchCommand", error.Message);
                }
            }
        }

        [Fact]
        public void Host_AnswersTheCommandsAndParameters105Sends()
        {
            using (var activityService = new AzureActivityDataService())
            using (var stateInTimeService = new AzureStateInTimeService())
            {
                activityService.Start();
                stateInTimeService.Start();
                P116TeamsDataCollectionTests.SeedPlan();
                Guid plan = new Guid(P116TeamsDataCollectionTests.Plan), item = new Guid(P116TeamsDataCollectionTests.Item);
                var account = ACNodeFactory.CreateNode(@"\\Configuration\CommonSettings\AccountInfo", "");
                account.SetAttribute("UserName", "admin@contoso.onmicrosoft.com");
                account.SetAttribute("Password", "");
                ConfigServerFactory.GetInstance().Store(account, EnumStoreMode.CreatePath);

                // 106 answers (its own plan and item names are hidden strings: it reads no item); 101 reads
                // the plan and Teams item 105 sends and answers: 105's client then writes the answer to
                // TeamChanges.txt in the temp folder, there being no D:\Temp here.
                using (var client = new AzureStateInTimeServiceClient())
                    Assert.Contains("scopeId is missing in containerLKP: " + Guid.Empty, Assert.Throws<ServiceException>(() => client.GetAzureSnapshots(plan, item)).Message);
                using (var client = new AzureActivityDataServiceClient())
                {
                    string answer = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TeamChanges.txt");
                    System.IO.File.Delete(answer);
                    client.GetTeamsChanges(plan, item);
                    Assert.True(System.IO.File.Exists(answer));
                }
            }
        }

        [Fact]
        public void TeamsMatchingWorkflow_WritesTheChangeFilesGetTeamsChangesReads()
        {
            P116TeamsDataCollectionTests.SeedPlan();
            var settings = new AzureAdConfigurationProvider(new Guid(P116TeamsDataCollectionTests.Plan), new Guid(P116TeamsDataCollectionTests.Item)).GetConfiguration();
            string archive = settings.CommonSettings.AuditArchive.ShortTermArchivePath = DataFolder;
            var teams = new RepositoryTeamsPathManager(archive, settings.ScopeSettings.Id);

            // Test data: a team change that an earlier run left in the raw pocket. The collector settings, the Data
            // folder and the real-time storage are the project's own (default settings, a fresh archive).
            var pocket = new FilePocketWriter<AzureAdChange>(Path.Combine(teams.GetRawPocketPath(), PocketRepositoryManager.CreateFileName()));
            pocket.Append(new AzureAdChange { Name = "Sales", ObjectPath = "Sales", ObjectType = "Team", TeamGuid = "19:sales", Action = ActionType.Modified, Origination = Origination.AuditGeneral });
            pocket.Commit();

            var executor = new MsTeamsDataAnalysisWorkflowExecutor(settings, null);
            executor.Enter();
            executor.Excecute();
            executor.Leave();

            var changes = new AzureAdChangeEnumeratorWithCookie<AzureAdChange>(new RepositoryTeamsPathManager(archive, settings.ScopeSettings.Id, new AzureAdScopeNamingHandlerExternal(archive)).GetDataPath());
            Assert.True(changes.MoveNext());
            Assert.Equal("Sales", changes.Current.Name);
            Assert.False(changes.MoveNext());
        }

        [Fact]
        public void RealTimeDBStorageFactory_TheNextRunOpensTheLastRunsDatabase()
        {
            // 102's internal factory, as the workflow's real-time storage and TeamsGuidCollectionProvider create it.
            var factory = typeof(Ellavan.O365.AzureAd.Snapshot.RealTimeDBStorage).Assembly.GetType("Ellavan.O365.AzureAd.Snapshot.RealTimeDBStorageFactory", true);
            string storage = Path.Combine(DataFolder, "$Storage");
            ((IDisposable)factory.GetMethod("CreateRealTimeStorage").Invoke(Activator.CreateInstance(factory, storage), null)).Dispose();
            System.Threading.Thread.Sleep(1100); // a new database would be named by a later second

            ((IDisposable)factory.GetMethod("CreateRealTimeStorage").Invoke(Activator.CreateInstance(factory, storage), null)).Dispose();

            Assert.Single(Directory.GetFiles(storage, "*.Real_time.sqlite3"));
        }

        [Fact]
        public void DirectoryObjectReader_TakesTheSessionTime105Sends()
        {
            var command = new Command { Name = "GetEnabledUsersCount" };
            command.Parameters.Add(new CommandParameter("SessionTime", "2026-12-01T08:00:00Z"));

            var read = new DirectoryObjectCommandReader().Read(command);

            var time = (DateTime)read.GetType().GetMethod("GetTimestamp").Invoke(read, null);
            Assert.Equal(new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc), time.ToUniversalTime());
        }
    }
}

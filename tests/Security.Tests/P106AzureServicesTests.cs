using System;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.Common.Messaging.Client;
using Ellavan.O365.AzureActivityDataProvider.CoreTransport;
using Ellavan.O365.AzureServiceClient.ActivityData;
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
    }
}

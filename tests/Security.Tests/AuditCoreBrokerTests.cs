using System;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class AuditCoreBrokerTests : AuditCoreTestBase
    {
        [Fact]
        public void Broker_CarriesRequestAndReplyBetweenProcesses()
        {
            using (var probe = StartProbe("serve", "ProbeService"))
            {
                Assert.Equal("ready", probe.StandardOutput.ReadLine());
                using (var client = CServiceClient.OpenACService("ProbeService"))
                {
                    var request = ACNodeFactory.CreateNode("Ask");
                    request.SetAttribute("text", "hello");
                    Assert.Equal("hello!", client.ProcessRequest(request).GetAttributeString("echo"));

                    // The service's failure comes back to the caller as an exception.
                    var failure = Assert.Throws<InvalidOperationException>(() => client.ProcessRequest(ACNodeFactory.CreateNode("Ask")));
                    Assert.Contains("KeyNotFoundException", failure.Message);
                }
                probe.StandardInput.Close();
                Assert.True(probe.WaitForExit(30000));
            }
            Assert.Throws<InvalidOperationException>(() => CServiceClient.OpenACService("ProbeService"));
        }
    }
}

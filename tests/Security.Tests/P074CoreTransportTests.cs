using System;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.CoreTransport.Services;
using Xunit;
using CancellationToken = System.Threading.CancellationToken;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P074CoreTransportTests : AuditCoreTestBase
    {
        /// <summary>Replies with the "Text" parameter plus "!".</summary>
        class EchoHandler : CommandHandler
        {
            protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
            {
                string text = null;
                foreach (var parameter in command.Parameters)
                    if (parameter.Name == "Text")
                        text = (string)parameter.Value;
                var data = ACNodeFactory.CreateNode("Echo");
                data.SetAttribute("Text", text + "!");
                return new DataResponse(data);
            }
        }

        class EchoCreator : CommandHandlerCreator
        {
            public override CommandHandler CreateCommandHandler(Command command) => new EchoHandler();
        }

        class EchoService : CoreServiceBase
        {
            public EchoService() : base("Service.CoreEcho", new EchoCreator()) { }
        }

        [Fact]
        public void StartedService_AnswersThroughTheBroker_AndDisposeUnregisters()
        {
            var service = new EchoService();
            service.Start();
            using (var client = CServiceClient.OpenACService("Service.CoreEcho"))
            {
                var request = ACNodeFactory.CreateNode("Echo");
                request.SetAttribute("Text", "hello");
                var response = client.ProcessRequest(request);
                Assert.Equal(0, response.GetAttributeInt32("State"));
                Assert.Equal("hello!", response.ChildrenDict["Echo"].GetAttributeString("Text"));
            }

            service.Dispose();
            service.Wait();
            Assert.Throws<InvalidOperationException>(() => CServiceClient.OpenACService("Service.CoreEcho"));
        }
    }
}

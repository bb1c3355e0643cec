using System;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.Common.Messaging.Client;
using Xunit;
using CancellationToken = System.Threading.CancellationToken;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P048MessagingTests : AuditCoreTestBase
    {
        /// <summary>Replies with the "Text" parameter plus "!" ("Slow" after 1 s); "fail" throws.</summary>
        class EchoHandler : CommandHandler
        {
            public static int Runs;

            protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
            {
                Interlocked.Increment(ref Runs);
                string text = null;
                foreach (var parameter in command.Parameters)
                    if (parameter.Name == "Text")
                        text = (string)parameter.Value;
                Thread.Sleep(command.Name == "Slow" ? 1000 : 0);
                if (text == "fail")
                    throw new TimeoutException("echo failed");
                var data = ACNodeFactory.CreateNode("Echo");
                data.SetAttribute("Text", text + "!");
                return new DataResponse(data);
            }
        }

        class EchoCreator : CommandHandlerCreator
        {
            public override CommandHandler CreateCommandHandler(Command command) => new EchoHandler();
        }

        /// <summary>How a service hands the broker's requests to the dispatcher (as CoreServiceBase in 074 does).</summary>
        class DispatcherService : IRequestProcessor
        {
            readonly TransportMessageDispatcher dispatcher = new TransportMessageDispatcher(new EchoCreator(), new DispatchOptions());
            public IACNode ProcessRequest(IACNode request) => dispatcher.DispatchRequest(request);
            public void Dispose() { }
        }

        static ServiceResponse Send(string command, string text, TimeSpan timeout)
        {
            var request = new ServiceRequest();
            request.Command.Name = command;
            request.Command.Parameters.Add(new CommandParameter("Text", text));
            request.Command.CommandTimeout = timeout;
            using (var client = new ServicePollClient("Service.Echo"))
                return client.SendRequest(request);
        }

        [Fact]
        public void Request_ThroughTheBroker_ReturnsTheHandlersData()
        {
            using (CServiceManager.RegisterACService(new DispatcherService(), "Service.Echo"))
            {
                var response = Send("Echo", "hello", TimeSpan.FromSeconds(10));
                Assert.Equal(ServiceResponseState.Success, response.State);
                Assert.Equal("hello!", response.Body.GetAttributeString("Text"));
            }
        }

        [Fact]
        public void SlowCommand_RepliesBusy_AndTheSessionCollectsTheSameRun()
        {
            EchoHandler.Runs = 0;
            using (CServiceManager.RegisterACService(new DispatcherService(), "Service.Echo"))
            using (var client = new ServiceClient("Service.Echo"))
            {
                var session = client.OpenSession();
                var request = new ServiceRequest();
                request.Command.Name = "Slow";
                request.Command.Parameters.Add(new CommandParameter("Text", "late"));
                request.Command.CommandTimeout = TimeSpan.FromMilliseconds(100);
                Assert.Equal(ServiceResponseState.Busy, session.SendRequest(request).State);

                // The next request carries the session id the Busy reply gave: it waits for the
                // same run instead of starting another.
                request.Command.CommandTimeout = TimeSpan.FromSeconds(10);
                var response = session.SendRequest(request);
                Assert.Equal(ServiceResponseState.Success, response.State);
                Assert.Equal("late!", response.Body.GetAttributeString("Text"));
                Assert.Equal(1, EchoHandler.Runs);
            }
        }

        [Fact]
        public void FailingHandler_ReachesTheClientAsServiceException()
        {
            using (CServiceManager.RegisterACService(new DispatcherService(), "Service.Echo"))
            {
                var error = Assert.Throws<ServiceException>(() => Send("Echo", "fail", TimeSpan.FromSeconds(10)));
                Assert.Equal("echo failed", error.Message);
                Assert.Equal(new TimeoutException().HResult, error.HResult);
            }
        }
    }
}

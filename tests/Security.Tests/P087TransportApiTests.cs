using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.Common.Messaging.Client;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification;
using Ellavan.DDC.TransportApi;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P087TransportApiTests : AuditCoreTestBase
    {
        static void Seed(string path, string attribute, string value)
        {
            var node = ACNodeFactory.CreateNode(path.TrimEnd('\\').Split('\\').Last());
            node.SetPath(path);
            if (attribute != null)
                node.SetAttribute(attribute, value);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
        }

        static ServiceResponse Send(string command)
        {
            var request = new ServiceRequest();
            request.Command.Name = command;
            request.Command.Parameters.Add(new CommandParameter("Id", Guid.NewGuid()));
            request.Command.CommandTimeout = TimeSpan.FromSeconds(10);
            for (int i = 0; ; i++)
            {
                try
                {
                    using (var client = new ServicePollClient("IxdevoClassificationApiService"))
                        return client.SendRequest(request);
                }
                catch (InvalidOperationException) when (i < 100)
                {
                    Thread.Sleep(100); // the service registers on its first cycle
                }
            }
        }

        // ReadTaxonomies reaches the classification API (loopback), numbers the new taxonomies as
        // custom entries and answers with those ids; an unknown command comes back as an error.
        [Fact]
        public void Commands_ThroughTheBroker_AreDispatchedToTheirHandlers()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            var server = Task.Run(() =>
            {
                var ctx = http.GetContext();
                var bytes = Encoding.UTF8.GetBytes("{\"qsVersion\":\"2.1\",\"data\":[{\"id\":40,\"name\":\"Credit Card\"},{\"id\":41,\"name\":\"Passport\"}]}");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            });
            Seed(ConfigStorePaths.DdcApiEndpointSettingsNodePath, ConfigStorePaths.ApiEndpointHostAttribute, $"http://127.0.0.1:{port}");
            Seed(ConfigStorePaths.PredefinedTaxonomiesNode, null, null);
            Seed(ConfigStorePaths.CustomTaxonomiesNode, null, null);

            var service = new IxdevoClassificationApiService(new NullLogWriter());
            try
            {
                service.Start();
                var response = Send(CommandNames.ReadTaxonomies);
                Assert.True(server.Wait(30000));
                Assert.Equal(ServiceResponseState.Success, response.State);
                Assert.Equal("2.1", response.Body.GetAttributeString(CommandDataPaths.QsVersionAttr));
                var taxonomies = response.Body.Children.Single().Children;
                Assert.Equal(new[] { "1:Credit Card", "2:Passport" },
                    taxonomies.Select(t => t.GetAttributeInt32("id") + ":" + t.GetAttributeString("name")));
                Assert.Equal(2, ConfigServerFactory.GetInstance().RetrieveByPath(ConfigStorePaths.CustomTaxonomiesNode).Children.Length);

                var error = Assert.Throws<ServiceException>(() => Send("ReadEverything"));
                Assert.StartsWith("Unknown command: ReadEverything", error.Message);
            }
            finally
            {
                service.Dispose();
                http.Close();
            }
        }
    }
}

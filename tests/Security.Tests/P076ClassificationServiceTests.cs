using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.Common.Messaging.Client;
using Ellavan.DataClassification;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 076 Ellavan.DataClassification.Service started as a process (its console mode): it stamps its
    /// run time on its node and serves 087's classification API on the broker.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P076ClassificationServiceTests : AuditCoreTestBase
    {
        static void Seed(string path, string attribute = null, string value = null)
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
                catch (InvalidOperationException) when (i < 300)
                {
                    Thread.Sleep(100); // not registered yet
                }
            }
        }

        [Fact]
        public void Service_StampsItsRunAndServesTheClassificationApi()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            http.BeginGetContext(ar =>
            {
                var ctx = http.EndGetContext(ar);
                var bytes = Encoding.UTF8.GetBytes("{\"qsVersion\":\"2.1\",\"data\":[{\"id\":40,\"name\":\"Credit Card\"},{\"id\":41,\"name\":\"Passport\"}]}");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }, null);
            Seed(ConfigStorePaths.DdcApiEndpointSettingsNodePath, ConfigStorePaths.ApiEndpointHostAttribute, $"http://127.0.0.1:{port}");
            Seed(ConfigStorePaths.PredefinedTaxonomiesNode);
            Seed(ConfigStorePaths.CustomTaxonomiesNode);

            var exe = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "Ellavan.DataClassification.Service.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--console")
            {
                UseShellExecute = false, WorkingDirectory = DataFolder, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            var process = Process.Start(info);
            process.StandardOutput.ReadToEndAsync();
            process.StandardError.ReadToEndAsync();
            try
            {
                var response = Send("ReadTaxonomies");
                Assert.Equal(ServiceResponseState.Success, response.State);
                Assert.Equal(new[] { "Credit Card", "Passport" },
                    response.Body.Children.Single().Children.Select(t => t.GetAttributeString("name")));
                Assert.NotNull(ConfigServerFactory.GetInstance().RetrieveByPath("\\IxdevoClassificationApiService\\").GetAttributeString("Timestamp", null));

                var error = Assert.Throws<ServiceException>(() => Send("ReadEverything"));
                Assert.StartsWith("Unknown command: ReadEverything", error.Message);
            }
            finally
            {
                process.Kill();
                process.WaitForExit(10000);
                http.Close();
            }
        }
    }
}

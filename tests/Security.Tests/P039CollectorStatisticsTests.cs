using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.CollectorStatistics;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P039CollectorStatisticsTests : AuditCoreTestBase
    {
        [StatisticsRoot("DataCollectorCounters")]
        public class Statistics
        {
            [StatisticsValue("ProductId")] public string ProductId { get; set; } = "SPO";
            [StatisticsValue("TotalUsers")] public int? TotalUsers { get; set; } = 12;
            [StatisticsValue("Enabled")] public bool? Enabled { get; set; } = true;
            [StatisticsValue("TeamCount")] public int? TeamCount { get; set; }
            [StatisticsValue("SystemInformation")] public Info SystemInformation { get; set; } = new Info();
            public string NotSent { get; set; } = "x";
        }

        public class Info
        {
            [StatisticsValue("OsVersion")] public string OsVersion { get; set; } = "10.0";
        }

        public class Unmarked
        {
            [StatisticsValue("ProductId")] public string ProductId { get; set; } = "SPO";
        }

        /// <summary>Stands for the "ServiceControllerEndpoint" service: keeps what it receives.</summary>
        class Endpoint : IRequestProcessor
        {
            public readonly List<IACNode> Requests = new List<IACNode>();
            public IACNode ProcessRequest(IACNode request) { lock (Requests) Requests.Add(request); return ACNodeFactory.CreateNode("Ok"); }
            public void Dispose() { }
        }

        static Dictionary<string, IACNode> ByName(IACNode node) => node.Children.ToDictionary(c => c.GetAttributeString("Name"));

        [Fact]
        public void Send_DeliversTheMarkedValuesToServiceControllerEndpoint()
        {
            var endpoint = new Endpoint();
            var results = new List<string>();
            using (CServiceManager.RegisterACService(endpoint, "ServiceControllerEndpoint"))
                new StatisticsSenderToAuditCoreFactory(results.Add, null).CreateSender().Send(new Statistics());

            var request = Assert.Single(endpoint.Requests);
            Assert.Equal("Service", request.Name);
            var frame = Assert.Single(request.Children);
            Assert.Equal("UsageActivityFrame", frame.NodeType);
            Assert.Equal("DataCollectorCounters", frame.GetAttributeString("Name"));

            var values = ByName(frame);
            Assert.Equal(new[] { "Enabled", "ProductId", "SystemInformation", "TeamCount", "TotalUsers" }, values.Keys.OrderBy(k => k));
            Assert.Equal("SPO", values["ProductId"].GetAttributeString("Value"));
            Assert.Equal("12", values["TotalUsers"].GetAttributeString("Value"));
            Assert.Equal("True", values["Enabled"].GetAttributeString("Value"));
            Assert.Equal("", values["TeamCount"].GetAttributeString("Value"));
            Assert.Equal("10.0", ByName(values["SystemInformation"])["OsVersion"].GetAttributeString("Value"));
            Assert.Contains("Ok", Assert.Single(results));
        }

        [Fact]
        public void Send_RejectsAClassWithoutStatisticsRoot_AndStillReportsItsDuration()
        {
            var endpoint = new Endpoint();
            var timings = new List<string>();
            using (CServiceManager.RegisterACService(endpoint, "ServiceControllerEndpoint"))
            {
                var sender = new StatisticsSenderToAuditCoreFactory(null, null, timings.Add).CreateSender();
                Assert.Throws<ArgumentException>(() => sender.Send(new Unmarked()));
            }
            Assert.Empty(endpoint.Requests);
            Assert.StartsWith("Statistics sending took", Assert.Single(timings));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Reports;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 122: the change-summary report task of an instance (its licence check and error path) and the
    /// audit-record files its collection writes.
    /// </summary>
    public class P122SpaInstanceTests
    {
        private static readonly Assembly Instance = typeof(IInstanceHost).Assembly;

        private sealed class LogList : IDataSetWriter<LogEventInfo>
        {
            public readonly List<LogEventInfo> Records = new List<LogEventInfo>();
            public void AppendRecord(LogEventInfo record) { lock (Records) Records.Add(record); }
            public void Flush() { }
            public void Dispose() { }
        }

        private sealed class Licence : ILicenseManager
        {
            public bool Expired;
            public LicenseData GetLicense() => new LicenseData { IsExpired = Expired };
        }

        private static object Generate(bool expired, string folder, LogList log)
        {
            var health = HealthDataProviderFactory.GetDefault(folder, new SingleThreadedModel(), log);
            var parameters = new ChangeSummaryReportParameters(new HostItemKey { ContainerId = "c", ItemId = Guid.NewGuid().ToString() },
                folder, folder, DateTime.UtcNow);
            var task = Activator.CreateInstance(Instance.GetType("ChangeSummaryReportTask"), new List<IFileEventWriter>(), health,
                new Licence { Expired = expired }, parameters, new Ellavan.Common.Sit.Cancellation.CancellationToken(CancellationToken.None));
            return task.GetType().GetMethod("Generate").Invoke(task, null);
        }

        [Fact]
        public void ChangeSummaryReport_ExpiredLicenceSendsNothing_AFailedReportIsLoggedAndRethrown()
        {
            var folder = Path.Combine(Path.GetTempPath(), "p122-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var log = new LogList();
                var result = (DefaultDataCollectionTaskResult)Generate(true, folder, log);
                Assert.Empty(result.ReportedLogLevels);
                Assert.Empty(log.Records);

                // With a valid licence the report needs the endpoint's configuration, which the
                // product information of this machine can't give: the error is logged and rethrown.
                Assert.Throws<TargetInvocationException>(() => Generate(false, folder, log));
                var error = Assert.Single(log.Records);
                Assert.Equal(LogEventLevel.Fatal, error.Level);
                Assert.Equal(3205, error.Id);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData(LogEventLevel.Warn, new[] { LogEventLevel.Error, LogEventLevel.Fatal })]
        [InlineData(LogEventLevel.Error, new[] { LogEventLevel.Warn })]
        public void TaskStatus_ClearsOnlyTheLevelsThatDidNotOccur(LogEventLevel logged, LogEventLevel[] cleared)
        {
            var folder = Path.Combine(Path.GetTempPath(), "p122-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var health = new HealthProviderProxy(HealthDataProviderFactory.GetDefault(folder, new SingleThreadedModel(), new LogList()));
                health.AddEventLevel(logged);
                var levels = (HashSet<LogEventLevel>)Instance.GetType("ChangeSummaryReportTaskManager")
                    .GetMethod("GetHealthProviderStatus", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { health });
                Assert.Equal(cleared.OrderBy(l => l), levels.OrderBy(l => l));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AuditRecordWriter_WritesAFileTheReportFindsAsUnreported_AndNeedsAnEndpoint()
        {
            var folder = Path.Combine(Path.GetTempPath(), "p122-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var factoryType = Instance.GetType("AuditRecordWriterFactory");
                var factory = (ICreationPolicy<IFileDataSetWriter<AuditRecord>>)Activator.CreateInstance(factoryType, (Func<string>)(() => folder));
                string fileName;
                using (var writer = factory.Create())
                {
                    writer.AppendRecord(new AuditRecord { Id = Guid.NewGuid(), RecordType = "4", CreationTime = "2026-12-13T10:00:00" });
                    fileName = writer.Close();
                }

                Assert.Equal(new[] { fileName }, new ReportDataManager(folder).GetUnreportedEventsFile());
                var noEndpoint = (ICreationPolicy<IFileDataSetWriter<AuditRecord>>)Activator.CreateInstance(factoryType, (Func<string>)(() => null));
                Assert.Throws<ArgumentNullException>(() => noEndpoint.Create().AppendRecord(new AuditRecord()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

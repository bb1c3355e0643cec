using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.SQLA.Common.Services.Interfaces;
using Ellavan.SQLA.DataClassification;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The SQL Server data classification service (Ellavan.SQLA.DataClassification): per monitored
    /// object it runs a classification receiver over the databases of the plan's servers, and answers
    /// status and classification requests.
    /// </summary>
    public class P150SqlaDataClassificationTests
    {
        private static List<ServerInfo> Servers() => new List<ServerInfo>
        {
            new ServerInfo { Name = "SQL01", Databases = { "Sales", "HR" } },
        };

        /// <summary>A REST classification service on a closed loopback port.</summary>
        private static DataClassificationConfiguration Configuration() => new DataClassificationConfiguration
        {
            UseRestApi = true,
            RestApiDcReceiverSettings = new RestApiDcReceiverSettings { ServerUrl = "http://127.0.0.1:9/", Account = "auditor", Password = "-" },
            DcReceiverSettings = new DcReceiverSettings(),
            ClassificationPatchSettings = new ClassificationPatchSettings { BatchTimeout = TimeSpan.FromSeconds(1), RetryTimeout = TimeSpan.FromSeconds(1), TotalTimeout = TimeSpan.FromSeconds(3) },
        };

        [Fact]
        public void Processor_ReportsTheUnreachableClassificationServiceAsFatal_AndRefusesWorkOnceStopped()
        {
            var processor = new DataClassificationProcessor(null);
            processor.StartCollect("mo-1", Servers(), Configuration());

            // Here the consume loop also fails to open its store (no data path) and may write its error
            // into the same entry between the refresh and the read: ask again then.
            StatusInfo status = null;
            for (int i = 0; i < 3 && !(status?.Message.Contains("refused") ?? false); i++)
                status = Assert.Single(processor.GetStatus("mo-1", TimeSpan.Zero));
            Assert.Equal(Severity.Fatal, status.Severity);
            Assert.Contains("refused", status.Message);

            var unknown = Assert.Single(processor.GetClassifications("mo-2", new[] { new DocumentKey { Path = "SQL01/Sales/dbo/Orders" } }));
            Assert.Equal("SQL01/Sales/dbo/Orders", unknown.Path);
            Assert.Empty(unknown.Taxonomies);

            processor.Stop(TimeSpan.FromSeconds(10));
            Assert.Throws<InvalidOperationException>(() => processor.StartCollect("mo-1", Servers(), Configuration()));
        }

        [Fact]
        public void Selector_TakesOnlyTheListedDatabasesOfEachInstance_IgnoringCase()
        {
            var selector = new ClassificationSourceSelector("mo-3", new VersionValidator(LogHelper.GetDcLogger()), null);
            selector.Update(Servers(), Configuration());
            try
            {
                Assert.True(selector.Check("sql01", "SALES"));
                Assert.False(selector.Check("SQL01", "Payroll"));
                Assert.False(selector.Check("SQL02", "Sales"));
            }
            finally
            {
                selector.Stop();
            }
        }

        [Fact]
        public void VersionValidator_AcceptsTheFileRangeWithItsBounds()
        {
            var file = Path.Combine(Path.GetDirectoryName(typeof(DataClassificationProcessor).Assembly.Location), "StrDisco.Ixdevo.MsSql.st");
            File.WriteAllLines(file, new[] { "fromVersion 2.1", "toVersion 2.5.0" });
            VersionValidator validator;
            try
            {
                validator = new VersionValidator(LogHelper.GetDcLogger());
            }
            finally
            {
                File.Delete(file);
            }

            Assert.True(validator.IsValid(new Version(2, 1)));
            Assert.True(validator.IsValid(new Version(2, 5, 0)));
            Assert.False(validator.IsValid(new Version(2, 0, 9)));
            Assert.False(validator.IsValid(new Version(2, 5, 1)));
            Assert.True(validator.IsValid(null));
        }
    }
}

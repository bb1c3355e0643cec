using System;
using System.IO;
using System.Linq;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Audit;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Reports;
using Ellavan.Spa.Common.Core;
using Xunit;

namespace Security.Tests
{
    public class P120SpaCoreTests
    {
        private sealed class DataPath : Ellavan.Common.DataPathResolver.IDataPathResolver
        {
            private readonly string root;
            public DataPath(string root) { this.root = root; }
            public string GetBaseDataPath() => root;
            public string ResolveDataPath(string pathToResolve) => Path.Combine(root, pathToResolve);
        }

        private static SensitiveActivityRecord Record(params Tuple<int, string>[] taxonomies)
        {
            var managedObject = new ManagedObject { Name = Guid.NewGuid().ToString(), DisplayName = "contoso" };
            return new SensitiveActivityRecord(Guid.NewGuid(), managedObject, 3, new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc))
            {
                Url = "https://contoso.sharepoint.com/sites/hr/doc.docx",
                Where = "https://contoso.sharepoint.com/sites/hr",
                Taxonomies = taxonomies
            };
        }

        [Fact]
        public void InstanceConfiguration_IsWrittenToAndReadFromTheHostConfigurationFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "p120-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var manager = new Ellavan.Spa.Common.Core.Configurations.HostConfigurationManager<Ellavan.Spa.Common.Core.Configurations.HostItemKey, Ellavan.O365.Spa.Core.Configurations.InstanceConfiguration>(
                    new Ellavan.Common.Sit.LockPolicy.MutexLockPolicy("p120-" + Guid.NewGuid().ToString("N"), TimeSpan.FromSeconds(5)),
                    new Ellavan.Spa.Common.Core.Storage.ContextStorageDecorator<string, Ellavan.Spa.Common.Core.Configurations.HostConfiguration<Ellavan.O365.Spa.Core.Configurations.InstanceConfiguration>>(
                        new Ellavan.Spa.Common.Core.Storage.XmlFileContextStorage<Ellavan.Spa.Common.Core.Configurations.HostConfiguration<Ellavan.O365.Spa.Core.Configurations.InstanceConfiguration>>(), file));
                manager.Create();
                var key = new Ellavan.Spa.Common.Core.Configurations.HostItemKey { ContainerId = "c", ItemValue = "contoso", ItemId = "1" };
                Assert.True(manager.TryAddItem(key, new Ellavan.O365.Spa.Core.Configurations.InstanceConfiguration(key) { FolderName = "contoso", TenantName = "contoso.onmicrosoft.com" }));
                Assert.Equal("contoso.onmicrosoft.com", manager.TryGetItemByFolder("contoso").TenantName);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ActivityRecordNode_CarriesProductRecordAndOneChildPerDistinctTaxonomy()
        {
            var builder = new RecordNodeBuilderClassificationDecorator(new NodeFactory(), global::Common.Logging.LogManager.GetLogger("test"))
            {
                ProductId = 7,
                NodeTime = DateTime.UtcNow,
                ActivityRecord = Record(Tuple.Create(1, "GDPR"), Tuple.Create(1, "GDPR"), Tuple.Create(2, "PCI"))
            };

            var node = builder.Create();

            Assert.Equal(7, node.GetAttributeInt32("ProductId"));
            Assert.Equal(3, node.GetAttributeInt32("Action"));
            Assert.Equal("contoso", node.GetAttributeString("ManagedObjectName"));
            Assert.Equal("https://contoso.sharepoint.com/sites/hr", node.GetAttributeString("Where"));
            var classification = node.Children.Single(c => c.Name == "11");
            Assert.Equal(2u, classification.ChildCount);
            Assert.Equal(new[] { "GDPR", "PCI" }, classification.Children.Select(c => c.GetAttributeString("15")).OrderBy(x => x));
        }

        [Fact]
        public void ActivityRecordNode_WithoutTaxonomies_HasNoClassificationChild()
        {
            var builder = new RecordNodeBuilderClassificationDecorator(new NodeFactory(), global::Common.Logging.LogManager.GetLogger("test"))
            {
                ActivityRecord = Record()
            };

            Assert.DoesNotContain(builder.Create().Children, c => c.Name == "11");
        }

        [Fact]
        public void CollectionFilterForAllContent_AsksForTheAuditContent()
        {
            // The collection's filter (SharePointEventStorageManager) asks for All; only the audit
            // content type has a name in the request, any other type is refused.
            Assert.Equal(ManagementApiUtils.GetContentType(ContentType.Audit), ManagementApiUtils.GetContentType(ContentType.All));
            Assert.Throws<ArgumentOutOfRangeException>(() => ManagementApiUtils.GetContentType(ContentType.SharePoint));
        }

        [Fact]
        public void ReportFolder_IsNamedFromUtcSecond_AndASecondReportOfThatSecondFails()
        {
            var repository = Path.Combine(Path.GetTempPath(), "p120-" + Guid.NewGuid().ToString("N"));
            try
            {
                var manager = new ReportDataManager(repository);
                var time = new DateTime(2026, 12, 13, 10, 11, 12, DateTimeKind.Utc);

                var report = manager.CreateReport(time);

                Assert.True(Directory.Exists(Path.Combine(repository, "report_2026-12-13_101112")));
                Assert.Equal("report_2026-12-13_101112", ReportDataManager.GetDefaultReportFolderName(time));
                Assert.Throws<InvalidOperationException>(() => manager.CreateReport(time.AddMilliseconds(500)));
                Assert.True(manager.GetReport(time).Exists);

                manager.DeleteReport(report);
                Assert.False(manager.GetReport(time).Exists);
            }
            finally
            {
                if (Directory.Exists(repository))
                    Directory.Delete(repository, true);
            }
        }

        [Fact]
        public void TeamsEvents_AFolderThatCannotBeWrittenLosesNotTheOtherFoldersEvents()
        {
            var root = Path.Combine(Path.GetTempPath(), "p120-" + Guid.NewGuid().ToString("N"));
            var previous = ProductConfigurationHelper.DataPathResolver;
            ProductConfigurationHelper.DataPathResolver = new DataPath(root);
            try
            {
                // A file stands where the SIT events' folder goes, so that group cannot be saved.
                var sitFolder = Path.GetDirectoryName(Ellavan.O365.Spa.Core.Teams.TeamsHelper.GetTeamsSitEventFolder("c", null));
                Directory.CreateDirectory(Path.GetDirectoryName(sitFolder));
                File.WriteAllText(sitFolder, "");
                var processor = new Ellavan.O365.Spa.Core.Teams.TeamsEventLogProcessor("c", null, Ellavan.Common.Sit.Cancellation.CancellationToken.None);
                processor.WriteEvent(3125, 0, System.Diagnostics.EventLogEntryType.Information, new[] { "sit" });
                processor.WriteEvent(1, 0, System.Diagnostics.EventLogEntryType.Information, new[] { "audit" });

                processor.Dispose();

                var saved = Directory.GetFiles(Ellavan.O365.Spa.Core.Teams.TeamsHelper.GetTeamsEventFolder("c", null));
                Assert.Equal(new[] { "EventID:1, Type:Information, Params:audit" }, File.ReadAllLines(Assert.Single(saved)));
            }
            finally
            {
                ProductConfigurationHelper.DataPathResolver = previous;
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}

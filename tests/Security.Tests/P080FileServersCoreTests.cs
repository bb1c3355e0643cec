using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.FileServersCore;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 080 (Ellavan.DDC.FileServersCore) over a share that is a local folder with two files: how
    /// file classes reach their folders and counts, how classification records become objects,
    /// how scope items claim objects, and when the events observer uploads. No SQL Server here.
    /// </summary>
    public class P080FileServersCoreTests : IDisposable
    {
        readonly string _share = Path.Combine(Path.GetTempPath(), "p080-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_share, true); } catch (IOException) { }
        }

        /// <summary>
        /// The share \\srv\share stands for the local folder; each file gets the classes given.
        /// </summary>
        List<DataClassificationObject> ShareFiles(params int[] classes)
        {
            Directory.CreateDirectory(Path.Combine(_share, "docs"));
            for (var i = 0; i < classes.Length; i++)
            {
                File.WriteAllText(Path.Combine(_share, "docs", $"f{i}.txt"), "x");
            }
            return Directory.GetFiles(Path.Combine(_share, "docs")).OrderBy(f => f).Select((f, i) => new DataClassificationObject
            {
                PageUrl = @"\\srv\share\docs\" + Path.GetFileName(f),
                Type = DataObjectType.File,
                SourcePageId = 7,
                Classifications = new List<int> { classes[i] }
            }).ToList();
        }

        [Fact]
        public void TwoFilesOnShare_TheirClassesReachEveryFolderAboveAndTheCounts()
        {
            var files = ShareFiles(1, 2);
            using (var reader = new FileServersDataFolderClassificationsReader(new NullLogWriter()))
            {
                reader.Read(new DataClassificationObject[0], files);
                var missing = reader.MissingFoldersReader.Read(new DataDiscoveryConfiguration()).ToDictionary(o => o.PageUrl);

                Assert.Equal(new[] { @"\\srv\share", @"\\srv\share\docs" }, missing.Keys.OrderBy(k => k));
                Assert.Equal(new[] { 1, 2 }, missing[@"\\srv\share\docs"].Classifications.OrderBy(c => c));
            }

            var counts = new FileServersObjectsCountByClasses();
            files.ForEach(counts.Update);
            counts.Update(new DataClassificationObject { PageUrl = @"\\srv\share\docs", Type = DataObjectType.Folder, Classifications = new List<int> { 1 } });
            var group = counts.DataClassificationGroups[7];
            Assert.Equal(1, group.Servers[@"\\srv"].IndentLevel);
            Assert.Equal(1, group.Shares[@"\\srv\share"].ObjectsByClassifications[1]);
            Assert.Equal(1, group.TopFolders[@"\\srv\share\docs"].ObjectsByClassifications[2]);
        }

        sealed class Names : DataDiscoveryTableNamesAccessor
        {
            public Names() : base("o", "r", "c", "s", "mp", "mpi", "p", "pn", "i", "e", "d", "cr", "sw", "rn", "cnt", 1) { }
        }

        [Fact]
        public void ClassificationRecords_BecomeFilesAndFolders_WithDepthAndUploadPhase()
        {
            var table = new DataTable();
            foreach (var c in new[] { "PageId", "ParentPageId", "SourcePageId", "Url", "DataClassificationStatus", "Type" })
            {
                table.Columns.Add(c, c == "Url" ? typeof(string) : typeof(int));
            }
            table.Columns.Add("SensitiveCategoriesLastUpdated", typeof(DateTime));
            table.Rows.Add(10, 0, 10, @"\\srv\share\docs", 400, 102, DBNull.Value);
            table.Rows.Add(11, 10, 10, @"\\srv\share\docs\f0.txt", 400, 101, new DateTime(2021, 5, 1));
            var names = new Names();
            var convertor = new FileServersDataRecordConvertor(names, new FileServersDcObjectTypesQueryBuilder());

            using (var rows = table.CreateDataReader())
            {
                rows.Read();
                var folder = convertor.ConvertTo(new DataDiscoveryConfiguration(), rows, 0);
                names.Update(DataDiscoveryUploadMode.IncrementalUpdate);
                rows.Read();
                var file = convertor.ConvertTo(new DataDiscoveryConfiguration(), rows, 1);

                Assert.Equal(DataObjectType.Folder, folder.Type);
                Assert.Equal(3, folder.IndentLevel);
                Assert.Equal(DataDiscoveryObjectUploadStatus.New, folder.UploadStatus);
                Assert.Equal(DataObjectType.File, file.Type);
                Assert.Equal(4, file.IndentLevel);
                Assert.Equal(new DateTime(2021, 5, 1), file.ClassifyDateTime);
                Assert.Equal(DataDiscoveryObjectUploadStatus.IncrementalUpdate, file.UploadStatus);
            }
        }

        [Fact]
        public void ScopeItems_ClaimObjectsByShareOrByServer()
        {
            var factory = new FileServersMonitoringPlanItemEqualityComparerFactory();
            var file = new DataClassificationObject { PageUrl = @"\\SRV\share\docs\f0.txt" };
            var share = new MonitoringPlanItem { Value = @"\\srv\share" };
            var sibling = new MonitoringPlanItem { Value = @"\\srv\sha" };
            var docs = new MonitoringPlanItem { Value = @"\\srv\share\docs\f0.txt" };

            var shares = factory.EqualityComparer(ConfigStorePaths.ScopeItemFileShareType);
            Assert.Same(share, shares.MonitoringPlanItem(file, new[] { sibling, share }));
            Assert.Same(docs, shares.MonitoringPlanItem(file, new[] { share, docs }));
            Assert.False(shares.ItemExists(file, new[] { sibling }));

            var computers = factory.EqualityComparer(ConfigStorePaths.ScopeItemComputerType);
            Assert.True(computers.ItemExists(file, new[] { new MonitoringPlanItem { Value = "srv" } }));
            Assert.False(computers.ItemExists(file, new[] { new MonitoringPlanItem { Value = "srv2" } }));
        }

        sealed class Matcher : IStateInTimeDataMatcher
        {
            public bool DeletedSources, NewClassified, Deleted;
            public bool HasDeletedSources() => DeletedSources;
            public bool HasNewClassifiedDataObjects(LastScanStatus lastStatus) => NewClassified;
            public bool HasDeletedDataObjects() => Deleted;
            public void Upload() { }
            public void IncrementalUpload(LastScanStatus lastScanStatus) { }
            public void Cancel() { }
            public IDiscoveryScanInfoAccessor Status => null;
            public DataDiscoveryUploadMode HasNewMonitoringPlans() => DataDiscoveryUploadMode.NoNeedUpdate;
            public void UploadSitData() { }
            public int ReadDatabaseVersion() => 0;
            public void UpdateMonitoringPlans() { }
            public void Dispose() { }
        }

        sealed class Supported : IDataDiscoveryDataSourceSupportedProperties
        {
            public bool HasIncrementalUpdate { get; set; } = true;
            public bool HasSitUpload => false;
        }

        sealed class Observer : FileServersDataClassificationEventsObserver
        {
            public Observer(IStateInTimeDataMatcher matcher, IDataDiscoveryDataSourceSupportedProperties supported)
                : base(new DataDiscoveryConfiguration(), matcher, null, null, null, null, null, null, supported, new NullLogWriter(), null) { }

            public DataDiscoveryUploadMode Decide(LastScanStatus last)
            {
                return OnShouldUploadData(last, out var mode) ? mode : DataDiscoveryUploadMode.NoNeedUpdate;
            }
        }

        [Fact]
        public void Observer_UploadsAllFirstAndWeekly_ThenOnlyWhatChanged()
        {
            var matcher = new Matcher();
            var supported = new Supported();
            var observer = new Observer(matcher, supported);
            var recent = new LastScanStatus { ClassifyDateTime = DateTime.Now.AddDays(-1), EndDateTimeOfUploadData = DateTime.Now.AddHours(-1) };

            Assert.Equal(DataDiscoveryUploadMode.ForceCompleteUpdate, observer.Decide(new LastScanStatus()));
            Assert.Equal(DataDiscoveryUploadMode.ForceCompleteUpdate, observer.Decide(new LastScanStatus { ClassifyDateTime = DateTime.Now.AddDays(-9), EndDateTimeOfUploadData = DateTime.Now.AddDays(-8) }));
            Assert.Equal(DataDiscoveryUploadMode.NoNeedUpdate, observer.Decide(recent));

            matcher.Deleted = true;
            Assert.Equal(DataDiscoveryUploadMode.IncrementalUpdate, observer.Decide(recent));
            supported.HasIncrementalUpdate = false;
            Assert.Equal(DataDiscoveryUploadMode.NoNeedUpdate, observer.Decide(recent));
            matcher.DeletedSources = true;
            Assert.Equal(DataDiscoveryUploadMode.ForceCompleteUpdate, observer.Decide(recent));
        }
    }
}

using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 078 (Ellavan.DataClassification.Core): the rules its matcher and writer rest on, run without
    /// SQL Server: how changed monitoring plans choose the upload mode, how the scan bounds are kept,
    /// and how the reader wrapper reports failures.
    /// </summary>
    public class P078DataClassificationCoreTests
    {
        static MonitoringPlan Plan(Guid guid, string name, params string[] items) => new MonitoringPlan
        {
            Guid = guid,
            Name = name,
            Database = new MonitoringPlanDatabase { Database = "db" },
            DataSources = new[] { new MonitoringPlanDataSource { Items = Array.ConvertAll(items, v => new MonitoringPlanItem { Value = v }) } }
        };

        [Fact]
        public void ChangedPlans_ChooseTheUploadMode()
        {
            var comparer = new MonitoringPlanItemsEqualityComparer(new NullLogWriter());
            var guid = Guid.NewGuid();
            var stored = new[] { Plan(guid, "Plan", @"\\srv\share") };

            Assert.Equal(DataDiscoveryUploadMode.NoNeedUpdate, comparer.Equals(stored, new[] { Plan(guid, "PLAN", @"\\srv\share") }));
            Assert.Equal(DataDiscoveryUploadMode.MonitoringPlanUpdate, comparer.Equals(stored, new[] { Plan(guid, "Renamed", @"\\srv\share") }));
            Assert.Equal(DataDiscoveryUploadMode.ForceCompleteUpdate, comparer.Equals(stored, new[] { Plan(guid, "Plan", @"\\srv\share", @"\\srv\other") }));
            Assert.Equal(DataDiscoveryUploadMode.ForceCompleteUpdate, comparer.Equals(stored, new[] { Plan(Guid.NewGuid(), "Plan", @"\\srv\share") }));
        }

        [Fact]
        public void ScanBounds_TakeLeastAndGreatestClassifiedFile_AndOutliveTheWriter()
        {
            var writer = new DataClassificationPropertiesWriter();
            var accessor = new DiscoveryScanInfoAccessor();
            var early = new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            writer.UpdateDiscoveryScan(new DataClassificationObject { PageId = 1, Type = DataObjectType.Folder, ClassifyDateTime = early.AddDays(-9) });
            writer.UpdateDiscoveryScan(new DataClassificationObject { PageId = 2, Type = DataObjectType.File, ClassifyDateTime = early.AddDays(3) });
            writer.UpdateDiscoveryScan(new DataClassificationObject { PageId = 3, Type = DataObjectType.File, ClassifyDateTime = early });
            writer.UpdateDiscoveryScan(new DataClassificationObject { PageId = 4, Type = DataObjectType.File });
            Assert.False(accessor.IsDataMatched());

            accessor.Copy(writer);
            writer.Dispose();

            Assert.True(accessor.IsDataMatched());
            Assert.Equal(3, accessor.LeastClassifiedDataObject.PageId);
            Assert.Equal(2, accessor.GreatestClassifiedDataObject.PageId);
            Assert.Equal(early.AddDays(3), accessor.GreatestClassifiedDataObject.ClassifyDateTime);
        }

        sealed class FailingReader : IDataClassificationDataReader
        {
            public void ReadClassifications(HashSet<DataClassificationObject> dcObjects) => throw new InvalidOperationException("no server");
            public void Open() { }
            public void Cancel() { }
            public void Dispose() { }
            public IEnumerable<DataClassificationClass> ReadClasses() => throw new NotSupportedException();
            public HashSet<DataClassificationObject> Read(int startingRowNumber, int rowCountPerPage, IEnumerable<DataClassificationObject> supportedSources) => throw new NotSupportedException();
            public HashSet<DataClassificationObject> Read(IEnumerable<int> idPages) => throw new NotSupportedException();
            public IEnumerable<int> ReadClassifications(DataClassificationObject dcObject) => throw new NotSupportedException();
            public IEnumerable<DataClassificationObject> ReadMissingClassificationsCache() => throw new NotSupportedException();
            public IEnumerable<DataClassificationObject> ReadMissingClassificationsCache(HashSet<DataClassificationPathCache> cacheObjects) => throw new NotSupportedException();
            public HashSet<DataClassificationObject> ReadSources() => throw new NotSupportedException();
            public bool HasNewClassifiedDataObjects(DateTime classifyDateTime, IEnumerable<DataClassificationObject> supportedSources) => throw new NotSupportedException();
            public HashSet<DataClassificationObject> ReadNewDataObjects(int startingRowNumber, int rowCountPerPage, DateTime classifyDateTime, IEnumerable<DataClassificationObject> supportedSources) => throw new NotSupportedException();
            public HashSet<DataClassificationObject> ReadDeletedDataObjects(int startingRowNumber, int rowCountPerPage, IEnumerable<DataClassificationObject> supportedSources) => throw new NotSupportedException();
            public bool HasDeletedDataObjects(IEnumerable<DataClassificationObject> supportedSources) => throw new NotSupportedException();
            public int ReadMinDataObjectIndex(IEnumerable<DataClassificationObject> supportedSources) => throw new NotSupportedException();
            public int ReadMaxDataObjectIndex(IEnumerable<DataClassificationObject> supportedSources) => throw new NotSupportedException();
        }

        [Fact]
        public void ReaderWrapper_RethrowsFailuresAsReaderException()
        {
            var reader = new DataClassificationDataReader(new FailingReader(), new DataDiscoveryConfiguration());

            var e = Assert.Throws<DataClassificationDataReaderException>(() => reader.ReadClassifications(new HashSet<DataClassificationObject>()));
            Assert.IsType<InvalidOperationException>(e.InnerException);
            Assert.Equal("no server", e.Message);
        }

        sealed class Types : DcObjectTypesQueryBuilder
        {
            public Types() : base(new[] { 1 }, new[] { 0 }) { }
            public override int ConvertRawTypeToDbRawType(int rawType) => rawType;
            public override int ConvertDbRawTypeToRawType(int dbRawType) => dbRawType;
        }

        sealed class Fields : IDataObjectsSqlDataRecordFields
        {
            public HashSet<string> SqlFields { get; } = new HashSet<string> { "PageId" };
            public string ConvertTo() => string.Join(",", SqlFields);
        }

        [Fact]
        public void PageRead_WithoutServer_FailsAsPageReaderError_NotAsTimeout()
        {
            var reader = new DataClassificationSqlDataReader(new DataDiscoveryConfiguration(), null, new Types(), null, null, new NullLogWriter(), new Fields());

            var e = Assert.Throws<DataObjectsSqlPageReaderException>(() => reader.ReadDeletedDataObjects(0, 10, new DataClassificationObject[0]));
            Assert.False(e.HasTimeoutException());
        }

        [Fact]
        public void CountByClassesDeleteQuery_ClearsTheCountTable()
        {
            var writer = new Ellavan.DDC.FileServersConfiguration.FileServersObjectsCountByClassesDataWriter(
                new Ellavan.DDC.FileServersConfiguration.FileServersDataDiscoveryTableNamesAccessor());

            Assert.Equal("DELETE FROM DataClassificationObjectsCountByClasses", writer.DeleteQuery());
        }

        [Fact]
        public void HashExpression_WrapsTheUnicodeLiteralOnce()
        {
            var pages = new[] { new DataClassificationObject { PageUrl = "a" }, new DataClassificationObject { PageUrl = "O'b" } };
            Assert.Equal("HASHBYTES('SHA2_512', N'a') + HASHBYTES('SHA2_512', N'O''b')", SqlHashConvertor.ConvertTo(pages));
        }
    }
}

using System.IO;
using System.Linq;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    public class P023StateInTimeDataProviderTests
    {
        /// <summary>
        /// Each schema table gets, in enum order, its SiT node name and the columns of the writer
        /// that fills it (the slots SchemaTables assigns).
        /// </summary>
        [Fact]
        public void SchemaTables_PairEachTableWithItsNameAndColumns()
        {
            Assert.Equal(new[] { "Objects", "PermissionAccessMask", "Schema", "PropertyValues", "SubjectsOnObjectsMap" },
                EffectivePermissionsSchemaObjectConst.SchemaObjectsTableName);

            var types = EffectivePermissionsSchemaObjectConst.SchemaObjectsTableHeader
                .Select(h => h.TableHeader.Select(c => c.Type).ToArray()).ToArray();
            Assert.Equal(new[] { DataType.Int32, DataType.String, DataType.String, DataType.Int32 }, types[(int)EffectivePermissionsSchema.Objects]);
            Assert.Equal(new[] { DataType.Int32, DataType.Int32, DataType.Int32 }, types[(int)EffectivePermissionsSchema.PermissionAccessMask]);
            Assert.Equal(new[] { DataType.Int32, DataType.Guid, DataType.String, DataType.String, DataType.Int32 }, types[(int)EffectivePermissionsSchema.Schema]);
            Assert.Equal(new[] { DataType.Int32, DataType.Int32, DataType.MVString }, types[(int)EffectivePermissionsSchema.PropertyValues]);
            Assert.Equal(new[] { DataType.Int32, DataType.Int32, DataType.Int32 }, types[(int)EffectivePermissionsSchema.SubjectsOnObjectsMap]);
        }

        /// <summary>Values with commas, quotes or nothing come back as written.</summary>
        [Fact]
        public void CsvRows_WrittenAndReadBack_KeepCommasQuotesAndEmptyFields()
        {
            string path = Path.Combine(Path.GetTempPath(), "p023-" + System.Guid.NewGuid() + ".csv");
            try
            {
                using (var writer = new CsvWriter(path))
                {
                    writer.WriteCsvRow(new[] { "1", "a,b", "say \"hi\"" });
                    writer.WriteCsvRow(new[] { "2", "", "" });
                }
                using (var reader = new CsvReader(path))
                {
                    Assert.Equal(new[] { "1", "a,b", "say \"hi\"" }, reader.ReadCsvRow());
                    Assert.Equal(new[] { "2", "", "" }, reader.ReadCsvRow());
                    Assert.Empty(reader.ReadCsvRow());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>A failure node is built and carries the failure message attribute.</summary>
        [Fact]
        public void FailureNode_IsBuiltWithItsMessage()
        {
            var create = typeof(CsvWriter).Assembly.GetType("AuditNodeHelper", true).GetMethod("CreateFailureNode");

            var node = (IACNode)create.Invoke(null, null);

            Assert.Equal("-655395563", node.GetAttributeString("-655395559"));
        }
    }
}

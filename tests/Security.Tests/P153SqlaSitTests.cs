extern alias p153;

using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using p153::Ellavan.SQLA.Sit.ObjectModel;
using Xunit;

namespace Security.Tests
{
    public class P153SqlaSitTests
    {
        // 153 is referenced under an alias: its global-namespace types (ObjectTypeNames, ...) would clash
        // with other parts' in the tests.
        // The snapshot archive's line format: what ArchiveHelper's serializers write, its reader (the
        // path ZipServerReader and ZipDatabaseReader take, opening the entry named by the serializer's
        // table) gives back, with tabs and line breaks in text, null and set fields. The zip itself is
        // native (zLibArchiver.dll) and cannot be opened here.
        [Fact]
        public void ArchiveLines_ReadBackAsWritten()
        {
            var helper = new p153::ArchiveHelper();
            var opened = new List<string>();
            Func<string[], Func<string, Stream>> entry = lines => name =>
            {
                opened.Add(name);
                return new MemoryStream(new UTF8Encoding(false).GetBytes(string.Join("\r\n", lines) + "\r\n"));
            };

            Login[] logins = helper.Read(helper.Logins, entry(new[]
            {
                helper.Logins.Serialize(new Login { MajorId = 259, Name = "DOM\\ann\tadmins", Path = ".\\Logins\\DOM\\ann\r\nadmins", Sid = "010500", IsDisabled = true, LoginType = ServerPrincipalType.WINDOWS_GROUP, Owner = 1, ParentId = new ObjectId { Id = 0, Type = ObjectType.Server } }),
                helper.Logins.Serialize(new Login { MajorId = 260, Name = "sa", LoginType = ServerPrincipalType.SQL_LOGIN }),
            })).ToArray();
            Assert.Equal(2, logins.Length);
            Assert.Equal(new object[] { 259, "DOM\\ann\tadmins", ".\\Logins\\DOM\\ann\r\nadmins", "010500", true, ServerPrincipalType.WINDOWS_GROUP, 1, ObjectType.Server },
                new object[] { logins[0].MajorId, logins[0].Name, logins[0].Path, logins[0].Sid, logins[0].IsDisabled, logins[0].LoginType, logins[0].Owner, logins[0].ParentId.Type });
            Assert.Null(logins[1].Owner);
            Assert.Null(logins[1].ParentId);
            Assert.Null(logins[1].Sid);

            User user = helper.Read(helper.Users, entry(new[] { helper.Users.Serialize(new User { MajorId = 7, DbScope = 5, Name = "ann", UserType = DbPrincipalType.WINDOWS_USER, Sid = "0105" }) })).Single();
            Assert.Equal(new object[] { 7, 5, "ann", DbPrincipalType.WINDOWS_USER, "0105" }, new object[] { user.MajorId, user.DbScope, user.Name, user.UserType, user.Sid });
            Assert.Null(user.AuthenticationType);
            Assert.Equal(new[] { helper.Logins.TableName, helper.Users.TableName }, opened);
        }

        // A data type row (sys.types' columns; the name and owner columns are hidden strings, the
        // stand-in's numbers): the type keeps its own id, and its parent is its schema.
        [Fact]
        public void DataTypeRow_IsTheTypeUnderItsSchema()
        {
            var columns = new[] { "user_type_id", "schema_id", "name", "1048352479", "1048352482", "is_user_defined", "is_assembly_type", "max_length", "is_table_type", "schema_name" };
            var row = new object[] { 257, 5, "Phone", "Phone", 1, true, false, (short)20, false, "sales" };
            var table = new System.Data.DataTable();
            for (int i = 0; i < columns.Length; i++)
                table.Columns.Add(columns[i], row[i].GetType());
            table.Rows.Add(row);
            var reader = new p153::SqlTypeReader();
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            typeof(p153::SqlTypeReader).BaseType.GetField("DbObject", flags).SetValue(reader, new Database { Name = "db1", MajorId = 7 });
            using (var rows = table.CreateDataReader())
            {
                rows.Read();
                var type = (SqlType)typeof(p153::SqlTypeReader).GetMethod("ReadObject", flags).Invoke(reader, new object[] { rows });
                Assert.Equal(new object[] { 257, "Phone", 5, ObjectType.Schema, 7 },
                    new object[] { type.MajorId, type.Name, type.ParentId.Id, type.ParentId.Type, type.ParentId.DbScope });
            }
        }
    }
}

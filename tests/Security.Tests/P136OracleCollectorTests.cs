using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    /// <summary>136 Ellavan.Cancellation, the Oracle audit-data collector.</summary>
    public class P136OracleCollectorTests : IDisposable
    {
        private static readonly Assembly Collector = Assembly.Load("Ellavan.Cancellation");
        private readonly string dir = Path.Combine(Path.GetTempPath(), "p136-" + Guid.NewGuid().ToString("N"));

        public P136OracleCollectorTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>The configuration node a parent writes, in a file, as args[0].</summary>
        private string WriteConfiguration(string wallet = null)
        {
            var node = ACNodeFactory.CreateNode("Configuration");
            node.SetAttribute("OracleInstance", "localhost:1/ORCL");
            if (wallet != null) node.SetAttribute("OracleWallet", wallet);
            foreach (var output in new[] { "OutputPath", "ErrorOutputPath", "AuditSettingsErrorsOutputPath" })
                node.SetAttribute(output, Path.Combine(dir, output + ".bin"));
            foreach (var time in new[] { "LastRecordTimeStamp", "LastUnifiedCleanupEvent", "LastOldCleanupEvent" })
                node.SetAttribute(time, 0L);
            var credentials = node.AddChild("Credentials");
            credentials.SetAttribute("User", "auditor");
            credentials.SetAttribute("Password", "secret");
            node.AddChild("CollectedActions").AddChild("SensitiveData");
            node.AddChild("UsersOmits");
            node.AddChild("DbUsersOmits");
            var path = Path.Combine(dir, "config.bin");
            using (var serializer = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Binary))
                File.WriteAllBytes(path, serializer.Serialize(node, NodeSerializationOpts.None, true).GetData());
            return path;
        }

        private static int RunMain(string configPath) =>
            (int)Collector.GetType("Ellavan.Cancellation.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { configPath } });

        private string ErrorMessage()
        {
            using (var deserializer = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Binary))
                return deserializer.DeserializeNode(File.ReadAllBytes(Path.Combine(dir, "ErrorOutputPath.bin")), NodeDeSerializationOpts.None)
                    .GetAttributeString("ErrorMsg");
        }

        [Fact]
        public void UnreachableOracle_ExitsWithErrorCodeAndWritesErrorFile()
        {
            Assert.Equal(31415, RunMain(WriteConfiguration()));
            Assert.Contains("ORA-12541", ErrorMessage());
            Assert.False(File.Exists(Path.Combine(dir, "OutputPath.bin")));
        }

        [Fact]
        public void WalletConnection_IsRejectedBeforeConnecting()
        {
            Assert.Equal(31415, RunMain(WriteConfiguration(wallet: "/etc/oracle/wallet")));
            Assert.StartsWith("Oracle wallet connection cannot be used", ErrorMessage());
        }

        private static object New(string type, params object[] args) =>
            Activator.CreateInstance(Collector.GetType(type, true), BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, args, null);

        [Fact]
        public void FailedDropTableRow_BecomesFailedRemoveRecordOfTheTable()
        {
            var values = new Dictionary<string, object>
            {
                ["AUDIT$TYPE"] = 1, ["ACTION#"] = 12, ["RETURNCODE"] = 1031, ["OBJ$SCHEMA"] = "SCOTT", ["OBJ$NAME"] = "EMP",
                ["OS$USERID"] = "\\CORP\\jdoe", ["USERHOST"] = "ws01", ["USERID"] = "SCOTT", ["SQLTEXT"] = "DROP TABLE EMP",
                ["TIMESTAMP#"] = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), ["SES#"] = 7L,
            };
            foreach (var column in new[] { "AUDIT$SOURCE", "CLIENTSCN", "DBID", "AUDIT$UNIFIED_POLICIES", "UNIFIED_AUDIT$FGA_POLICY_NAME",
                         "PROXY_SESSIONID", "CLIENT_PROGRAM_NAME", "CLIENT_ID", "DBHOSTNAME", "PRIV$USED", "SYSTEM_PRIVILEGES", "OBJPRIV$USER", "COMMENT$TEXT" })
                values[column] = string.Empty;
            var names = values.Keys.ToList();
            var row = New("Ellavan.Cancellation.Oracle.TableRow", values.Values.ToList(), names.ToDictionary(n => n, n => names.IndexOf(n)));
            var wrapper = New("Ellavan.Cancellation.Oracle.Wrappers.AuditTableRowWrapper", row);

            var auditObjects = Array.CreateInstance(Collector.GetType("Ellavan.Cancellation.Oracle.Knowledge.OracleAuditObject", true), 1);
            auditObjects.SetValue(New("Ellavan.Cancellation.Oracle.Knowledge.TablesAuditObject", "ORCL", string.Empty, false), 0);
            var director = New("Ellavan.Cancellation.ActivityRecords.ActivityRecordDirector", "ORCL", auditObjects);
            object record = director.GetType().GetMethod("CreateRecord", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(director, new[] { wrapper });

            Func<string, object> get = name => record.GetType().GetProperty(name).GetValue(record);
            Assert.Equal("FailedRemove", get("ActionType").ToString());
            Assert.Equal("Table", get("ObjectType").ToString());
            Assert.Equal("SCOTT.EMP", get("ObjectPath"));
            Assert.Equal("CORP\\jdoe", get("ChangeOwner"));
            Assert.Equal("DROP TABLE EMP", ((IDictionary<string, string>)get("PropertiesAsDetails"))["SQL Text"]);
        }

        [Fact]
        public void SensitiveObjectWithNoActionsAfterAnotherCategory_AddsNoDanglingOr()
        {
            var visitor = New("Ellavan.Cancellation.Oracle.Visitors.QueryRestrictionsVisitor");
            var tables = New("Ellavan.Cancellation.Oracle.Knowledge.TablesAuditObject", "ORCL", string.Empty, false);
            var noActions = New("Ellavan.Cancellation.Oracle.Builders.SensitiveDataObject", "SCOTT", "EMP", false, false, false, false);
            var sensitive = New("Ellavan.Cancellation.Oracle.Knowledge.SensitiveAuditObject", "ORCL", string.Empty, false, noActions,
                Enum.ToObject(Collector.GetType("Ellavan.Cancellation.Oracle.Enums.AuditTypes", true), 1));
            foreach (var auditObject in new[] { tables, sensitive })
                auditObject.GetType().GetMethod("AcceptVisitor", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(auditObject, new[] { visitor });

            var restrictions = (string)visitor.GetType().GetMethod("GetResultRestrictions", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(visitor, null);
            Assert.Equal("(ACTION# IN (1, 15, 12, 85, 200))", restrictions);
        }
    }
}

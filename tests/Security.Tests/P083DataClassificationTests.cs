using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ellavan.AuditCore;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Common;
using Ellavan.DataClassification.Interfaces;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The data-classification base parts: 083's settings and status model, 077's readers of the
    /// settings files and of the configuration store, and 072's SmartNotificationManager on them.
    /// The service's own reader classes (080/085…) are not in the build; the test classes below
    /// derive from 077's abstract readers the way they do.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P083DataClassificationTests : AuditCoreTestBase
    {
        static readonly Guid FileServers = new Guid("11111111-2222-3333-4444-555555555555");
        readonly string _folder;

        public P083DataClassificationTests()
        {
            _folder = Path.Combine(DataFolder, "ddc");
            Directory.CreateDirectory(_folder);
        }

        sealed class StatusReader : DataClassificationStatusReader
        {
            public StatusReader() : base("Status.xml", "<DataClassificationStatus><LastScanStatus /></DataClassificationStatus>", new NullLogWriter()) { }
        }

        sealed class CoreReader : DataDiscoveryCoreSettingsFileReader
        {
            public CoreReader(IRecordNamesMappingSettingsReader mapping)
                : base(mapping, "Core.xml", "<DDCCoreSettings><FileVersion>1.2</FileVersion></DDCCoreSettings>", new NullLogWriter()) { }
        }

        sealed class Mapping : IRecordNamesMappingSettingsReader
        {
            public RecordNamesMapping Value = new RecordNamesMapping();
            public bool TryReadRecordNamesMappingSettings(out RecordNamesMapping value) { value = Value; return true; }
        }

        sealed class ItemTypes : DdcSupportedMonitoringPlanItemTypes
        {
            public ItemTypes() : base(new System.Collections.Generic.Dictionary<string, int> { { "FileShareSD", 1 } }) { }
        }

        [Fact]
        public void Status_WrittenAndReadBack_KeepsLastScanTimeAsUtcText()
        {
            var reader = new StatusReader();
            Assert.False(LastScanStatus.HasStatus(((IDataClassificationStatusReader)reader).Read(_folder).LastScanStatus));

            var scanned = new DateTime(2021, 3, 4, 5, 6, 7, 890, DateTimeKind.Local);
            var status = new DataClassificationStatus();
            status.LastScanStatus.DataObjectId = 42;
            status.LastScanStatus.ClassifyDateTime = scanned;
            ((IDataClassificationStatusWriter)reader).Write(_folder, status);

            var text = XDocument.Load(Path.Combine(_folder, "Status.xml")).Descendants("ClassifyDateTime").Single().Value;
            Assert.StartsWith(scanned.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"), text);
            var back = ((IDataClassificationStatusReader)reader).Read(_folder).LastScanStatus;
            Assert.Equal(42, back.DataObjectId);
            Assert.Equal(scanned, back.ClassifyDateTime);
            Assert.False(LastScanStatus.HasEndDateTimeOfUploadData(back));
        }

        [Fact]
        public void CoreSettings_FromFile_KeepDefaultsReadSecondsAndTakeStoreMapping()
        {
            File.WriteAllText(Path.Combine(_folder, "Core.xml"),
                "<DDCCoreSettings><MatchingSettings><DataSettingsReadInterval>60</DataSettingsReadInterval></MatchingSettings></DDCCoreSettings>");
            var mapping = new Mapping();

            var core = ((IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration>)new CoreReader(mapping)).Read(_folder);

            Assert.Equal(TimeSpan.FromMinutes(1), core.MatchingSettings.DataSettingsReadInterval);
            Assert.Equal(TimeSpan.FromDays(7), core.MatchingSettings.ForceUploadDataInterval);
            Assert.Same(mapping.Value, core.MatchingSettings.RecordNamesMapping);
            Assert.Equal(new Version(1, 2), new DataDiscoveryCoreConfigurationVersion().ReadFileVersion(new CoreReader(mapping)));
        }

        [Fact]
        public void Settings_FromStore_FitPlansToTheServiceAndTakeCoreTimeouts()
        {
            var server = ConfigServerFactory.GetInstance();
            var plans = Connection(ConfigStorePaths.MonitoringPlansNodePath, "auditor-sql");
            var plan = ACNodeFactory.CreateNode(Guid.NewGuid().ToString());
            plan.SetAttribute("Name", "Plan A");
            var reporting = ACNodeFactory.CreateNode("ReportingSettings");
            reporting.SetAttribute("Database", "AuditDb");
            plan.AddChild(reporting);
            var systems = ACNodeFactory.CreateNode("AuditedSystems");
            foreach (var type in new[] { FileServers, Guid.NewGuid() })
            {
                var system = ACNodeFactory.CreateNode(type.ToString());
                system.SetAttribute("Enabled", true);
                var items = ACNodeFactory.CreateNode("ScopeItems");
                foreach (var itemType in new[] { "FileShareSD", "EMC_ISILON" })
                {
                    var item = ACNodeFactory.CreateNode(itemType, itemType);
                    item.SetAttribute("ScopeItemValue", @"\\srv\" + itemType);
                    items.AddChild(item);
                }
                system.AddChild(items);
                systems.AddChild(system);
            }
            plan.AddChild(systems);
            plans.AddChild(plan);
            server.Store(plans, EnumStoreMode.CreateAll);
            server.Store(Connection(ConfigStorePaths.DdcSqlSettingsNodePath, "ddc-sql"), EnumStoreMode.CreateAll);
            var meta = ACNodeFactory.CreateNode(ConfigStorePaths.DdcMetaReportingSettingsNodePath);
            meta.SetAttribute("DatabaseVersion", "10.2");
            server.Store(meta, EnumStoreMode.CreateAll);
            File.WriteAllText(Path.Combine(_folder, "Core.xml"),
                "<DDCCoreSettings><MatchingSettings><EllavanAuditorConnectionTimeout>15</EllavanAuditorConnectionTimeout></MatchingSettings></DDCCoreSettings>");

            var reader = new DataClassificationSettingsReader(new CoreReader(new Mapping()), FileServers, new ItemTypes(), new NullLogWriter());
            Assert.True(reader.TryRead(out var settings, _folder));

            var user = settings.UserConfiguration;
            Assert.Equal("ddc-sql", user.DataClassificationSettings.Connection.SqlServer);
            Assert.Equal(15, user.EllavanAuditorSettings.Connection.ConnectTimeout);
            Assert.Equal(new Version(10, 2, 0), user.DdcMetaInformationSettings.DatabaseVersion);
            var read = user.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans.Single();
            Assert.Equal("auditor-sql", read.Database.SqlServer);
            Assert.Equal("AuditDb", read.Database.Database);
            var sources = read.DataSources.ToList();
            Assert.True(sources.Single(s => s.Type == FileServers).Enabled);
            Assert.False(sources.Single(s => s.Type != FileServers).Enabled);
            Assert.Equal(@"\\srv\FileShareSD", sources.Single(s => s.Type == FileServers).Items.Single().Value);
        }

        static IACNode Connection(string path, string sqlServer)
        {
            var node = ACNodeFactory.CreateNode(path);
            node.SetAttribute("SqlServer", sqlServer);
            node.SetAttribute("WindowsAuthentication", true);
            node.SetAttribute("UserName", "");
            node.SetAttribute("Password", "");
            node.SetAttribute("Database", "");
            return node;
        }

    }
}

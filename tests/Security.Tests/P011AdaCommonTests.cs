using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;
using LogonSessionManagement;
using LogonSessionManagement.Interfaces.LogonSession;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 011 Ellavan.ADA.Common: the collectors' command line
    /// (&lt;container&gt; &lt;auditSystem&gt; [&lt;item&gt; [name] ... &lt;statusFile&gt;] [daily|forced] [incrementalUpdate])
    /// and the SQLite logon session store the event collection keeps.
    /// </summary>
    public class P011AdaCommonTests : IDisposable
    {
        private static readonly string Container = "0f8fad5b-d9cb-469f-a165-70867728950e";
        private static readonly string AuditSystem = "7c9e6679-7425-40de-944b-e07fc1f90ae7";
        private static readonly string Item = "e4eaaaf2-d142-11e1-b3e4-080027620cdd";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "P011-" + Guid.NewGuid().ToString("N"));

        public P011AdaCommonTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        // A scope item's health event logger, over the event sources of 011's ADCR_RESOURCES table.
        [Fact]
        public void EventLoggerFactory_GivesAScopeItemItsHealthEventLogger()
        {
            Assert.NotNull(Ellavan.ADA.Common.EventLogging.EllavanEventLoggerFactory.GetEllavanEventLogger("corp.local", Ellavan.ADA.Common.Logging.ChangeProviderType.GroupPolicy));
        }

        // A domain controller whose analysis fails gets an error record with the text 011's EllavanLoggingRecords quotes for it.
        [Fact]
        public void DomainControllerAnalysis_ThatFails_RecordsTheErrorsText()
        {
            var dc = new Ellavan.ADA.Common.Audit.DomainControllerInfo { Name = "dc01.corp.local", DomainName = "corp.local", DomainDN = "DC=corp,DC=local" };
            var auditor = Activator.CreateInstance(typeof(AdArgumentsParser).Assembly.GetType("DomainControllerAuditor", true), dc, "Default Domain Policy", Guid.Empty.ToString(), false);

            var data = (Ellavan.ADA.Common.Audit.DomainControllerAuditData)auditor.GetType().GetMethod("AnalyzeDomainController").Invoke(auditor, null);

            Assert.StartsWith("Object name=GPMC index=dc01.corp.local type=Warning status=ERROR", Assert.Single(data.Errors).Message);
        }

        // Every item run's loggers and settings lie in its scope folder, which the map in the settings folder names.
        [Fact]
        public void SettingsPath_OfAScopeItem_IsItsScopeFolderUnderTheDataPath()
        {
            string path = Ellavan.ADA.Common.Repository.RepositoryHelper.ConstructSettingsPath(dir, "corp.local", new Guid(Item));

            Assert.Equal(dir, Path.GetDirectoryName(path));
        }

        // An item run's real-time settings file (011's TempFile, binary): the first load writes the defaults, a save is read back.
        [Fact]
        public void CollectorSettings_SavedInTheRealTimeFolder_AreReadBack()
        {
            var manager = new Ellavan.ADA.Common.Settings.CollectorSettingsManager(dir);
            var settings = manager.LoadCollectorSettings();
            settings.TimeOfSnapshot = new DateTime(2026, 1, 5);
            manager.SaveCollectorSettings(settings);

            Assert.Equal(new DateTime(2026, 1, 5), new Ellavan.ADA.Common.Settings.CollectorSettingsManager(dir).LoadCollectorSettings().TimeOfSnapshot);
        }

        // A scope item's own collector settings lie in a folder of their own, read by that item alone; an item with none
        // gets the common defaults, saved in the common settings folder (011's path texts).
        [Fact]
        public void CollectorSettings_OfTwoScopeItems_LieInFoldersOfTheirOwn()
        {
            new Ellavan.ADA.Common.Settings.EventCollectorSettingsManager(dir, "corp.local").GetSettings();
            string common = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Single();
            string own = Path.Combine(dir, "CollectorSettings", "corp.local", "Settings", "EventCollector");
            Directory.CreateDirectory(Path.GetDirectoryName(own));
            File.Move(common, own);

            new Ellavan.ADA.Common.Settings.EventCollectorSettingsManager(dir, "corp.local").GetSettings();
            Assert.False(File.Exists(common));
            new Ellavan.ADA.Common.Settings.EventCollectorSettingsManager(dir, "other.local").GetSettings();
            Assert.True(File.Exists(common));
        }

        // The logon import of a domain with no logon files (and no root domain to be had) traces its steps and records no failure.
        [Fact]
        public void LogonImport_OfADomainWithNoFiles_RecordsNoFailure()
        {
            var logger = new MemoryLogger();
            new Ellavan.ADA.Common.EventCollector.EventLogLogonProcessor(dir, "corp.local", logger).Process();
            Assert.Empty(logger.GetRecords());
        }

        // The event collection of a scope item keeps its statistics in the item's real-time folder of the short-term archive.
        [Fact]
        public void EventCollection_UsesTheScopeItemsRealTimeFolder()
        {
            var collector = new Ellavan.ADA.Common.EventCollector.EventLogCollector(new Guid(Item), "corp.local", null, dir, null, new MemoryLogger(), null);
            collector.StartCollectEvents();
            collector.Wait();
            Assert.True(Directory.Exists(Path.Combine(Ellavan.ADA.Common.Repository.RepositoryHelper.ConstructSettingsPath(dir, "corp.local", new Guid(Item)), "RealTime")));
        }

        // The domain's and the root domain's collection statistics of one scope item (014's analyzer keeps both) lie in files of their own.
        [Fact]
        public void EventStatistics_OfTheDomainAndOfTheRootDomain_AreBothReadBack()
        {
            var repository = Ellavan.ADA.Common.Repository.RepositoryFactory.CreateRepository(dir, "corp.local", new Guid(Item));
            using (var domain = new Ellavan.ADA.Common.EventCollector.EventCollectionStatisticManagerFactory(new Guid(Item), repository).CreateStatisticManager())
            using (var root = new Ellavan.ADA.Common.EventCollector.EventCollectionStatisticManagerRootFactory(new Guid(Item), repository).CreateStatisticManager())
            {
                domain.UpdateTryTime("dc01.corp.local", DateTime.UtcNow);
                root.UpdateTryTime("dc01.root.local", DateTime.UtcNow);

                Assert.Equal("dc01.corp.local", Assert.Single(domain.Load()).Key);
                Assert.Equal("dc01.root.local", Assert.Single(root.Load()).Key);
            }
        }

        // A scope's service records file is read back by its next logger, which holds back a repeat inside the hour.
        [Fact]
        public void ServiceRecordsFile_IsReadBack_AndARepeatIsHeldBack()
        {
            string file = Path.Combine(dir, "ServiceMessages_active.log");
            ModuleLoggerFactory.CreateLogger(file, new MemoryLogger()).LogRecord(new ServiceRecord("failed", "corp.local", Status.Error, "Common"));
            var parent = new MemoryLogger();
            ModuleLoggerFactory.CreateLogger(file, parent).LogRecord(new ServiceRecord("failed", "corp.local", Status.Error, "Common"));
            Assert.Empty(parent.GetRecords());
        }

        [Fact]
        public void CollectorArguments_ReadItemNameStatusFileAndFlags()
        {
            AdArguments ad;
            Assert.True(AdArgumentsParser.TryParse(new[] { Container, AuditSystem, Item, "DC01", "status.xml", "daily", "incrementalUpdate" }, out ad));
            Assert.Equal(new Guid(Container), ad.ContainerId);
            Assert.Equal(new Guid(AuditSystem), ad.AuditSystemId);
            Assert.Equal(new Guid(Item), ad.ScopeItemId);
            Assert.Equal("DC01", ad.ScopeItemName);
            Assert.Equal(DataCollectionType.Daily, ad.DataCollectionType);
            Assert.True(ad.IncrementalUpdateRequired);

            AnalyzerArguments analyzer;
            Assert.True(AnalyzerArgumentsParser.TryParse(new[] { Container, AuditSystem, Item, "DC01", "status.xml" }, out analyzer));
            Assert.Equal("DC01", analyzer.ScopeItemName);
            Assert.Equal("status.xml", analyzer.ErrorFileName);
            Assert.Equal(DataCollectionType.RealTime, analyzer.DataCollectionType);

            // Without a scope item the container runs whole and the flags stay in the additional arguments.
            Assert.True(AnalyzerArgumentsParser.TryParse(new[] { Container, AuditSystem, "forced" }, out analyzer));
            Assert.Equal(Guid.Empty, analyzer.ScopeItemId);
            Assert.Null(analyzer.ErrorFileName);
            Assert.Equal(DataCollectionType.Forced, analyzer.DataCollectionType);
            Assert.Equal(new[] { "forced" }, analyzer.AdditionalArguments);
        }

        [Fact]
        public void CollectorArguments_RejectMissingOrMalformedIds_AndKnowTheServiceModes()
        {
            AnalyzerArguments analyzer;
            Assert.False(AnalyzerArgumentsParser.TryParse(new[] { Container }, out analyzer));
            Assert.False(AnalyzerArgumentsParser.TryParse(new[] { Container, "not-a-guid" }, out analyzer));
            Assert.Null(analyzer);

            AdArguments ad;
            Assert.False(AdArgumentsParser.TryParse(new[] { "not-a-guid", AuditSystem }, out ad));
            Assert.True(AdArgumentsParser.TryParse(new[] { "/removeService" }, out ad));
            Assert.True(ad.IsRemoveServiceMode);
            Assert.True(AdArgumentsParser.TryParse(new[] { "/audit" }, out ad));
            Assert.True(ad.IsAuditMode);
        }

        [Fact]
        public void LogonSessionStore_KeepsCommittedFiles_AndFindsSessionsOpenAtTheTime()
        {
            string events = Path.Combine(dir, "DC01.evt");
            File.WriteAllText(events, "x");
            using (var storage = new LogonSessionStorage(dir))
            {
                using (var session = storage.OpenProcessingContext("DC01"))
                {
                    Assert.Throws<FileNotFoundException>(() => session.RegisterFile(Path.Combine(dir, "missing.evt")));
                    session.RegisterFile(events);
                    session.Commit();
                }
            }

            string db = Path.Combine(dir, "LogonSessions.db");
            using (var connection = new SQLiteConnection("Data Source=" + db))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT Context, FileName FROM Files";
                    using (var reader = cmd.ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        Assert.Equal("DC01", reader.GetString(0));
                        Assert.Equal(events, reader.GetString(1));
                        Assert.False(reader.Read());
                    }
                    // One session closed before noon, one still open since the morning.
                    cmd.CommandText = "INSERT INTO Sessions (Computer, UserName, UserDomain, LogonID, SessionType, StartDate, EndDate, FromAddress) VALUES " +
                        "('WS1', 'bob', 'CORP', 1, " + (int)SessionType.Interactive + ", '2026-01-05 08:00:00.000', '2026-01-05 09:00:00.000', '10.0.0.1'), " +
                        "('WS1', 'bob', 'CORP', 2, " + (int)SessionType.Interactive + ", '2026-01-05 10:00:00.000', NULL, '10.0.0.2')";
                    cmd.ExecuteNonQuery();
                }
            }

            using (var storage = new LogonSessionStorage(dir))
            {
                var noon = new DateTime(2026, 1, 5, 12, 0, 0);
                var found = storage.GetSessions(new SessionQuery(noon) { UserName = "BOB", Computer = "ws1" }).ToList();
                Assert.Equal(new[] { "10.0.0.2" }, found.Select(s => s.From.FromAddress));
                Assert.Null(found[0].SessionEndDate);
                Assert.Empty(storage.GetSessions(new SessionQuery(noon) { UserName = "alice" }));
            }
        }

        // An alert dump line keeps a value that it escapes (a colon) as it was.
        [Fact]
        public void AlertDumpLine_OfAValueWithAColon_ReadsBackAsItWas()
        {
            var context = new Ellavan.ADA.Common.Snapshot.ObjectPropertiesContext(new Guid(Item));
            context.UpdatePropertyValue("description", "Site: Berlin");

            string line = Ellavan.ADA.Common.Snapshot.AlertDumpStringConvertor.ConvertToAlertDumpString(context);

            Assert.Equal("Site: Berlin", Ellavan.ADA.Common.Snapshot.AlertDumpStringConvertor.ParseProperties(line).Single(p => p.Key == "description").Value);
        }

        // The SID rewriting gives a descriptor's ACEs and parts back whole (read by the password-cannot-change property).
        [Fact]
        public void SddlParser_KeepsEveryAceAndPartOfAnOrdinaryDescriptor()
        {
            string sddl = "O:BAG:BAD:(A;;RP;;;AU)(OD;;CR;ab721a53-1e2f-11d0-9819-00aa0040529b;;WD)";
            var parser = new Ellavan.ADA.Common.Security.SddlParser(
                new Ellavan.ADA.Common.Security.RootDomainSidAliasResolver(new System.Security.Principal.SecurityIdentifier("S-1-5-21-1-2-3")));

            Assert.Equal(sddl, parser.ReplaceSidStrings(sddl));
        }

        // An Exchange admin audit event on an object of the filtered domain passes the domain filter.
        [Fact]
        public void CmdletDomainFilter_KeepsAnEventOnAnObjectOfItsDomain()
        {
            var filter = new Ellavan.ADA.Common.Exchange2010.CmdletDomainFilter("corp.local");

            Assert.True(filter.Predicate(new Ellavan.ADA.Common.Exchange2010.AALResult._Event { ObjectModified = "corp.local/Users/John Smith" }));
            Assert.False(filter.Predicate(new Ellavan.ADA.Common.Exchange2010.AALResult._Event { ObjectModified = "other.local/Users/John Smith" }));
        }

        // A Registry.pol file that is opened and saved again keeps its bytes: a string value gets no second terminator.
        [Fact]
        public void PolFile_OpenedAndSavedAgain_KeepsItsStringValues()
        {
            string path = Path.Combine(dir, "Registry.pol");
            var first = new Ellavan.ADA.Common.Audit.PolFileManager();
            first.OpenPolFile(path, Ellavan.ADA.Common.Audit.PolType.Computer);
            byte[] text = System.Text.Encoding.Unicode.GetBytes("abc");
            first.Set(new Ellavan.ADA.Common.Audit.PolValue { m_Key = @"Software\Policies\Test", m_Value = "Name", m_KeyType = Ellavan.ADA.Common.Audit.KeyType.REG_SZ, m_DataSize = text.Length, m_Data = text }, Ellavan.ADA.Common.Audit.PolType.Computer);
            first.SavePolFile(Ellavan.ADA.Common.Audit.PolType.Computer);
            byte[] saved = File.ReadAllBytes(path);

            var second = new Ellavan.ADA.Common.Audit.PolFileManager();
            second.OpenPolFile(path, Ellavan.ADA.Common.Audit.PolType.Computer);
            second.SavePolFile(Ellavan.ADA.Common.Audit.PolType.Computer);

            Assert.Equal(saved, File.ReadAllBytes(path));
        }

        // A modified object's locations are merged per key; each detail keeps its own.
        [Fact]
        public void WhereMerge_LeavesTheFirstDetailsLocationsAsTheyWere()
        {
            var first = new ADChangeDetails();
            first.hWhereChanged["CORP\\bob"] = new System.Collections.Generic.List<string> { "DC01" };
            var second = new ADChangeDetails();
            second.hWhereChanged["CORP\\bob"] = new System.Collections.Generic.List<string> { "DC02" };
            var change = new ADChangeElem { ctChangeType = Ellavan.ADA.AuditDataModel.ChangeType.Modified };
            change.arrDetails.Add(first);
            change.arrDetails.Add(second);

            change.FillWhereHashtables();

            Assert.Equal(new[] { "DC01", "DC02" }, (System.Collections.Generic.List<string>)change.hWhereChanged["CORP\\bob"]);
            Assert.Equal(new[] { "DC01" }, (System.Collections.Generic.List<string>)first.hWhereChanged["CORP\\bob"]);
        }

        // A multi-value item holding an escaped delimiter stays one item in the diff.
        [Fact]
        public void MultiValueDiff_KeepsAnItemWithAnEscapedDelimiterWhole()
        {
            string removed = null, added = null;
            Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.MultiValue.ProcessMultiValue("Berlin^003b Mitte;HQ", "HQ", ref removed, ref added, ";");

            Assert.Equal("Berlin; Mitte", removed);
            Assert.Equal(string.Empty, added);
        }

        // The audit-log errors that the filter excludes are not written.
        [Fact]
        public void AuditLogErrors_ThatTheFilterExcludes_AreNotLogged()
        {
            var logger = new MemoryLogger();
            new Ellavan.ADA.Common.ErrorHandlers.AalErrorsLoggerAdapter("corp.local", logger, new ExcludeAll()).LogError("Search-AdminAuditLog failed");

            Assert.Empty(logger.GetRecords());
        }

        // Event file names are grouped by their domain controller; a name that does not parse is left out.
        [Fact]
        public void SeparateEventFiles_LeavesOutANameThatDoesNotParse()
        {
            var groups = Ellavan.ADA.Common.EventFileEngine.AdevtFileManager.SeparateEventFiles(
                new[] { "corp.dcone.00000001_5e0be100-00000010_5e0be200.adevt", "notes.adevt" });

            var group = Assert.Single(groups);
            Assert.Equal("dcone", group.serverName);
            Assert.Single(group.files);
        }

        // A canonical name that converts to an object path is resolved; a name it leaves as it was is not.
        [Fact]
        public void CanonicalNameResolver_ReportsAConvertedPathAsResolved()
        {
            var resolver = new Ellavan.ADA.Common.Exchange2010.cnNamePathResolver();

            Assert.True(resolver.TryResolvePath(new Ellavan.ADA.Common.Exchange2010.AALResult._Event { ObjectModified = "corp.local/Users/John" }, out string path));
            Assert.NotEqual("corp.local/Users/John", path);
            Assert.False(resolver.TryResolvePath(new Ellavan.ADA.Common.Exchange2010.AALResult._Event { ObjectModified = "John" }, out path));
        }

        // Each value of a multi-valued binary property of a search result is formatted, octet and SID alike.
        [Fact]
        public void SearchResultBinaryValues_AreEachFormatted()
        {
            var collection = (System.DirectoryServices.ResultPropertyValueCollection)Activator.CreateInstance(typeof(System.DirectoryServices.ResultPropertyValueCollection), true);
            typeof(System.DirectoryServices.ResultPropertyValueCollection).GetMethod("AddRange", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(collection, new object[] { new object[] { new byte[] { 1, 1, 0, 0, 0, 0, 0, 5, 18, 0, 0, 0 }, new byte[] { 1, 1, 0, 0, 0, 0, 0, 5, 19, 0, 0, 0 } } });
            var format = typeof(AD_Utils).Assembly.GetType("LdapValueFormatter", true).GetMethod("FormatPropertyValues");
            Func<Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.LDAPPropertyTypes, string> read = type => (string)format.Invoke(null, new object[] { collection, "values", type });

            string sids = read(Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.LDAPPropertyTypes.Sid);
            Assert.Contains("S-1-5-18", sids);
            Assert.Contains("S-1-5-19", sids);
            string octets = read(Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.LDAPPropertyTypes.Octet);
            Assert.Contains("010100000000000512000000", octets);
            Assert.Contains("010100000000000513000000", octets);
        }

        private sealed class ExcludeAll : IErrorFilter<string>
        {
            public bool FilterError(string error)
            {
                return true;
            }
        }
    }
}

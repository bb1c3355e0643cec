using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.Database;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services.IO;
using Xunit;

namespace Security.Tests
{
    public class P029AuditingServicesTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "P029-" + Guid.NewGuid().ToString("N"));

        public P029AuditingServicesTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        private sealed class CountingNotifier : IMessageThrottlingNotifier
        {
            public bool Succeeds = true;
            public int Calls;

            public bool TryNotify(ServiceRecord record)
            {
                Calls++;
                return Succeeds;
            }
        }

        [Fact]
        public void TracePath_IsRootedAtTheWorkingFolderWithThePlanAndItemFoldersBelow()
        {
            var path = TraceFilePropertiesHelper.GetTracePath("Logs/x/../Trace", Guid.NewGuid(), "Plan/1", Guid.NewGuid(), "corp.local");

            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "Logs", "Trace", "Plan_1", "corp.local"), path);
        }

        [Fact]
        public void MessageThrottling_NotifiesOncePerIntervalAndRetriesAfterAFailedNotification()
        {
            var notifier = new CountingNotifier { Succeeds = false };
            var throttling = new MessageThrottling(dir, Guid.NewGuid(), notifier);
            var record = new ServiceRecord("throttled", "tenant", Status.Warning, "source");

            throttling.ProcessEvent(record);
            notifier.Succeeds = true;
            throttling.ProcessEvent(record);
            throttling.ProcessEvent(record);

            Assert.Equal(2, notifier.Calls);
            Assert.True(File.Exists(Path.Combine(dir, "EllavanMessageThrottlingNotificationStorage.xml")));
        }

        [Fact]
        public void SettingsFileBackupStorage_LoadsTheBackupWhenTheSavedFileIsDamaged()
        {
            var storage = new SynchronizedSettingsFileStorage<MessageThrottlingNotificationSettings>(
                new SettingsFileBackupStorage<MessageThrottlingNotificationSettings>(), "P029-" + Guid.NewGuid());
            var path = Path.Combine(dir, "settings.xml");

            storage.Save(path, new MessageThrottlingNotificationSettings { NotificationIntervalInDays = 7 });
            File.WriteAllText(path, "<not xml");

            Assert.True(storage.TryLoad(path, out var loaded));
            Assert.Equal(7, loaded.NotificationIntervalInDays);
        }

        [Fact]
        public void FilteredProcessor_PassesOnlyTheFirstItemOfEachKey()
        {
            var grabber = new PropertyGrabber<string, string>(s => s);
            var processor = new FilteredProcessor<string>(new UniqueFilter<string, char>(s => s[0]), grabber);

            var results = new[] { "a1", "a2", "b1" }.Select(processor.Process).ToList();

            Assert.Equal(new[] { true, false, true }, results);
            Assert.Equal(new[] { "a1", "b1" }, grabber.GetProperties());
        }

        private sealed class Failing : Processor<int>
        {
            protected override bool ProcessCore(int item) => false;
        }

        [Fact]
        public void CompositeProcessor_RunsEveryProcessorAndFailsWhenOneFails()
        {
            var before = new PropertyGrabber<int, int>(i => i);
            var after = new PropertyGrabber<int, int>(i => i);
            Assert.False(new CompositeProcessor<int>(before, new Failing(), after).Process(5));
            Assert.Equal(new[] { 5 }, after.GetProperties());
        }

        [Fact]
        public void FilePocket_CommittedItemsReadBackAndReleaseDeletesThePocket()
        {
            var path = Path.Combine(dir, "pocket", "changes.pck");
            var writer = new FilePocketWriter<string>(path);
            writer.Append("first");
            writer.Append("second");
            writer.Commit();

            var reader = new FilePocketReader<string>(path);
            Assert.Equal(new[] { "first", "second" }, reader.Load().ToList());

            reader.Release();
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void FilePocketWriter_RollbackLeavesNoPocket()
        {
            var path = Path.Combine(dir, "rolled.pck");
            var writer = new FilePocketWriter<string>(path);
            writer.Append("lost");
            writer.Rollback();
            writer.Dispose();

            Assert.False(File.Exists(path));
        }

        [Fact]
        public void MapedDumpTransactionalWriter_CommitPublishesDataWithAnIndexThatFindsEachKey()
        {
            var dataPath = Path.Combine(dir, "dump", "users.dat");
            var serializer = new BinarySerializer<string>();
            var map = new DefaultBinaryMapStorage<string>(dataPath, "map");
            using (var writer = new MapedDumpTransactionalWriter<string, string>(dataPath, serializer, s => s.Split(':')[0], map))
            {
                writer.Append(new[] { "alice:1", "bob:1", "alice:2" });
                writer.Commit();
            }

            var dataMap = new FileDataMapCreator<string, string>(s => s.Split(':')[0], map, map, dataPath, serializer).GetCurrentDataMap();
            using (dataMap)
            {
                Assert.True(dataMap.TryGetData("alice", out IEnumerable<string> alice));
                Assert.Equal(new[] { "alice:1", "alice:2" }, alice.ToList());
                Assert.False(dataMap.TryGetData("carol", out IEnumerable<string> _));
            }
        }

        [Fact]
        public void FileDatabase_IndexFindsAppendedRecordsAndSurvivesReopening()
        {
            var path = Path.Combine(dir, "db.dat");
            using (var db = new FileDatabase<string>(path, new BinarySerializer<string>()))
            {
                db.Schema.CreateIndex("Name", s => s.Split(':')[0]);
                db.Append("alice:1");
                db.Append("bob:1");
                Assert.Equal(1, db.Schema.GetIndex("name").ItemsCount("bob"));
            }

            using (var db = new FileDatabase<string>(path, new BinarySerializer<string>()))
            {
                db.Schema.CreateIndex("Name", s => s.Split(':')[0]);
                Assert.True(db.Schema.GetIndex("Name").TryGetFirst("alice", out var alice));
                Assert.Equal("alice:1", alice);
                Assert.Equal(new[] { "alice:1", "bob:1" }, db.ToList());
            }
        }

        [Fact]
        public void FileDatabase_UpdateMovesTheRecordOutOfItsOldValueKey()
        {
            using (var db = new FileDatabase<string[]>(Path.Combine(dir, "upd.dat"), new BinarySerializer<string[]>()))
            {
                db.Schema.CreateIndex("Name", s => s[0]);
                db.Schema.CreateIndex("Value", s => s[1]);
                db.Append(new[] { "alice", "1" });
                db.Update("Name", "alice", "2", (s, v) => s[1] = v, "Value");
                Assert.False(db.Schema.GetIndex("Value").TryGetFirst("1", out _));
                Assert.True(db.Schema.GetIndex("Value").TryGetFirst("2", out var alice));
                Assert.Equal("alice", alice[0]);
            }
        }

        [Fact]
        public void SmartServiceRecordFilter_WritesARepeatedMessageAboutOnceAnHour()
        {
            var t0 = new DateTime(2024, 1, 1, 8, 0, 0, DateTimeKind.Utc);
            var filter = new SmartServiceRecordFilter(() => new List<ServiceRecord>());
            Func<int, bool> at = m => filter.Filter(new ServiceRecord { Message = "disk full", Registered = t0.AddMinutes(m) });
            Assert.False(at(0));
            Assert.True(at(30));
            Assert.False(at(61));
            Assert.True(at(62));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Scheduler;
using Ellavan.Common.Services.Serialization.Deserialized;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.Time;
using Xunit;

namespace Security.Tests
{
    public class P054ServicesTests
    {
        [Serializable]
        public class Recipient
        {
            public string Name = "jdoe";
            public int Count = 7;
            public Guid Id = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
        }

        [Serializable]
        public class Held { public Held(int n) { N = n; } public int N; }
        [Serializable]
        public class Holder { public Held Value = new Held(3); }

        // 029's settings file storage with a binary serializer keeps a type XML can't take (as 011 keeps its real-time settings).
        [Fact]
        public void SettingsFileStorage_WithABinarySerializer_KeepsATypeXmlCannotTake()
        {
            string file = Path.Combine(Path.GetTempPath(), "P054-" + Guid.NewGuid().ToString("N"));
            var storage = new Ellavan.Auditing.Services.SettingsFileStorage<Holder>(new BinarySerializer<Holder>());
            storage.Save(file, new Holder());
            Assert.True(storage.TryLoad(file, out Holder back));
            File.Delete(file);
            Assert.Equal(3, back.Value.N);
        }

        [Fact]
        public void BinaryDeserializer_RebuildsMembersOfASerializedObject()
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new Recipient());
            stream.Position = 0;

            var root = (DeserializedClass)new BinaryDeserializer().Deserialize(stream);

            Assert.EndsWith("Recipient", root.Type.Name);
            var members = root.Members.Cast<DeserializedMember>().ToDictionary(m => m.Name);
            Assert.Equal("jdoe", ((DeserializedPrimitive)members["Name"].Value).Value);
            Assert.Equal(7, ((DeserializedPrimitive)members["Count"].Value).Value);
            Assert.Equal(new Recipient().Id, BinaryDeserializedConverter.ConvertToGuid((DeserializedClass)members["Id"].Value));
        }

        [Fact]
        public void PositionalWriterAndReader_RoundTripAndSeekBackToAnItem()
        {
            var stream = new MemoryStream();
            var positions = new List<long>();
            using (var writer = new SerializablePositionalCollectionWriter<string>(stream, new BinarySerializer<string>()))
            {
                foreach (var item in new[] { "a", "b", "c" })
                {
                    positions.Add(writer.Position);
                    writer.WriteItem(item);
                }
            }
            stream.Position = 0;
            using (var reader = new SerializablePositionalCollectionReader<string>(stream, new BinarySerializer<string>()))
            {
                Assert.Equal(new[] { "a", "b", "c" }, reader.ReadToEnd());
                Assert.True(reader.EndOfStorage);
                reader.Position = positions[1];
                Assert.Equal("b", reader.ReadItem());
            }
        }

        // 101's Teams change reader reads a stored file item by item until ReadItem gives null.
        [Fact]
        public void BinaryFileReader_GivesNullAtTheEndOfTheFile()
        {
            var file = Path.GetTempFileName();
            using (var writer = new SerializablePositionalCollectionWriter<string>(file, new BinarySerializer<string>()))
                foreach (var item in new[] { "a", "b" })
                    writer.WriteItem(item);
            using (var reader = SerializableCollectionStorageReaderFactory<string>.CreateBinaryReader(file))
                Assert.Equal(new[] { "a", "b", null }, new[] { reader.ReadItem(), reader.ReadItem(), reader.ReadItem() });
            File.Delete(file);
        }

        [Fact]
        public void TemporaryFileStream_UndoDropsOnlyWhatItWrote()
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2 });
            using (var temporary = new TemporaryFileStream(file))
            {
                temporary.Write(new byte[] { 3, 4 }, 0, 2);
                temporary.Undo();
            }
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(file));
            File.Delete(file);
        }

        [Fact]
        public void PositionableStreamReader_ReadsALineAgainFromItsPosition()
        {
            var bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("first\r\nsécond\nthird")).ToArray();
            using (var reader = new PositionableStreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
            {
                Assert.Equal("first", reader.ReadLine());
                long second = reader.Position;
                Assert.Equal("sécond", reader.ReadLine());
                Assert.Equal("third", reader.ReadLine());
                Assert.True(reader.EndOfStream);
                reader.Position = second;
                Assert.Equal("sécond", reader.ReadLine());
            }
        }

        [Fact]
        public void ProducerConsumer_HandsEveryItemToTheConsumerInOrder()
        {
            var consumed = new List<int>();
            new ProducerConsumer<int>(Enumerable.Range(0, 100).GetEnumerator(), consumed.Add, 4).Run();
            Assert.Equal(Enumerable.Range(0, 100), consumed);
        }

        [Fact]
        public void Iso8601String_RoundTripsAsUtc()
        {
            var time = new DateTime(2015, 5, 12, 14, 1, 21, DateTimeKind.Utc);
            Assert.Equal("2015-05-12T14:01:21Z", DateTimeFunctions.DateTimeToIso8601String(time));
            DateTime parsed;
            Assert.True(DateTimeFunctions.TryParceIso8601String("2015-05-12T14:01:21Z", out parsed));
            Assert.Equal(time, parsed.ToUniversalTime());
        }

        [Fact]
        public void WatchDog_ExitCodeDecidesTermination_AndASilentChildIsKilled()
        {
            bool terminated;
            WatchDog.StartProcessAndWait("/bin/sh", "-c \"exit 0\"", 30, out terminated);
            Assert.False(terminated);
            WatchDog.StartProcessAndWait("/bin/sh", "-c \"exit 3\"", 30, out terminated);
            Assert.True(terminated);
            var started = DateTime.Now;
            WatchDog.StartProcessAndWait("/bin/sh", "-c \"sleep 30\"", 1, out terminated);
            Assert.True(terminated);
            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(20));
        }

        [Serializable]
        public class Priced { public decimal Amount = 12.5m; public int After = 42; }

        [Fact]
        public void BinaryDeserializer_ReadsADecimalMemberAndTheMemberAfterIt()
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new Priced());
            stream.Position = 0;

            var root = (DeserializedClass)new BinaryDeserializer().Deserialize(stream);

            var members = root.Members.Cast<DeserializedMember>().ToDictionary(m => m.Name);
            Assert.Equal(12.5m, ((DeserializedPrimitive)members["Amount"].Value).Value);
            Assert.Equal(42, ((DeserializedPrimitive)members["After"].Value).Value);
        }

        // A member holding another Node written in place, its class taken from the parent's record.
        [Fact]
        public void BinaryDeserializer_ReadsAnInlineObjectOfTheParentsClass()
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((byte)0); w.Write(1); w.Write(-1); w.Write(1); w.Write(0);
            w.Write((byte)12); w.Write(2); w.Write("Lib");
            w.Write((byte)5); w.Write(1); w.Write("Node"); w.Write(2); w.Write("Name"); w.Write("Next");
            w.Write((byte)1); w.Write((byte)4); w.Write("Node"); w.Write(2); w.Write(2);
            w.Write((byte)6); w.Write(3); w.Write("a");
            w.Write((byte)1); w.Write(4); w.Write(1);
            w.Write((byte)6); w.Write(5); w.Write("b");
            w.Write((byte)10);
            w.Write((byte)11);
            stream.Position = 0;

            var root = (DeserializedClass)new BinaryDeserializer().Deserialize(stream);

            var next = (DeserializedClass)((DeserializedMember)root.Members[1]).Value;
            Assert.Equal("b", ((DeserializedPrimitive)((DeserializedMember)next.Members[0]).Value).Value);
            Assert.Equal(stream.Length, stream.Position);
        }

        [Serializable]
        public class Named { public string[] Names = { "a", null, null, null }; }

        // Consecutive nulls in an array are written as one ObjectNullMultiple record.
        [Fact]
        public void BinaryDeserializer_ReadsAnArrayWithARunOfNulls()
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new Named());
            stream.Position = 0;

            var root = (DeserializedClass)new BinaryDeserializer().Deserialize(stream);

            var names = (DeserializedClass)((DeserializedMember)root.Members[0]).Value;
            Assert.Equal(4, names.Members.Count);
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void XmlTaskStorage_SavesAndLoadsATask()
        {
            var dir = Path.Combine(Path.GetTempPath(), "P054-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var storage = new XmlTaskStorage(dir);
                var id = Guid.NewGuid();
                storage.Save(new ScheduledTask(id, "Collect", "nightly", null));
                var loaded = storage.Load(id);
                Assert.Equal("Collect", loaded.TaskName);
                Assert.Empty(loaded.Triggers);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A missing file fails the check; the file's lock is given back, so the next check of that file
        // (here on another thread) runs instead of waiting for ever.
        [Fact]
        public void IsFileCompressed_MissingFile_ReleasesTheFileLock()
        {
            var file = Path.Combine(Path.GetTempPath(), "P054-" + Guid.NewGuid().ToString("N") + ".gz");
            Assert.Throws<FileNotFoundException>(() => CompressedFile.IsFileCompressed(file));
            File.WriteAllBytes(file, new byte[] { 31, 139, 8 });
            var next = System.Threading.Tasks.Task.Run(() => CompressedFile.IsFileCompressed(file));
            Assert.True(next.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(next.Result);
            File.Delete(file);
        }
    }
}
